// Job 17 (Lounge): activity_lounge.cs run from LinkManager.execActivity on test-made prefabs and the API stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using CALLEVEL;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The Main scene objects the lounge and community look up, and their prefabs (shared by jobs 17 and 18).</summary>
public static class LoungeStage
{
	static readonly Dictionary<string, Type> Types = new[] {
		typeof(RectTransform), typeof(Image), typeof(RawImage), typeof(Text), typeof(Button), typeof(InputField), typeof(Canvas),
		typeof(LayoutElement), typeof(ScrollRect), typeof(ScrollRectExt), typeof(VisibleController), typeof(ViewCell),
		typeof(UnityEngine.UI.ProceduralImage.ProceduralImage), typeof(Lounge), typeof(Community), typeof(CommunityComment),
		typeof(CommunityCommentWrite), typeof(SystemDialog), typeof(TutorialManagerEx) }.ToDictionary(t => t.Name);
	static GameObject holder;

	/// <summary>An object tree from "path=Type,Type" lines ("" = the root); a Text under an InputField becomes its textComponent.</summary>
	public static GameObject Tree(string name, Transform parent, params string[] nodes)
	{
		var root = new GameObject(name, typeof(RectTransform));
		if (parent != null) root.transform.SetParent(parent, false);
		foreach (string spec in nodes) {
			string[] kv = spec.Split('=');
			var go = root;
			if (kv[0] != "")
				foreach (string part in kv[0].Split('/')) {
					var t = go.transform.Find(part);
					if (t == null) { t = new GameObject(part, typeof(RectTransform)).transform; t.SetParent(go.transform, false); }
					go = t.gameObject;
				}
			if (kv.Length > 1)
				foreach (string type in kv[1].Split(','))
					if (go.GetComponent(Types[type]) == null) go.AddComponent(Types[type]);
			var field = go.transform.parent?.GetComponent<InputField>();
			if (field != null && go.GetComponent<Text>() != null) field.textComponent = go.GetComponent<Text>();
		}
		return root;
	}

	/// <summary>A prefab the project's Resources.Load(path) returns (kept under an inactive holder, so nothing in it runs).</summary>
	public static GameObject Prefab(string path, params string[] nodes)
	{
		if (holder == null) { holder = new GameObject("TestPrefabs"); holder.SetActive(false); }
		var p = Tree(Path.GetFileName(path), holder.transform, nodes);
		Resources.Register(path, p);
		return p;
	}

	/// <summary>Main Camera/Canvas/Top with GaltaZa, System with LinkManager and GAManager, the system dialog and the prefabs used by both jobs.</summary>
	public static void Build()
	{
		holder = null;
		foreach (var f in new[] { "isOpen", "currentOrder" }) typeof(SystemDialog).GetField(f, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, f == "isOpen" ? false : 0);
		new GameObject("GAv3").AddComponent<GoogleAnalyticsV3>();
		var cam = new GameObject("Main Camera", typeof(Camera));
		var canvas = Tree("Canvas", cam.transform, "Top");
		canvas.GetComponent<RectTransform>().sizeDelta = new Vector2(1080, 1920);
		Constant.Static.RtrsCanvas = canvas.GetComponent<RectTransform>();
		Constant.Static.RtrsCanvasTop = canvas.transform.Find("Top").GetComponent<RectTransform>();
		cam.AddComponent<GaltaZa>();
		TestApp.Add<GAManager>("System");
		TestApp.Add<LinkManager>("System");
		TestApp.Add<TutorialManager>("System");
		var dialog = Tree("SystemDialog", Constant.Static.RtrsCanvasTop, "=SystemDialog", "Border/Body/ScrollView=ScrollRectExt",
			"Border/Body/ScrollView/ScrollContent/DialogOk/Layout/Title=LayoutElement", "Border/Body/ScrollView/ScrollContent/DialogOk/Layout/Title/Text=Text",
			"Border/Body/ScrollView/ScrollContent/DialogOk/Layout/Button=Button",
			"Border/Body/ScrollView/ScrollContent/DialogConfirm/Layout/Title=LayoutElement", "Border/Body/ScrollView/ScrollContent/DialogConfirm/Layout/Title/Text=Text",
			"Border/Body/ScrollView/ScrollContent/DialogConfirm/Layout/ButtonGroup/ButtonNo=Button", "Border/Body/ScrollView/ScrollContent/DialogConfirm/Layout/ButtonGroup/ButtonYes=Button");
		dialog.SetActive(false);
		Prefab("prefab/activity_sidemenu"); // a place holder: the side menu is not part of these jobs
		Prefab("prefab/view_content_base", "base/text=Text", "=ViewCell");
		Prefab("prefab/view_community_list", "ScrollView=ScrollRectExt", "ScrollView/ScrollContent=VisibleController", "RefreshSign=Image",
			"searchbox/searchview/innerview/InputField=InputField", "searchbox/searchview/innerview/InputField/Text=Text");
		Prefab("prefab/view_community_list_cell", "=Button,Image", "Thumbnail=RawImage", "Name=Text", "TitleName=Text", "CommentNumber=Text", "Updated=Text");
	}

