// Job 6, deep links and navigation: LinkManager.onOpenURL / launchActivity (magazinepocket:// URLs to scenes and
// parameters), the scene stack and the back key (through GaltaZa), other schemes, a malformed query.
// The target activities are plain prefabs here (each activity's own work is its own job's test), but for the forms
// whose parameters the target reads: magazine, event (the main screen), setting/* (Settings), viewer.
using System.Linq;
using UnityEngine;
using Xunit;

public class Job06DeepLinkTests
{
	// The app after the splash: the magazine top is showing and URL schemes are taken.
	static void AtMagazineTop()
	{
		Scene.Build();
		Scene.IdleMainActivity();
		foreach (string a in new[] { "activity_campaign", "activity_firstepisode", "activity_privilegeepisode", "activity_Lounge",
			"activity_backnumber", "activity_bookshelf", "activity_PointPayment", "activity_title" })
			Scene.PlainActivity(a);
		SplashActivity.isEnableUrlScheme = true;
		LinkManager.instance.execActivity(LinkManager.Scene.MAGAZINE);
		Assert.Equal(LinkManager.Scene.MAGAZINE, LinkManager.instance.getNowScene());
	}

	static bool Shown(string activity) => GameObject.Find("/Main Camera/Canvas/Top/" + activity) != null;

	[Theory]
	[InlineData("magazinepocket://campaign", LinkManager.Scene.CAMPAIGN, "activity_campaign", null, 0)]
	[InlineData("magazinepocket://first_episode", LinkManager.Scene.FIRST_EPISODE, "activity_firstepisode", null, 0)]
	[InlineData("magazinepocket://privilege_episode", LinkManager.Scene.PRIVILEGE_EPISODE, "activity_privilegeepisode", null, 0)]
	[InlineData("magazinepocket://lounge/community?community_id=4", LinkManager.Scene.LOUNGE_COMMUNITY, "activity_Lounge", "community_id", 4)]
	[InlineData("magazinepocket://lounge/community", LinkManager.Scene.LOUNGE_COMMUNITY, "activity_Lounge", "community_id", 0)]
	[InlineData("magazinepocket://lounge/event?event_id=12", LinkManager.Scene.LOUNGE_EVENT, "activity_Lounge", "event_id", 12)]
	[InlineData("magazinepocket://back_number/magazine", LinkManager.Scene.BACK_NUMBER2, "activity_backnumber", null, 0)]
	[InlineData("magazinepocket://store/title?order=recommend", LinkManager.Scene.BACK_NUMBER3, "activity_backnumber", null, 0)]
	[InlineData("magazinepocket://store/title", LinkManager.Scene.BACK_NUMBER1, "activity_backnumber", null, 0)]
	[InlineData("magazinepocket://bookshelf/magazine", LinkManager.Scene.BOOKSHELF_MAGAZINE, "activity_bookshelf", null, 0)]
	[InlineData("magazinepocket://bookshelf/episode?title_id=3", LinkManager.Scene.BOOKSHELF_EPISODE, "activity_title", "title_id", 3)]
	[InlineData("magazinepocket://store/episode?title_id=5", LinkManager.Scene.STORE_EPISODE, "activity_title", "connection_type", 1)]
	[InlineData("magazinepocket://point_purchase", LinkManager.Scene.POINT_PURCHASE, "activity_PointPayment", null, 0)]
	public void LinkOpensItsSceneWithItsParameters(string url, LinkManager.Scene scene, string activity, string param, int value)
	{
		using var app = new TestApp();
		AtMagazineTop();
		LinkManager.instance.onOpenURL(url);
		Assert.Equal(scene, LinkManager.instance.getNowScene());
		Assert.True(Shown(activity));
		if (param != null) Assert.Equal(value, LinkManager.instance.getParam(param));
		Assert.True(TestApp.Errors.Count == 0, TestApp.Log);
	}

