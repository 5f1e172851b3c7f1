// Job 20: tutorials. TutorialSelect as MainActivity's tutorial carousel holds it (birth year and sex to tutorial/recommend),
// TutorialManager's top tutorial under its conditions. The TutorialManagerEx overlays are in Job20TutorialOverlayTests.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class Job20TutorialTests
{
	static void Scene()
	{
		global::Scene.Build();
		TestApp.User();
	}

	[Fact]
	public void SelectSendsBirthYearAndSexThenOpensFirstEpisodes()
	{
		using var app = new TestApp();
		Scene();
		TestApp.Prefab("prefab/Carousel", ":Image").AddComponent<Carousel>();
		TestApp.Prefab("prefab/activity_firstepisode");   // an empty stand-in of the first-episode screen (job 11's)
		var offset = TestApp.Node("Main Camera/SettingsCanvas/SettingsOffset").transform;
		TestApp.Node("Main Camera/SettingsCanvas/SettingsOffset/TutorialSplash").SetActive(false);
		var carousel = TestApp.Add<Carousel>("Main Camera/SettingsCanvas/SettingsOffset/TotorialCarousel");
		var page = TestApp.Node("Main Camera/SettingsCanvas/SettingsOffset/TotorialCarousel/Page");
		TestApp.Add<RectTransform>("Main Camera/SettingsCanvas/SettingsOffset/TotorialCarousel/Page/YearSelectImage");
		var male = TestApp.Add<Toggle>("Main Camera/SettingsCanvas/SettingsOffset/TotorialCarousel/Page/MaleToggle");
		TestApp.Add<Toggle>("Main Camera/SettingsCanvas/SettingsOffset/TotorialCarousel/Page/FemaleToggle");
		var select = page.AddComponent<TutorialSelect>();
		EngineHost.Step();
		var years = GameObject.Find("TotorialYearCarousel").GetComponent<Carousel>();
		Assert.Equal(DateTime.Now.Year - 1900 + 1, years.getObjects().Count);

		male.isOn = true;
		int year = DateTime.Now.Year - years.m_SelectedIndex;	// the year shown; the carousel is reset when it goes
		select.CompleteButton();
		Assert.True(offset.Find("TutorialSplash").gameObject.activeSelf);
		Assert.True(TestApp.Run(() => UserManager.getTutorialViewed(), 600), "the recommend call did not end");
		Assert.True(TestApp.Run(() => carousel == null, 10));
		Assert.NotNull(Constant.Static.RtrsCanvasTop.Find("activity_firstepisode"));
		using var http = new System.Net.Http.HttpClient();
		var profile = LitJson.JsonMapper.ToObject(http.GetStringAsync(app.Api.BaseUrl + "/v1/account/profile?user_id=1").Result)["data"];
		Assert.Equal(year, (int)profile["birthyear"]);
		Assert.Equal(1, (int)profile["sex"]);
	}

	// The top tutorial shows once the viewer and its tutorial were seen, on the listed scenes, until tapped away.
	[Theory]
	[InlineData(LinkManager.Scene.MAGAZINE, true, true, false, true)]
	[InlineData(LinkManager.Scene.LOUNGE, true, true, false, true)]
	[InlineData(LinkManager.Scene.MAGAZINE, false, true, false, false)]
	[InlineData(LinkManager.Scene.MAGAZINE, true, false, false, false)]
	[InlineData(LinkManager.Scene.MAGAZINE, true, true, true, false)]
	[InlineData(LinkManager.Scene.SETTING, true, true, false, false)]
	public void TopTutorialUnderItsConditions(LinkManager.Scene scene, bool viewerLaunched, bool viewerTutorial, bool topViewed, bool shown)
	{
		using var app = new TestApp();
		UserManager.mViewerLaunched = viewerLaunched;
		UserManager.setViewerTutorialViewed(viewerTutorial);
		UserManager.setTopTutorialViewed(topViewed);
		Scene();
		var nodes = new[] { "ImageBar:Image", "top:Image,Button", "top/Button:Image,Button", "top/Image:Image", "top/mov1:Image", "top/mov2:Image", "top/mov3:Image" };
		var prefab = TestApp.Prefab("prefab/activity_tutorial", nodes);
		prefab.transform.Find("top").gameObject.SetActive(false);
		prefab.AddComponent<ViewerActivity>();

		TutorialManager.instance.showTop(scene);
		EngineHost.Step();
		var top = Constant.Static.RtrsCanvasTop.Find("activity_tutorial/top");
		Assert.Equal(shown, top != null && top.gameObject.activeSelf);
		if (!shown) return;
		TestApp.Run(() => false, 90);   // the tap is taken once the animation ends
		top.GetComponent<Button>().onClick.Invoke();
		Assert.Null(Constant.Static.RtrsCanvasTop.Find("activity_tutorial"));
		Assert.True(UserManager.getTopTutorialViewed());
	}
}
