// Job 7: title episode list (TitleActivity + EpisodeListAdapter, store/episode, bookshelf/episode, account/point).
// Also holds Stage, the scene parts and test-made prefabs that jobs 7-12 share.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using CALLEVEL;
using Xunit;

/// <summary>The scene objects the activities look up, and prefabs registered for the project's Resources.Load.</summary>
public static class Stage
{
	static GameObject holder;

	/// <summary>/System (LinkManager, TutorialManager, GAManager), /GAv3, Main Camera (GaltaZa) with Canvas/Top; the demo user (id 1) or a new one.</summary>
	public static LinkManager Open(int userId = 1)
	{
		if (userId != 0) { UserManager.setUserID(userId); UserManager.setHashKey("demo-hash-key"); }
		TestApp.Add<GoogleAnalyticsV3>("GAv3");
		TestApp.Add<Camera>("Main Camera");
		TestApp.Add<GaltaZa>("Main Camera");
		var canvas = Rect("Main Camera/Canvas", 1080, 1920);
		var top = Rect("Main Camera/Canvas/Top", 1080, 1920);
		Constant.Static.RtrsCanvas = canvas;
		Constant.Static.RtrsCanvasTop = top;
		TestApp.Add<GAManager>("System");
		TestApp.Add<TutorialManager>("System");
		holder = new GameObject("TestPrefabs");
		holder.SetActive(false);
		Prefab("prefab/view_content_base", "base/text:Text", "base/button");
		return TestApp.Add<LinkManager>("System");
	}

	static RectTransform Rect(string path, float w, float h)
	{
		var go = TestApp.Node(path);
		var rt = go.GetComponent<RectTransform>() ?? go.AddComponent<RectTransform>();
		rt.sizeDelta = new Vector2(w, h);
		return rt;
	}

	/// <summary>A prefab under a Resources path; each part is "child/path:Type,Type" ("" or ":Type" for the root, "path!" starts inactive).</summary>
	public static GameObject Prefab(string path, params string[] parts)
	{
		var root = new GameObject(path.Split('/').Last(), typeof(RectTransform));
		root.transform.SetParent(holder.transform, false);
		foreach (var part in parts)
		{
			var bits = part.Split(':');
			var node = root.transform;
			if (bits[0] != "")
				foreach (var name in bits[0].TrimEnd('!').Split('/'))
				{
					var next = node.Find(name);
					if (next == null) { next = new GameObject(name, typeof(RectTransform)).transform; next.SetParent(node, false); }
					node = next;
				}
			if (bits[0].EndsWith("!")) node.gameObject.SetActive(false);
			if (bits.Length > 1)
				foreach (var t in bits[1].Split(','))
					if (node.gameObject.GetComponent(TypeOf(t)) == null) node.gameObject.AddComponent(TypeOf(t));
		}
		Resources.Register(path, root);
		return root;
	}

	static Type TypeOf(string name) =>
		new[] { typeof(Text).Assembly, typeof(LinkManager).Assembly, typeof(GoogleAnalyticsV3).Assembly }
			.Select(a => a.GetTypes().FirstOrDefault(t => t.Name == name && typeof(Component).IsAssignableFrom(t))).First(t => t != null);

	/// <summary>A direct call to the API stand-in as the given user (test set-up of server state).</summary>
	public static void Get(TestApp app, string pathAndQuery, int userId = 1)
	{
		using var http = new System.Net.Http.HttpClient();
		http.GetStringAsync(app.Api.BaseUrl + "/v1/" + pathAndQuery + (pathAndQuery.Contains('?') ? "&" : "?") + "user_id=" + userId).Wait();
	}