	[Fact]
	public void BackKeyWalksBackToTheTopThenAsksToQuit()
	{
		using var app = new TestApp();
		AtMagazineTop();
		LinkManager.instance.onOpenURL("magazinepocket://campaign");
		LinkManager.instance.onOpenURL("magazinepocket://first_episode");
		Assert.Equal(LinkManager.Scene.FIRST_EPISODE, LinkManager.instance.getNowScene());
		Assert.False(Shown("activity_campaign"));

		TestApp.Run(() => false, 40);
		EngineHost.PressKey(KeyCode.Escape);
		TestApp.Run(() => false, 40);
		Assert.Equal(LinkManager.Scene.MAGAZINE, LinkManager.instance.getNowScene());	// a top scene goes back to the magazine top
		Assert.False(Shown("activity_firstepisode"));
		Assert.True(Shown("activity_main"));
		Assert.False(Scene.DialogShown);

		EngineHost.PressKey(KeyCode.Escape);
		TestApp.Run(() => false, 40);
		Assert.True(Scene.DialogShown);
		Assert.Equal("アプリケーションを終了します", TestApp.Dialog("Confirm"));
		Assert.False(EngineHost.QuitRequested);
		TestApp.Press("ButtonYes");
		Assert.True(EngineHost.QuitRequested);
		Assert.True(TestApp.Errors.Count == 0, TestApp.Log);
	}

	[Fact]
	public void OtherSchemesGoToOpenUrl()
	{
		using var app = new TestApp();
		AtMagazineTop();
		LinkManager.instance.onOpenURL("https://example.com/page?a=1");
		Assert.Equal(new[] { "https://example.com/page?a=1" }, Application.OpenedUrls);
		Assert.Equal(LinkManager.Scene.MAGAZINE, LinkManager.instance.getNowScene());
	}

	// A link handed over on resume (UserManager's url scheme, read in LinkManager.OnApplicationPause) with a key
	// that has no value and a repeated key: the scene still opens and the app does not quit.
	[Fact]
	public void MalformedQueryDoesNotTakeTheAppDown()
	{
		using var app = new TestApp();
		AtMagazineTop();
		UserManager.setUrlScheme("magazinepocket://lounge/event?event_id&event_id=7&event_id=8");
		EngineHost.Pause(true);
		EngineHost.Pause(false);
		Assert.True(TestApp.Errors.Count == 0, TestApp.Log);
		Assert.False(EngineHost.QuitRequested);
		Assert.Equal(LinkManager.Scene.LOUNGE_EVENT, LinkManager.instance.getNowScene());
		Assert.Equal(8, LinkManager.instance.getParam("event_id"));
		Assert.Equal("", UserManager.getUrlScheme());
	}

	// The main screen loaded as the splash hands over (Job03's MainScreen), URL schemes taken.
	static MainActivity AtMainScreen()
	{
		MainScreen.Build();
		TestApp.User();
		var main = MainScreen.Open();
		SplashActivity.isEnableUrlScheme = true;
		return main;
	}

	// magazine: the main screen reloads on the issue given by id (its type found from magazine/all) or by type and id.
	[Theory]
	[InlineData("magazinepocket://magazine?magazine_id=201", "tabs_monthly", "check_201_3")]
	[InlineData("magazinepocket://magazine?magazine_type=1&magazine_id=101", "tabs_weekly", "check_101_10")]
	[InlineData("magazinepocket://magazine?magazine_type=3&magazine_id=101", "tabs_weekly", "check_101_10")]	// no such type: weekly
	[InlineData("magazinepocket://magazine?magazine_type=2&magazine_id=999", "tabs_monthly", "check_202_4")]	// no such issue: the first
	[InlineData("magazinepocket://magazine?magazine_id=999", "tabs_weekly", "check_103_12,13")]
	public void MagazineLinkShowsThatIssue(string url, string tab, string issue)
	{
		using var app = new TestApp();
		var main = AtMainScreen();
		LinkManager.instance.onOpenURL(url);
		TestApp.Wait(0.2f);
		Assert.True(TestApp.Run(() => MainScreen.Loaded(main), 600), TestApp.Log);
		Assert.Equal(LinkManager.Scene.MAGAZINE, LinkManager.instance.getNowScene());
		Assert.True(main.transform.Find("Panel/" + tab).gameObject.activeSelf);
		Assert.Equal(issue, MainScreen.Selected(main, tab));
		Assert.True(TestApp.Errors.Count == 0, TestApp.Log);
	}

