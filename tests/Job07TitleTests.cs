// Job 7: title episode list (TitleActivity + EpisodeListAdapter, store/episode, bookshelf/episode, account/point).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using CALLEVEL;
using Xunit;

public class Job07TitleTests
{
	public static void TitlePrefabs()
	{
		const string c = "view_title/ScrollView/ScrollContent";
		TestApp.Prefab("prefab/activity_title", ":TitleActivity,Image,Button,Canvas", "view_title/Header/Left:Button", "view_title/Header/Right:Button",
			"view_title/Header/Right/Text:Text", "view_title/ScrollView:ScrollRectExt", c + ":VisibleController", c + "/InfoButton:Button",
			c + "/Function/Sort_Tab:Button", c + "/Function/Sort_Tab/Text:Text", c + "/Function/RefineButton:Button", c + "/Banner:RawImage",
			c + "/Title:Text", c + "/Comment/Text:Text");
		TestApp.Prefab("prefab/view_content_footer", "base/button");
		TestApp.Prefab("prefab/view_backnumber_button1", "Button:Button");
		Scene.EpisodeCells();
		Scene.ViewerPrefab();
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

	static string[] Titles(TitleActivity a) => Cells(a).Select(c => TestApp.Text(c, "view_episode_cell/intent/title")).ToArray();

	[Fact]
	public void StoreEpisodesOfATitleShowWithBannerNamePointsAndBadges()
	{
		using var app = new TestApp();
		Scene.Build();
		TestApp.User();
		TitlePrefabs();
		var a = Open(1, 1);
		var content = a.transform.Find("view_title/ScrollView/ScrollContent");
		Assert.Equal("銀河の剣士", TestApp.Text(content, "Title"));
		Assert.Equal("毎週月曜更新", TestApp.Text(content, "Comment/Text"));
		Assert.Equal("540", TestApp.Text(a.transform, "view_title/Header/Right/Text"));
		Assert.Equal(new[] { "1話目を試し読みする", "序章", "第1話 旅立ち", "第2話 星の海", "第3話 決闘" }, Titles(a));
		// badge 2: free, with the points it gives beside it; 3: bought; 1: paid with its price
		var badges = Cells(a).Select(c => c.Find("view_episode_cell/intent/badge/view_badge")).ToArray();
		Assert.Equal("bdg_free2@3x", badges[2].GetComponent<Image>().sprite.name);
		Assert.Equal("+5p", TestApp.Text(Cells(a)[2], "view_episode_cell/intent/badge_p/view_badge/Text"));
		Assert.Equal("bdg_buy@3x", badges[3].GetComponent<Image>().sprite.name);
		Assert.Null(badges[3].Find("Text"));
		Assert.Equal("30p", TestApp.Text(badges[4], "Text"));
		Assert.Equal("bdg_point@3x", badges[4].GetComponent<Image>().sprite.name);
		Assert.Equal(LinkManager.Scene.STORE_EPISODE, LinkManager.instance.getNowScene());
	}

	[Fact]
	public void SortToggleAndRefineChoicesChangeTheList()
	{
		using var app = new TestApp();
		Scene.Build();
		TestApp.User();
		app.Call("viewer/episode?episode_id=1101&user_id=1");   // the user has read episode 1
		TitlePrefabs();
		var a = Open(1, 1);
		var sort = a.transform.Find("view_title/ScrollView/ScrollContent/Function/Sort_Tab");
		Assert.Equal("最新話から表示", TestApp.Text(sort, "Text"));
		TestApp.Tap(sort);
		Assert.True(TestApp.Run(() => Cells(a).Count == 5 && Cells(a).All(c => c.Find("view_episode_cell") != null), 100));
		Assert.Equal("一話目から表示", TestApp.Text(sort, "Text"));
		Assert.Equal(new[] { "1話目を試し読みする", "第3話 決闘", "第2話 星の海", "第1話 旅立ち", "序章" }, Titles(a));
		TestApp.Tap(sort);
		Assert.True(TestApp.Run(() => Cells(a).Count == 5 && Cells(a).All(c => c.Find("view_episode_cell") != null), 100));
		Assert.Equal(new[] { "1話目を試し読みする", "序章", "第1話 旅立ち", "第2話 星の海", "第3話 決闘" }, Titles(a));

		var want = new Dictionary<int, string[]> {
			{ 1, new[] { "1話目を試し読みする", "序章", "第2話 星の海", "第3話 決闘" } },   // unread only
			{ 2, new[] { "1話目を試し読みする", "序章", "第1話 旅立ち", "第2話 星の海" } },   // paid hidden
			{ 3, new[] { "1話目を試し読みする", "序章", "第2話 星の海" } } };                 // both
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
		Scene.Build();
		TestApp.User();
		TitlePrefabs();
		var a = Open(2, 1);
		var cells = Cells(a);
		Assert.Equal("bdg_free2@3x", cells[1].Find("view_episode_cell/intent/badge/view_badge").GetComponent<Image>().sprite.name);
		Point.setPoint(0);
		TestApp.Tap(cells[3]);   // 第3話: 40p, not bought
		Assert.True(TestApp.Run(() => Point.getPoint() == 540, 300), "the purchase check did not ask the balance");
		Assert.Null(Scene.Top("activity_viewer"));
		Assert.Equal(LinkManager.Scene.STORE_EPISODE, LinkManager.instance.getNowScene());

		TestApp.Tap(cells[2]);   // 第2話: bought
		Assert.NotNull(Scene.Top("activity_viewer"));
		Assert.Equal(LinkManager.Scene.VIEWER, LinkManager.instance.getNowScene());
	}

	[Fact]
	public void FreeEpisodeWithPointsOpensTheViewerWhichGivesThem()
	{
		using var app = new TestApp();
		Scene.Build();
		TestApp.User();
		TitlePrefabs();
		ViewerStage.Build();
		var a = Open(1, 1);
		TestApp.Tap(Cells(a)[2]);   // 第1話 旅立ち: free, +5p
		Assert.True(TestApp.Run(() => ViewerStage.Page() == 0 && ViewerStage.Idle(), 900), "the viewer did not open\n" + TestApp.Log);
		Assert.Equal(545, app.Points());
	}

	[Fact]
	public void BookshelfEpisodesListOnlyBoughtOnesWithTheBacknumberFooter()
	{
		using var app = new TestApp();
		Scene.Build();
		TestApp.User();
		TitlePrefabs();
		var a = Open(1, 2);
		Assert.Equal(new[] { "1話目を試し読みする", "第2話 星の海" }, Titles(a));
		Assert.NotNull(a.transform.Find("view_title/ScrollView/ScrollContent/view_content_footer/base/button/view_backnumber_button1/Button"));
	}
}
