// Job 3: the main magazine screen (MainActivity + MagazineAdapter + Carousel + Checkbox) from LinkManager.execActivity(MAGAZINE):
// magazine/all tabs and issue buttons, default issue, episode cells with date separators, event banners, tap, pull to
// refresh, first-run tutorial, storage warning, magazine/image_list. Also holds MainScreen, the activity_main tree and
// the prefabs it loads (for any test that needs the main screen running).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>The main screen as the Main scene holds it: prefab/activity_main with the objects MainActivity looks up and the
/// prefabs it loads (check boxes, carousels, scroll views, episode cells, separators), on the Main scene.</summary>
public static class MainScreen
{
	/// <summary>The Main scene and the main screen's prefabs.</summary>
	public static void Build()
	{
		Scene.Build();
		TestApp.Node("/Main Camera/Canvas/Top/DebugInfo");
		UserManager.setTutorialViewed(true);
		PopupManager.instance.InformationRequested = PopupManager.instance.NoticeRequested = true;	// the popups are job 4's
		const string l = "Panel/toolbar/view_main_titlelayout/";
		var main = TestApp.Prefab("prefab/activity_main", ":Canvas", l + "view_episode_titlelayout_backlayout:Button", l + "view_main_titlelayout_right_layout:Button,Image,Point",
			l + "view_main_titlelayout_right_layout/Text:Text", "Panel/tab/TabL:Button", "Panel/tab/TabR:Button", "Panel/tabs_weekly:Image", "Panel/tabs_monthly:Image",
			"WebViewPage/WebViewObject", ":MainActivity");
		foreach (string t in new[] { "Panel/tabs_weekly", "Panel/tabs_monthly" }) TestApp.Size(main.transform.Find(t).gameObject, 1080, 130);
		TestApp.Prefab("prefab/view_checkbox1", ":Image", "Button:Button", "Button/On/Label:Text", "Button/On/BG1:Image", "Button/Off/Label:Text",
			"Button/Off/BG1:Image,UniformModifier", "Button/On/Border", "Button/On/Check");
		TestApp.Prefab("prefab/Carousel", ":Carousel,Image");
		TestApp.Prefab("prefab/ProceduralCircle");
		TestApp.Prefab("prefab/MagazineScrollView", ":ScrollRectExt", "ScrollContent:VisibleController", "RefreshSign:Image");
		Size(TestApp.Prefab("prefab/view_magazine_episode_empty", ":ViewCell,Button"), 540, 600);
		const string e = "thumbnail/view_magazine_episode_";
		Size(TestApp.Prefab("prefab/view_magazine_episode", ":Button", "thumbnail:RawImage", e + "title:Text", e + "subtitle:Text", e + "new_image", e + "update_date_base/Text:Text"), 540, 600);
		Size(TestApp.Prefab("prefab/view_magazine_weekday_separator", "Panel:Image", "Panel/Text:Text"), 1080, 80);
		Scene.ViewerPrefab();
	}

	/// <summary>A cell's size, placed by its top left corner as the adapter places cells.</summary>
	static void Size(GameObject g, float w, float h)
	{
		var rt = g.GetComponent<RectTransform>();
		(rt.sizeDelta, rt.pivot, rt.anchorMin, rt.anchorMax) = (new Vector2(w, h), new Vector2(0, 1), new Vector2(0, 1), new Vector2(0, 1));
	}

	/// <summary>The main screen as the splash hands over (execActivity(MAGAZINE)), run until its load is done.</summary>
	public static MainActivity Open(int maxFrames = 600)
	{
		var main = ((Transform)LinkManager.instance.execActivity(LinkManager.Scene.MAGAZINE, -1, null)).GetComponent<MainActivity>();
		Assert.True(TestApp.Run(() => Loaded(main), maxFrames), "main screen did not load\n" + TestApp.Log);
		return main;
	}

	public static bool Loaded(MainActivity main) => main.transform.Find("Panel/MagazineCarousel_1") != null && main.IsFinishProcessing() && !ModalLoadingSign.m_IsShow;

	/// <summary>The issue buttons of a tab ("Panel/tabs_weekly"), by name, and which one is shown as selected (its Off state).</summary>
	public static string[] Buttons(MainActivity main, string tab) => main.transform.Find("Panel/" + tab).Cast<Transform>().Select(t => t.name).ToArray();
	public static string Selected(MainActivity main, string tab) =>
		main.transform.Find("Panel/" + tab).Cast<Transform>().Single(t => t.Find("Button/Off").gameObject.activeSelf).name;

	/// <summary>The scroll content of a tab's issue (issue index as the buttons count: 0 = first button).</summary>
	public static Transform Content(MainActivity main, int tab, int issue)
	{
		var carousel = main.transform.Find("Panel/MagazineCarousel_" + tab);
		return carousel.Find("instance_ScrollView_" + tab + "_" + (carousel.GetComponent<Carousel>().getObjectCount() - 1 - issue) + "/ScrollContent");
	}