	const string DialogPath = "Main Camera/Canvas/Top/SystemDialog/Border/Body/ScrollView/ScrollContent/";

	/// <summary>The text of the system dialog shown now ("Ok" or "Confirm"), or null.</summary>
	public static string DialogText(string kind)
	{
		var d = GameObject.Find(DialogPath + "Dialog" + kind);
		return d != null && d.activeInHierarchy ? d.transform.Find("Layout/Title/Text").GetComponent<Text>().text : null;
	}

	/// <summary>Presses a button of the dialog shown now and lets its closing run.</summary>
	public static void Press(string button)
	{
		var b = GameObject.Find(DialogPath + (button == "Button" ? "DialogOk/Layout/Button" : "DialogConfirm/Layout/ButtonGroup/" + button));
		Assert.True(b != null, "no dialog button " + button);
		Tap(b.transform);
	}

	/// <summary>Taps a button once the double-click guard (0.4 s) has passed, and lets a dialog it opens finish showing.</summary>
	public static void Tap(Transform button) { Wait(0.5f); button.GetComponent<Button>().onClick.Invoke(); Wait(0.3f); }

	/// <summary>Lets simulated time pass.</summary>
	public static void Wait(float seconds) { float end = Time.time + seconds; TestApp.Run(() => Time.time >= end, 600); }
}

public class Job17LoungeTests
{
	static void LoungePrefabs()
	{
		LoungeStage.Build();
		LoungeStage.Prefab("prefab/activity_Lounge", "=Lounge,Canvas", "TopTabPanel", "CategoryTabPanel", "Panel2", "Container/ScrollView=ScrollRectExt",
			"Container/ScrollView/Content", "Community=Community", "PointButton=Button,Image", "PointButton/Text=Text",
			"WebViewPage/Header", "WebViewPage/Footer/BackButton=Button,Image", "WebViewPage/Footer/ForwardButton=Button,Image", "WebViewPage/CaptionText=Text", "WebViewPage/WebViewObject");
		foreach (var t in new[] { "Event", "Community" })
			LoungeStage.Prefab("prefab/Lounge" + t + "Toggle", "=Button", "Frame=ProceduralImage", "Icon=Image", "Text=Text");
		LoungeStage.Prefab("prefab/view_tab1", "Button=Button", "Button/On/Label=Text", "Button/On/BG1=Image", "Button/Off/Label=Text", "Button/Off/Border=ProceduralImage");
		LoungeStage.Prefab("prefab/LoungeItem", "=Button,Image", "ThumbnailImage=RawImage", "CategoryPanel=Image", "CategoryPanel/Text=Text", "TitleText=Text",
			"DescText=Text", "FrameImage=Image", "InfoBadgeImage=Image", "TermText=Text", "BadgeImage=Image", "BadgeImage/PointText=Text");
		LoungeStage.Prefab("prefab/LoungeButton", "=Button");
		LoungeStage.Prefab("prefab/activity_PointPayment", "=Canvas");
		LoungeStage.Prefab("prefab/activity_tutorial_ex", "=TutorialManagerEx", "FirstLounge/Gray=Image", "FirstLounge/SpotImage1=Image", "FirstLounge/TouchImage=Image",
			"FirstLounge/ArrowImage1=Image", "FirstLounge/TextImage1=Image", "FirstLounge/CircleImage=Image", "FirstLounge/InfoImage=Image",
			"FirstLounge/SpotImage2=Image", "FirstLounge/ArrowImage2=Image", "FirstLounge/TextImage2=Image");
	}