	public static void Post(TestApp app, string path, string form, int userId = 1)
	{
		using var http = new System.Net.Http.HttpClient();
		var body = new System.Net.Http.StringContent(form + "&user_id=" + userId, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded");
		http.PostAsync(app.Api.BaseUrl + "/v1/" + path, body).Result.EnsureSuccessStatusCode();
	}

	public static void Size(GameObject prefab, float w, float h) => prefab.GetComponent<RectTransform>().sizeDelta = new Vector2(w, h);

	/// <summary>An object under Canvas/Top by path.</summary>
	public static Transform Top(string path) => Constant.Static.RtrsCanvasTop.Find(path);

	public static string Text(Transform t, string path) => t.Find(path).GetComponent<Text>().text;

	/// <summary>A button tap through its wired listeners, past the double-click guard.</summary>
	public static void Tap(Transform t)
	{
		for (int i = 0; i < 30; i++) EngineHost.Step();
		t.GetComponent<Button>().onClick.Invoke();
	}

	/// <summary>The viewer prefab LaunchViewer creates (kept inactive: the viewer's own run is job 13's).</summary>
	public static void ViewerPrefab() => Prefab("prefab/activity_viewer", ":ViewerActivity").SetActive(false);

	/// <summary>An activity prefab with the toolbar (title item shiftItem) and Panel/activity_container/ScrollView/ScrollContent.</summary>
	public static GameObject Activity(string path, string component, string shiftItem, params string[] more)
	{
		const string l = "Panel/toolbar/view_main_titlelayout/";
		return Prefab(path, new[] { ":" + component + ",Canvas", l + "view_episode_titlelayout_backlayout:Button", l + "view_main_titlelayout_right_layout:Button,Image,Point",
			l + "view_main_titlelayout_right_layout/Text:Text", l + "view_main_titlelayout_title_magazine", l + "view_main_titlelayout_title_campaign!",
			l + shiftItem + "!", l + shiftItem + "/Text:Text", "Panel/activity_container/ScrollView:ScrollRectExt",
			"Panel/activity_container/ScrollView/ScrollContent:VisibleController" }.Concat(more).ToArray());
	}

	/// <summary>The ViewCell children of an activity's scroll content, once each has its filled cell.</summary>
	public static List<Transform> Cells(Transform content, string cell) =>
		content.Cast<Transform>().Where(t => t.GetComponent<ViewCell>() != null && t.gameObject.activeSelf && t.Find(cell) != null).ToList();

	/// <summary>The episode cell prefabs EpisodeListAdapter fills.</summary>
	public static void EpisodeCells()
	{
		Size(Prefab("prefab/view_episodes", ":ViewCell,Button"), 1058, 200);
		Prefab("prefab/view_episode_cell", "intent:Image", "intent/thumbnail:RawImage", "intent/title:Text", "intent/subtitle:Text",
			"intent/description:Text", "intent/episode:Image", "intent/episode/Text:Text", "intent/badge/view_badge:Image",
			"intent/badge/view_badge/Text:Text", "intent/badge_p/view_badge:Image", "intent/badge_p/view_badge/Text:Text");
	}
}

public class Job07TitleTests
{
	public static void TitlePrefabs()
	{
		const string c = "view_title/ScrollView/ScrollContent";
		Stage.Prefab("prefab/activity_title", ":TitleActivity,Image,Button,Canvas", "view_title/Header/Left:Button", "view_title/Header/Right:Button",
			"view_title/Header/Right/Text:Text", "view_title/ScrollView:ScrollRectExt", c + ":VisibleController", c + "/InfoButton:Button",
			c + "/Function/Sort_Tab:Button", c + "/Function/Sort_Tab/Text:Text", c + "/Function/RefineButton:Button", c + "/Banner:RawImage",
			c + "/Title:Text", c + "/Comment/Text:Text");
		Stage.Prefab("prefab/view_content_footer", "base/button");
		Stage.Prefab("prefab/view_backnumber_button1", "Button:Button");
		Stage.EpisodeCells();
		Stage.ViewerPrefab();
	}

	// As BacknumberActivity.OnClickSelectTitle hands over: title id and connection type in mParam, then STORE_EPISODE.
	static TitleActivity Open(int titleId, int connectionType)
	{
		LinkManager.instance.mParam = new Dictionary<string, int> { { "title_id", titleId }, { "connection_type", connectionType } };
		var activity = ((Transform)LinkManager.instance.execActivity(LinkManager.Scene.STORE_EPISODE, 19)).GetComponent<TitleActivity>();
		Assert.True(TestApp.Run(() => Cells(activity).Count > 0 && Cells(activity).All(c => c.Find("view_episode_cell") != null), 600));
		return activity;
	}

	static List<Transform> Cells(TitleActivity a) =>
		a.transform.Find("view_title/ScrollView/ScrollContent").Cast<Transform>().Where(t => t.GetComponent<ViewCell>() != null && t.gameObject.activeSelf).ToList();

	static string[] Titles(TitleActivity a) => Cells(a).Select(c => Stage.Text(c, "view_episode_cell/intent/title")).ToArray();