	// event: the main screen reloads, then the event's url (event API) opens in its web view.
	[Fact]
	public void EventLinkOpensTheEventPage()
	{
		using var app = new TestApp();
		var main = AtMainScreen();
		TestApp.Tree(main.gameObject, "WebViewPage/Header", "WebViewPage/Footer/BackButton:Button,Image", "WebViewPage/Footer/ForwardButton:Button,Image",
			"WebViewPage/CaptionText:Text");
		LinkManager.instance.onOpenURL("magazinepocket://event?event_id=1");
		Assert.Equal(LinkManager.Scene.EVENT, LinkManager.instance.getNowScene());
		Assert.True(TestApp.Run(() => main.GetComponentInChildren<WebViewObject>()?.LoadedUrls.Count > 0, 600), TestApp.Log);
		Assert.Equal(new[] { "https://example.invalid/event/1" }, main.GetComponentInChildren<WebViewObject>().LoadedUrls);
		Assert.True(TestApp.Errors.Count == 0, TestApp.Log);
	}

	// setting/*: from the magazine top the side menu opens, then Settings on the page of the link (a notice by its id).
	[Theory]
	[InlineData("magazinepocket://setting", LinkManager.Scene.SETTING, "TopPage", null)]
	[InlineData("magazinepocket://setting/push_notification", LinkManager.Scene.SETTING_PUSH_NOTIFICATION, "PushNotificationPage", null)]
	[InlineData("magazinepocket://setting/notice?notice_id=2", LinkManager.Scene.SETTING_NOTICE, "NotifyInfo", "メンテナンスのお知らせ")]
	public void SettingLinkOpensSettingsOnItsPage(string url, LinkManager.Scene scene, string page, string title)
	{
		using var app = new TestApp();
		AtMagazineTop();
		Job05SideMenuTests.Prefabs();
		TestApp.User();
		LinkManager.instance.onOpenURL(url);
		Assert.Equal(scene, LinkManager.instance.getNowScene());
		Settings settings = null;
		string Pages() => string.Join(",", settings.transform.Find("Mask").Cast<Transform>().Where(t => t.gameObject.activeSelf && t.Find("ScrollView") != null).Select(t => t.name));
		Assert.True(TestApp.Run(() => (settings = GameObject.Find("/Main Camera/SettingsCanvas/SettingsOffset/Settings")?.GetComponent<Settings>()) != null && Job19SettingsTests.Idle(settings) && Pages() == page, 900),
			(settings == null ? "no settings" : Pages()) + TestApp.Log);
		if (title != null) Assert.Equal(title, TestApp.Text(settings.transform, "Mask/NotifyInfo/ScrollView/Content/InfoTitleText"));
		Assert.True(TestApp.Errors.Count == 0, TestApp.Log);
	}

	// viewer: LaunchViewer with the ids of the query (the demo user has bought 1102; 1101 is free).
	[Theory]
	[InlineData("magazinepocket://viewer?magazine_id=102&episode_id=1102", 102, 1102, 4)]
	[InlineData("magazinepocket://viewer?episode_id=1101", 101, 1101, 5)]
	public void ViewerLinkOpensTheEpisode(string url, int magazine, int episode, int pages)
	{
		using var app = new TestApp();
		PurchaseStage.Build(1);
		ViewerStage.Build();
		TestApp.User();
		TestApp.Tree(TestApp.Node("Main Camera/Canvas/Top/activity_main"), ":Canvas", "Panel/toolbar", "Panel/tab/TabL", "Panel/tab/TabR", "Panel/tabs_weekly:Image",
			"Panel/tabs_monthly:Image", "WebViewPage/WebViewObject").AddComponent<MainActivity>().enabled = false;	// the main screen idle (job 3's)
		SplashActivity.isEnableUrlScheme = true;
		LinkManager.instance.execActivity(LinkManager.Scene.MAGAZINE, _IsIgnoreTutorial: true);
		LinkManager.instance.onOpenURL(url);
		Assert.True(TestApp.Run(() => ViewerStage.Page() == 0 && ViewerStage.Idle(), 900), "the viewer did not open\n" + TestApp.Log);
		Assert.Equal(LinkManager.Scene.VIEWER, LinkManager.instance.getNowScene());
		Assert.Equal((magazine, episode, 0), ViewerStage.Bookmark());
		Assert.Equal(pages, ViewerStage.Pages());
		Assert.True(TestApp.Errors.Count == 0, TestApp.Log);
	}
}