	static Transform Top => Constant.Static.RtrsCanvasTop;
	static Transform Lounge => Top.Find("activity_Lounge");
	static Transform Items => Lounge.Find("Container/ScrollView/Content");
	static string Text(Transform t, string path) => t.Find(path).GetComponent<Text>().text;
	static List<string> Names() => Enumerable.Range(0, Items.childCount).Select(i => Items.GetChild(i))
		.Where(t => t.name.StartsWith("Item_") && t.Find("TitleText") != null).Select(t => Text(t, "TitleText")).ToList();

	/// <summary>Opens the lounge as the side menu does and waits for its list.</summary>
	static void OpenLounge(int count)
	{
		LinkManager.instance.execActivity(LinkManager.Scene.LOUNGE);
		Assert.True(TestApp.Run(() => Names().Count == count && !ModalLoadingSign.m_IsShow, 600), "lounge list: " + Names().Count);
		LoungeStage.Wait(0.2f);
	}

	static void TapItem(string name)
	{
		LoungeStage.Tap(Enumerable.Range(0, Items.childCount).Select(i => Items.GetChild(i)).First(t => t.Find("TitleText") != null && Text(t, "TitleText") == name));
		LoungeStage.Wait(0.5f);
	}

	static string PageLoaded()
	{
		var page = Lounge.Find("WebViewPage");
		return page.gameObject.activeSelf ? page.Find("WebViewObject").GetComponent<WebViewObject>().LoadedUrls.LastOrDefault() : null;
	}

	[Fact]
	public void LoungeShowsEventsAndItsTutorialOnce()
	{
		using var app = new TestApp();
		LoungePrefabs();
		OpenLounge(4);
		Assert.Equal(new[] { "作者サイン会", "限定壁紙", "アクリルスタンド", "読者アンケート" }, Names());
		var first = Items.Find("Item_0");
		Assert.Equal("+20p", Text(first, "BadgeImage/PointText"));
		Assert.Equal("2024-03-18〜2024-04-30", Text(first, "TermText"));
		Assert.Null(Items.Find("Item_Next"));
		Assert.Equal("すべて", Text(Lounge.Find("CategoryTabPanel").GetChild(0), "Button/On/Label"));
		Assert.Equal(LinkManager.Scene.LOUNGE_EVENT, LinkManager.instance.getNowScene());

		// the tutorial shows on the first visit only
		Assert.True(UserManager.getLoungeTutorialViewed());
		Assert.Equal(1, Top.GetComponentsInChildren<TutorialManagerEx>(true).Length);
		LinkManager.instance.execActivity(LinkManager.Scene.LOUNGE);
		LoungeStage.Wait(0.5f);
		Assert.Equal(1, Top.GetComponentsInChildren<TutorialManagerEx>(true).Length);
	}