	[Fact]
	public void StoreEpisodesOfATitleShowWithBannerNamePointsAndBadges()
	{
		using var app = new TestApp();
		Stage.Open();
		TitlePrefabs();
		var a = Open(1, 1);
		var content = a.transform.Find("view_title/ScrollView/ScrollContent");
		Assert.Equal("銀河の剣士", Stage.Text(content, "Title"));
		Assert.Equal("毎週月曜更新", Stage.Text(content, "Comment/Text"));
		Assert.Equal("540", Stage.Text(a.transform, "view_title/Header/Right/Text"));
		Assert.Equal(new[] { "1話目を試し読みする", "第1話 旅立ち", "第2話 星の海", "第3話 決闘" }, Titles(a));
		// badge 0: free with points to gain, 3: bought, 1: paid with its price
		var badges = Cells(a).Select(c => c.Find("view_episode_cell/intent/badge/view_badge")).ToArray();
		Assert.Equal("+5p", Stage.Text(badges[1], "Text"));
		Assert.Equal("bdg_buy@3x", badges[2].GetComponent<Image>().sprite.name);
		Assert.Null(badges[2].Find("Text"));
		Assert.Equal("30p", Stage.Text(badges[3], "Text"));
		Assert.Equal("bdg_point@3x", badges[3].GetComponent<Image>().sprite.name);
		Assert.Equal(LinkManager.Scene.STORE_EPISODE, LinkManager.instance.getNowScene());
	}

	[Fact]
	public void SortToggleAndRefineChoicesChangeTheList()
	{
		using var app = new TestApp();
		Stage.Open();
		Stage.Get(app, "viewer/episode?episode_id=1101");   // the user has read episode 1
		TitlePrefabs();
		var a = Open(1, 1);
		var sort = a.transform.Find("view_title/ScrollView/ScrollContent/Function/Sort_Tab");
		Assert.Equal("最新話から表示", Stage.Text(sort, "Text"));
		Stage.Tap(sort);
		Assert.True(TestApp.Run(() => Cells(a).Count == 4 && Cells(a).All(c => c.Find("view_episode_cell") != null), 100));
		Assert.Equal("一話目から表示", Stage.Text(sort, "Text"));
		Assert.Equal(new[] { "1話目を試し読みする", "第3話 決闘", "第2話 星の海", "第1話 旅立ち" }, Titles(a));
		Stage.Tap(sort);
		Assert.True(TestApp.Run(() => Cells(a).Count == 4 && Cells(a).All(c => c.Find("view_episode_cell") != null), 100));
		Assert.Equal(new[] { "1話目を試し読みする", "第1話 旅立ち", "第2話 星の海", "第3話 決闘" }, Titles(a));

		var want = new Dictionary<int, string[]> {
			{ 1, new[] { "1話目を試し読みする", "第2話 星の海", "第3話 決闘" } },   // unread only
			{ 2, new[] { "1話目を試し読みする", "第1話 旅立ち", "第2話 星の海" } },   // paid hidden
			{ 3, new[] { "1話目を試し読みする", "第2話 星の海" } } };                 // both
		foreach (var (refine, titles) in want)
		{
			a.refineEpisodes(refine);   // what the refine dialog's OK does
			Assert.True(TestApp.Run(() => Cells(a).Count == titles.Length && Cells(a).All(c => c.Find("view_episode_cell") != null), 100));
			Assert.Equal(titles, Titles(a));
		}
	}

	[Fact]
	public void TapOnFreeOrBoughtOpensTheViewerAndOnPaidThePurchasePath()
	{
		using var app = new TestApp();
		Stage.Open();
		TitlePrefabs();
		var a = Open(2, 1);
		var cells = Cells(a);
		Assert.Equal("bdg_free2@3x", cells[1].Find("view_episode_cell/intent/badge/view_badge").GetComponent<Image>().sprite.name);
		Point.setPoint(0);
		Stage.Tap(cells[3]);   // 第3話: 40p, not bought
		Assert.True(TestApp.Run(() => Point.getPoint() == 540, 300), "the purchase check did not ask the balance");
		Assert.Null(Stage.Top("activity_viewer"));
		Assert.Equal(LinkManager.Scene.STORE_EPISODE, LinkManager.instance.getNowScene());

		Stage.Tap(cells[2]);   // 第2話: bought
		Assert.NotNull(Stage.Top("activity_viewer"));
		Assert.Equal(LinkManager.Scene.VIEWER, LinkManager.instance.getNowScene());
	}

	[Fact]
	public void BookshelfEpisodesListOnlyBoughtOnesWithTheBacknumberFooter()
	{
		using var app = new TestApp();
		Stage.Open();
		TitlePrefabs();
		var a = Open(1, 2);
		Assert.Equal(new[] { "1話目を試し読みする", "第2話 星の海" }, Titles(a));
		Assert.NotNull(a.transform.Find("view_title/ScrollView/ScrollContent/view_content_footer/base/button/view_backnumber_button1/Button"));
	}
}