	/// <summary>What the content shows top to bottom: a separator's text, an episode cell's title, "banner".</summary>
	public static string[] Cells(Transform content) => content.Cast<Transform>().Where(t => t.gameObject.activeSelf)
		.OrderByDescending(t => ((RectTransform)t).anchoredPosition.y).ThenBy(t => ((RectTransform)t).anchoredPosition.x)
		.Select(t => t.name == "MagazineTopCarouselMask" ? "banner" : t.Find("Panel/Text") != null ? t.Find("Panel/Text").GetComponent<Text>().text
			: t.Find("view_magazine_episode/thumbnail/view_magazine_episode_subtitle")?.GetComponent<Text>().text ?? "(empty)").ToArray();
}

public class Job03MainScreenTests
{
	static void Demo(bool subscriber) { UserManager.setUserID(1); UserManager.setHashKey("demo-hash-key"); UserManager.setIsSubscriber(subscriber); }

	static Transform Cell(Transform content, string subtitle) =>
		content.Cast<Transform>().First(t => t.Find("view_magazine_episode/thumbnail/view_magazine_episode_subtitle")?.GetComponent<Text>().text == subtitle);

	// The first weekly issue's cells, scrolled so that every one of them is in view and made.
	static Transform Shown(MainActivity main, int issue = 0)
	{
		var content = MainScreen.Content(main, 1, issue);
		content.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 600);
		Assert.True(TestApp.Run(() => !MainScreen.Cells(content).Contains("(empty)"), 120), string.Join(",", MainScreen.Cells(content)));
		return content;
	}

	[Fact]
	public void MagazineAllGivesTabsIssueButtonsAndTheIssuesCells()
	{
		using var app = new TestApp();
		MainScreen.Build();
		Demo(true);
		var main = MainScreen.Open();
		Assert.Equal(new[] { "check_103_12,13", "check_102_11", "check_101_10", "check_100_9" }, MainScreen.Buttons(main, "tabs_weekly"));
		Assert.Equal(new[] { "check_202_4", "check_201_3", "check_200_2" }, MainScreen.Buttons(main, "tabs_monthly"));
		Assert.Equal("12,13号", main.transform.Find("Panel/tabs_weekly/check_103_12,13/Button/Off/Label").GetComponent<Text>().text);
		Assert.Equal("check_103_12,13", MainScreen.Selected(main, "tabs_weekly"));
		// the event banners first, then the episode with a colour thumbnail, then by the day each turns free
		var content = Shown(main);
		Assert.Equal(new[] { "banner", "第3話 地区予選", "3月19日（火）更新", "第3話 文化祭前夜", "3月20日（水）更新", "第3話 決闘" }, MainScreen.Cells(content));
		Assert.Equal(2, content.Find("MagazineTopCarouselMask/MagazineTopCarousel").GetComponent<Carousel>().getObjectCount());
		Assert.Equal("3/19から無料", Cell(content, "第3話 文化祭前夜").Find("view_magazine_episode/thumbnail/view_magazine_episode_update_date_base/Text").GetComponent<Text>().text);
		Assert.True(TestApp.Errors.Count == 0, TestApp.Log);
	}

	[Fact]
	public void TapOnAvailableEpisodeOpensTheViewerAndOnUnavailableThePurchasePath()
	{
		using var app = new TestApp();
		MainScreen.Build();
		Demo(true);
		var main = MainScreen.Open();
		TestApp.Tap(main.transform.Find("Panel/tabs_weekly/check_102_11/Button"));	// the user has bought 1202 of this issue
		Assert.True(TestApp.Run(() => MainScreen.Selected(main, "tabs_weekly") == "check_102_11", 60));
		var content = Shown(main, 1);
		Point.setPoint(0);
		TestApp.Tap(Cell(content, "第2話 雨のグラウンド").Find("view_magazine_episode"));	// 30p, not bought: payment/episode, subscription, account/point, then the dialog (job 14's)
		Assert.True(TestApp.Run(() => Point.getPoint() == 540, 300), "the purchase check did not ask the balance");
		Assert.Null(Constant.Static.RtrsCanvasTop.Find("activity_viewer"));
		Assert.Equal(LinkManager.Scene.MAGAZINE, LinkManager.instance.getNowScene());

		TestApp.Tap(Cell(content, "第2話 初めてのクロワッサン").Find("view_magazine_episode"));	// bought
		Assert.NotNull(Constant.Static.RtrsCanvasTop.Find("activity_viewer"));
		Assert.Equal(LinkManager.Scene.VIEWER, LinkManager.instance.getNowScene());
	}

	// Back from a banner's campaign link (which deletes the main screen), a second MainActivity is made and loads as the first did.
	[Fact]
	public void MainScreenMadeAgainLoads()
	{
		using var app = new TestApp();
		MainScreen.Build();
		Scene.PlainActivity("activity_campaign");
		Demo(true);
		var first = MainScreen.Open();
		LinkManager.instance.launchActivity("magazinepocket://campaign", true);	// as a banner's "#magazinepocket://campaign" does
		Assert.True(first == null);
		TestApp.Run(() => false, 40);
		EngineHost.PressKey(KeyCode.Escape);
		MainActivity main = null;
		Assert.True(TestApp.Run(() => (main = Constant.Static.RtrsCanvasTop.Find("activity_main")?.GetComponent<MainActivity>()) != null && MainScreen.Loaded(main), 600), TestApp.Log);
		Assert.True(TestApp.Errors.Count == 0, TestApp.Log);
	}

	// A pull down of the shown issue past 200 reloads magazine/all; a shorter one does not.
	[Theory]
	[InlineData(150f, false)]
	[InlineData(250f, true)]
	public void PullPastTheThresholdReloads(float pull, bool reloads)
	{
		using var app = new TestApp();
		MainScreen.Build();
		Demo(true);
		var main = MainScreen.Open();
		var content = Shown(main);
		var old = content.GetChild(1).gameObject;
		content.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
		var trigger = content.parent.GetComponent<EventTrigger>();
		trigger.OnBeginDrag(new PointerEventData(null) { position = new Vector2(500, 1000) });
		trigger.OnDrag(new PointerEventData(null) { position = new Vector2(500, 1000 - pull) });
		trigger.OnEndDrag(new PointerEventData(null) { position = new Vector2(500, 1000 - pull) });
		Assert.Equal(reloads, !main.IsFinishProcessing());
		TestApp.Run(() => MainScreen.Loaded(main) && old == null, 300);
		Assert.Equal(reloads, old == null);
		Assert.True(MainScreen.Loaded(main));
		Assert.True(TestApp.Errors.Count == 0, TestApp.Log);
	}

	// The default issue: a subscriber's weekly one is the newest, anyone else's the 4th; the monthly one is the 3rd
	// Only a subscriber with auto-download gets the image_list.
	[Theory]
	[InlineData(true, "check_103_12,13")]
	[InlineData(false, "check_100_9")]
	public void DefaultIssueDependsOnSubscriptionAndSoDoesTheDownloadList(bool subscriber, string weekly)
	{
		using var app = new TestApp();
		MainScreen.Build();
		Demo(subscriber);
		var main = MainScreen.Open();
		Assert.Equal(weekly, MainScreen.Selected(main, "tabs_weekly"));
		TestApp.Tap(main.transform.Find("Panel/tab/TabR"));
		Assert.True(TestApp.Run(() => MainScreen.Loaded(main) && main.transform.Find("Panel/tabs_monthly").gameObject.activeSelf, 120));
		Assert.Equal("check_200_2", MainScreen.Selected(main, "tabs_monthly"));
		string list = (string)typeof(MainActivity).GetField("m_MagazinImageList", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
		if (subscriber) Assert.StartsWith("1|102,1102|" + app.Api.BaseUrl + "/img/page_1102_1.png,1102|", list);	// wifi only, the first issue with a readable episode
		else Assert.Empty(list);
		Assert.True(TestApp.Errors.Count == 0, TestApp.Log);
	}

	[Fact]
	public void FirstRunShowsTheTutorialCarouselAndNoPopups()
	{
		using var app = new TestApp();
		MainScreen.Build();
		UserManager.setTutorialViewed(false);
		TestApp.Prefab("prefab/TutorialSelect");
		TestApp.Prefab("prefab/TutorialFirstPage");
		Demo(false);
		var main = MainScreen.Open();
		var offset = GameObject.Find("SettingsOffset").transform;
		var tutorial = offset.Find("TotorialCarousel").GetComponent<Carousel>();
		Assert.Equal(5, tutorial.getObjectCount());
		Assert.NotNull(offset.Find("TotorialCarousel/TutorialSelect"));
		Assert.NotNull(offset.Find("TutorialFirstPage"));
		Assert.True(PopupManager.instance.InformationRequested && PopupManager.instance.NoticeRequested);
		Assert.True(TestApp.Errors.Count == 0, TestApp.Log);
	}

	// A large store of saved pages: the warning with its size; "later" asks again 600 MB on.
	[Fact]
	public void StorageWarningOffersToDeleteAndLaterWaitsFor600MBMore()
	{
		using var app = new TestApp();
		MainScreen.Build();
		Demo(true);
		MainActivity.m_ShowStrageCheckPopup = true;
		MainActivity.m_ShowStrageCheckMBytes = 1300f;
		var main = MainScreen.Open();
		Assert.True(Scene.DialogShown);
		Assert.StartsWith("現在の保存容量1300.00MB\n保存データ容量が大きくなっています。", TestApp.Dialog("3Button"));
		TestApp.Press("Button2");
		Assert.True(TestApp.Run(() => UserManager.getCheckStrageSize() == 1800, 120));
		Assert.False(MainActivity.m_ShowStrageCheckPopup);
		Assert.True(TestApp.Errors.Count == 0, TestApp.Log);
	}
}