	[Fact]
	public void ListPagesByTwentyAndFiltersByCategory()
	{
		using var app = new TestApp();
		// an API stand-in whose lounge holds 21 more events (category 2)
		string dir = Path.Combine(Path.GetTempPath(), "t11-lounge-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		foreach (var f in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Data"))) File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
		var site = JsonNode.Parse(File.ReadAllText(Path.Combine(dir, "site.json")));
		for (int i = 0; i < 21; i++)
			site["lounge_events"].AsArray().Add(new JsonObject { ["id"] = 100 + i, ["category"] = 2, ["name"] = "壁紙" + i, ["description"] = "", ["url"] = "https://example.invalid/w",
				["start_time"] = "", ["finish_time"] = "", ["point"] = 0, ["privilege_point"] = 0, ["is_new"] = 0, ["is_old"] = 0 });
		File.WriteAllText(Path.Combine(dir, "site.json"), site.ToJsonString());
		using var api = ApiServerStandIn.ApiServer.Start(0, dir);
		Environment.SetEnvironmentVariable("UNITY_WWW_BASE", api.BaseUrl);
		LoungePrefabs();

		OpenLounge(20);
		var more = Items.Find("Item_Next");
		Assert.NotNull(more);
		LoungeStage.Tap(more);
		Assert.True(TestApp.Run(() => Names().Count == 25 && !ModalLoadingSign.m_IsShow, 600), "second page: " + Names().Count);
		LoungeStage.Wait(0.1f);
		Assert.Null(Items.Find("Item_Next"));
		Assert.Equal("壁紙20", Names()[24]);

		// the "イベント" tab (category 1) lists its two events only
		LoungeStage.Tap(Lounge.Find("CategoryTabPanel").GetChild(1).Find("Button"));
		Assert.True(TestApp.Run(() => Names().Count == 2, 600), "category list: " + Names().Count);
		Assert.Equal(new[] { "作者サイン会", "読者アンケート" }, Names());
		Directory.Delete(dir, true);
	}

	[Fact]
	public void EventFollowsItsFlowAndPrivilegePointsAreClaimedOnce()
	{
		using var app = new TestApp();
		LoungePrefabs();
		UserManager.setUserID(1); // the demo user: 540 points
		OpenLounge(4);
		var lounge = Lounge.GetComponent<Lounge>();

		// flow 2: privilege points, then the event's page
		TapItem("作者サイン会");
		Assert.Equal("20ポイントを受け取りますか？", LoungeStage.DialogText("Confirm"));
		LoungeStage.Press("ButtonYes");
		Assert.True(TestApp.Run(() => PageLoaded() != null && Text(Lounge, "PointButton/Text") == "560", 900), "claimed: " + Text(Lounge, "PointButton/Text"));
		Assert.StartsWith("https://example.invalid/event/1?user_id=1&", PageLoaded());
		lounge.HideWeb();
		Assert.True(TestApp.Run(() => Names().Count == 4 && !ModalLoadingSign.m_IsShow, 600));
		LoungeStage.Wait(0.2f);
		Assert.False(Items.Find("Item_0/BadgeImage/PointText").gameObject.activeSelf); // no "+20p" any more
		// claimed once: the second tap opens the page without asking
		TapItem("作者サイン会");
		Assert.Null(LoungeStage.DialogText("Confirm"));
		Assert.True(TestApp.Run(() => PageLoaded() != null, 900));
		lounge.HideWeb();
		LoungeStage.Wait(0.5f);

		// flow 3: exchange points for the event
		TapItem("限定壁紙");
		Assert.Equal("50ポイントで交換しますか？\n所持ポイント: 560", LoungeStage.DialogText("Confirm"));
		LoungeStage.Press("ButtonYes");
		Assert.True(TestApp.Run(() => PageLoaded() != null && Text(Lounge, "PointButton/Text") == "510", 900), "exchanged: " + Text(Lounge, "PointButton/Text"));
		lounge.HideWeb();
		LoungeStage.Wait(0.5f);

		// flow 4: a user short of points is sent to the point shop
		UserManager.setUserID(2);
		TapItem("限定壁紙");
		Assert.StartsWith("ポイントが不足しています。", LoungeStage.DialogText("Confirm"));
		LoungeStage.Press("ButtonYes");
		Assert.NotNull(Top.Find("activity_PointPayment"));
		Assert.Equal(LinkManager.Scene.POINT_PURCHASE, LinkManager.instance.getNowScene());
	}
}
