// Job 20 (rest): the first-run page's buttons, and the TutorialManagerEx overlays (campaign, lounge, first episode, free point,
// first viewer) made and shown as their callers do, run step by step to their end.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class Job20TutorialOverlayTests
{
	static Transform Overlay => Constant.Static.RtrsCanvasTop.Find("activity_tutorial_ex");

	static void Scene()
	{
		global::Scene.Build();
		TestApp.User();
		GoogleAnalyticsV3.Hits.Clear();
	}

	static string[] Images(string part, params string[] names) => names.Select(n => part + "/" + n + ":Image").ToArray();

	/// <summary>The overlay prefab with every part the animations look up; the parts and their touch signs start hidden.</summary>
	static void OverlayPrefab()
	{
		var nodes = Images("FirstCampaign", "Gray", "CircleImage", "TextImage", "InfoImage", "TouchImage")
			.Concat(Images("FirstLounge", "Gray", "SpotImage1", "SpotImage2", "ArrowImage1", "ArrowImage2", "TextImage1", "TextImage2", "CircleImage", "InfoImage", "TouchImage"))
			.Concat(Images("FirstEpisode", "Gray", "CircleImage", "TextImage", "InfoImage", "TouchImage", "ArrowImage1", "ArrowImage2", "ArrowImage3", "ArrowImage4", "ArrowImage5", "ArrowImage6"))
			.Concat(Images("FreePointGet", "Gray", "SpotImage", "ArrowImage", "CircleImage", "TextImage", "EffectImage", "BoxImage", "TouchImage")).Append("FreePointGet/TextImage/PointText:Text")
			.Concat(Images("FirstViewer1", "Gray1", "Gray2", "CircleImage", "TextImage", "InfoImage", "FingerImage", "SwipeSign"))
			.Concat(new[] { "C", "L", "R", "U", "D", "LU", "LD", "RU", "RD" }.Select(d => "FirstViewer1/SwipeSign/Text" + d + ":Text"))
			.Concat(Images("FirstViewer2", "Gray", "CircleImage", "TextImage", "InfoImage", "FingerImage")).ToArray();
		var prefab = TestApp.Prefab("prefab/activity_tutorial_ex", nodes);
		foreach (Transform part in prefab.transform) {
			part.gameObject.SetActive(false);
			part.Find("TouchImage")?.gameObject.SetActive(false);
		}
		prefab.AddComponent<TutorialManagerEx>();
	}

	/// <summary>The viewer's page carousel (two pages) and menu that the first-viewer overlay works on.</summary>
	static Carousel ViewerPages()
	{
		var carousel = TestApp.Add<Carousel>("Main Camera/Canvas/Top/activity_viewer/MagazineCarousel");
		for (int i = 0; i < 2; i++) {
			var page = TestApp.Node("Main Camera/Canvas/Top/activity_viewer/MagazineCarousel/Page" + i).AddComponent<RectTransform>();
			page.anchoredPosition = new Vector2(-1080 * i, 0);
			carousel.getObjects().Add(page.gameObject);
		}
		TestApp.Node("Main Camera/Canvas/Top/activity_viewer/Menu");
		return carousel;
	}

	static void Show(TutorialManagerEx.TutorialType type)
	{
		PrefabUtil.Create<TutorialManagerEx>("prefab/activity_tutorial_ex", Constant.Static.RtrsCanvasTop, false);
		TutorialManagerEx.Instance.Show(type);
	}

	/// <summary>Waits until the step's sign ("tap to go on") shows, lets the step take taps, and taps.</summary>
	static void Tap(string sign)
	{
		Assert.True(TestApp.Run(() => Overlay.Find(sign).gameObject.activeSelf, 400), "no sign " + sign);
		TestApp.Run(() => false, 15);
		TutorialManagerEx.Instance.PushButton(0);
	}

	// Each step shows its part, waits for a tap after its sign appears, and hands on; after the last the overlay goes
	// and the back key is the app's again.
	[Theory]
	[InlineData(TutorialManagerEx.TutorialType.FIRST_CAMPAIGN, "FirstCampaign/TextImage", "FirstCampaign/TouchImage")]
	[InlineData(TutorialManagerEx.TutorialType.FIRST_LOUNGE, "FirstLounge/TextImage1", "FirstLounge/TouchImage", "FirstLounge/TextImage2", "FirstLounge/TouchImage")]
	[InlineData(TutorialManagerEx.TutorialType.FIRST_EPISODE, "FirstEpisode/TextImage", "FirstEpisode/TouchImage")]
	[InlineData(TutorialManagerEx.TutorialType.FIRST_VIEWER, "FirstViewer1", "FirstViewer1/InfoImage", "FirstViewer2", "FirstViewer2/InfoImage")]
	public void OverlayRunsItsStepsToTheEnd(TutorialManagerEx.TutorialType type, params string[] steps)
	{
		using var app = new TestApp();
		Scene();
		OverlayPrefab();
		ViewerPages();
		Show(type);
		Assert.True(TutorialManagerEx.IsExec());
		var overlay = Overlay;
		string swipe = null;
		for (int i = 0; i < steps.Length; i += 2) {
			Assert.True(TestApp.Run(() => overlay.Find(steps[i]).gameObject.activeSelf, 200), "step " + steps[i] + " not shown");
			Tap(steps[i + 1]);
			Assert.False(LinkManager.instance.IsEnableBackKey(true));   // the overlay holds the back key
			swipe ??= overlay.Find("FirstViewer1/SwipeSign/TextC").GetComponent<Text>().text;
		}
		Assert.True(TestApp.Run(() => overlay == null, 400), "the overlay did not end");
		Assert.False(TutorialManagerEx.IsExec());
		Assert.True(LinkManager.instance.IsEnableBackKey(true));
		if (type == TutorialManagerEx.TutorialType.FIRST_VIEWER) {
			Assert.Contains("スワイプで", swipe);   // the sign followed the finger over the pages
			Assert.True(GameObject.Find("Main Camera/Canvas/Top/activity_viewer/Menu").activeSelf);
		}
	}

	// The viewer shows FIRST_VIEWER while TutorialManager says so, then marks it seen: after a restart it is not shown again.
	[Fact]
	public void ViewerTutorialIsShownOnceAcrossRestarts()
	{
		using var app = new TestApp();
		Scene();
		Assert.True(TutorialManager.shouldViewerTutorial());
		TutorialManager.instance.hideViewer();   // what ViewerActivity does right after showing it
		Object.DestroyImmediate(GameObject.Find("System").GetComponent<TutorialManager>());
		TestApp.Add<TutorialManager>("System");
		Assert.False(TutorialManager.shouldViewerTutorial());
		Assert.True(UserManager.mViewerLaunched);
	}

	// Points won in the viewer: the next top screen shows FREE_POINT_GET with them, a tap gives way to the top tutorial,
	// and the points are shown once only.
	[Fact]
	public void FreePointOverlayShowsTheWonPointsOnceThenTheTopTutorial()
	{
		using var app = new TestApp();
		UserManager.mViewerLaunched = true;
		UserManager.setViewerTutorialViewed(true);
		Scene();
		OverlayPrefab();
		var top = TestApp.Prefab("prefab/activity_tutorial", "ImageBar:Image", "top:Image,Button", "top/Button:Image,Button", "top/Image:Image", "top/mov1:Image", "top/mov2:Image", "top/mov3:Image");
		top.transform.Find("top").gameObject.SetActive(false);

		TutorialManager.instance.GainPoint = 30;   // as ViewerActivity keeps it from viewer/episode
		TutorialManager.instance.showTop(LinkManager.Scene.STORE_EPISODE);
		Assert.True(TestApp.Run(() => Overlay != null && Overlay.Find("FreePointGet").gameObject.activeSelf, 10));
		Assert.Equal("30", Overlay.Find("FreePointGet/TextImage/PointText").GetComponent<Text>().text);
		Assert.Contains(GoogleAnalyticsV3.Hits, h => h.Contains("017_tutorial_ptpresent"));
		var overlay = Overlay;
		Tap("FreePointGet/TouchImage");
		Assert.Equal(0, TutorialManager.instance.GainPoint);
		Assert.True(Constant.Static.RtrsCanvasTop.Find("activity_tutorial/top").gameObject.activeSelf);
		Assert.True(TestApp.Run(() => overlay == null, 200));

		TutorialManager.instance.showTop(LinkManager.Scene.STORE_EPISODE);
		EngineHost.Step();
		Assert.Null(Overlay);
	}

	static TutorialFirstPage FirstPage()
	{
		Scene();
		var prefab = TestApp.Prefab("prefab/TutorialFirstPage", ":Image", "TutorialBgImage:Image", "TutorialLoginButton:Image,Button", "TutorialStartButton:Image,Button");
		prefab.AddComponent<TutorialFirstPage>();
		var offset = GameObject.Find("Main Camera/SettingsCanvas/SettingsOffset").transform;
		TestApp.Node("Main Camera/SettingsCanvas/SettingsOffset/TotorialCarousel");
		var page = PrefabUtil.Create("prefab/TutorialFirstPage", offset, false).GetComponent<TutorialFirstPage>();   // as MainActivity.SetupTutorial
		Assert.Equal(new Vector2(1080, 1920), page.GetComponent<RectTransform>().sizeDelta);
		return page;
	}

	// "Start": both buttons stop taking taps, the page fades out and goes, uncovering the tutorial carousel.
	[Fact]
	public void FirstPageStartFadesItAwayOverTheCarousel()
	{
		using var app = new TestApp();
		var page = FirstPage();
		page.StartButton();
		Assert.False(GameObject.Find("TutorialLoginButton").GetComponent<Button>().enabled);
		Assert.False(GameObject.Find("TutorialStartButton").GetComponent<Button>().enabled);
		Assert.Contains(GoogleAnalyticsV3.Hits, h => h.Contains("017_tutorial_001"));
		EngineHost.Step();
		Assert.InRange(GameObject.Find("TutorialBgImage").GetComponent<Image>().color.a, 0.01f, 0.99f);
		Assert.True(TestApp.Run(() => page == null, 30));
		Assert.NotNull(GameObject.Find("TotorialCarousel"));
		Assert.False(UserManager.getTutorialViewed());
	}

	// "Login" on the first run: the tutorial is marked seen, the link opens the side menu (whose waking builds the settings)
	// and the settings slide to their login page.
	[Fact]
	public void FirstPageLoginEndsOnTheSettingsLoginPage()
	{
		using var app = new TestApp();
		var page = FirstPage();
		global::Scene.IdleMainActivity();
		Job05SideMenuTests.Prefabs();
		LinkManager.instance.execActivity(LinkManager.Scene.MAGAZINE);
		TestApp.Wait(0.5f);
		page.LoginButton();
		Assert.True(UserManager.getTutorialViewed());
		var settings = GameObject.Find("Main Camera/SettingsCanvas/SettingsOffset/Settings");
		Assert.True(TestApp.Run(() => settings.transform.Find("Mask/RegistrationLogin").gameObject.activeSelf && !settings.transform.Find("Mask/RegistrationPage").gameObject.activeSelf, 600), TestApp.Log);
		Assert.Equal(0f, settings.transform.Find("Mask/RegistrationLogin").GetComponent<RectTransform>().anchoredPosition.x);
		Assert.Null(GameObject.Find("TotorialCarousel"));
		Assert.Equal(LinkManager.Scene.SETTING_LOGIN, LinkManager.instance.getNowScene());
		Assert.True(TestApp.Errors.Count == 0, TestApp.Log);
	}
}
