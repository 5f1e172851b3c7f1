// Job 13 (viewer): ViewerActivity opened by LinkManager.LaunchViewer on a test-made prefab and the API stand-in:
// pages, footer strip, last page (viewer/finish), the view report (viewer/episode, Noah) and the bookmark.
using System.Linq;
using NoahUnity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The viewer's prefabs and the objects it looks up (on top of PurchaseStage); shared by jobs 13, 14 and 22.</summary>
public static class ViewerStage
{
	public static void Build()
	{
		var canvas = Constant.Static.RtrsCanvas.gameObject;
		if (canvas.GetComponent<CanvasScalerController>() == null) canvas.AddComponent<CanvasScalerController>();
		if (CALLEVEL.NoahManager.instance == null) TestApp.Add<CALLEVEL.NoahManager>("Noah");
		foreach (var n in new[] { "Twitter", "Facebook", "SocialWorker" }) TestApp.Node(n);
		TutorialManager.instance.hideViewer(); // the first-viewer tutorial has been seen
		PurchaseStage.Prefab("prefab/activity_viewer", "MagazineCarousel=Carousel", "Menu/ButtonBack=Button", "Menu/Footer/ScrollView=ScrollRectExt",
			"Menu/Footer/ScrollView/ScrollContent=VisibleController", "=ViewerActivity");
		PurchaseStage.Prefab("prefab/view_footer_episode", "=ViewCell,Button").GetComponent<RectTransform>().sizeDelta = new Vector2(200, 200);
		PurchaseStage.Prefab("prefab/view_footer_episode_contents", "=ViewCell", "ImageView=RawImage", "Title=Text", "UnRead", "Frame");
		PurchaseStage.Prefab("prefab/view_lastpage", "=ViewCell");
		PurchaseStage.Prefab("prefab/view_lastpage_contents", "PageBase");
		PurchaseStage.Prefab("prefab/view_lastpage_next_button", "Button=Button", "Button/Title=Text", "Button/Thumbnail=RawImage");
		PurchaseStage.Prefab("prefab/view_community_button", "Button=Button");
		PurchaseStage.Prefab("prefab/view_share_button", "Base/Title=Text", "Base/SubTitle=Text", "Base/ButtonBase/Twitter=Button",
			"Base/ButtonBase/Facebook=Button", "Base/ButtonBase/Line=Button", "Base/ButtonBase/Mail=Button");
		PurchaseStage.Prefab("prefab/view_privilegepoint", "Label=Text");
		PurchaseStage.Tree("DialogViewerBookmarker", PurchaseStage.Modal, "Button=Button").SetActive(false);
		PurchaseStage.Tree("DialogOk", PurchaseStage.Modal, "Text=Text", "Button=Button").SetActive(false);
	}

	public static Transform Viewer => Constant.Static.RtrsCanvasTop.Find("activity_viewer");
	static Carousel Carousel => Viewer?.Find("MagazineCarousel").GetComponent<Carousel>();

	/// <summary>The page shown (the last page after the episode's pages), or -1 while nothing is loaded.</summary>
	public static int Page() => Carousel == null || Carousel.getObjectCount() == 0 ? -1 : Carousel.m_SelectedIndex;
	public static int Pages() => Carousel.getObjectCount();

	/// <summary>The place kept by ViewerBookmarker.</summary>
	public static (int magazine, int episode, int page) Bookmark() =>
		(PlayerPrefs.GetInt("ViewerBookmarkerMagazineId", 0), PlayerPrefs.GetInt("ViewerBookmarkerEpisodeId", 0), PlayerPrefs.GetInt("ViewerBookmarkerPage", 0));

	/// <summary>The last page's contents once viewer/finish has filled it, else null.</summary>
	public static Transform LastPage()
	{
		var last = Carousel?.getObjects().LastOrDefault();
		return last == null ? null : last.transform.Find("view_lastpage_contents/PageBase");
	}

	/// <summary>Opens the viewer as the app does and waits for its pages.</summary>
	public static void Open(int magazineId, int episodeId, int page = 0)
	{
		LinkManager.instance.LaunchViewer(magazineId, episodeId, true, page);
		Assert.True(TestApp.Run(() => Page() == page && !ModalLoadingSign.m_IsShow && Idle(), 900), "the viewer did not open");
	}

	/// <summary>No request queued or in flight (NetworkRequest's queues are static: what a test leaves would run in the next one).</summary>
	public static bool Idle() => new[] { "m_RequestDescs", "m_ApiRequestDescs", "m_RetryRequestDescs", "m_ActiveRequestDescs" }
		.All(f => ((System.Collections.ICollection)typeof(NetworkRequest).GetField(f, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Count == 0);

	/// <summary>Goes to the last page and waits for viewer/finish.</summary>
	public static Transform ToLastPage()
	{
		var viewer = Viewer.GetComponent<ViewerActivity>();
		while (Page() < Pages() - 1) { int p = Page(); viewer.nextPage(); Assert.True(TestApp.Run(() => Page() == p + 1, 300), "no page turn"); }
		Assert.True(TestApp.Run(() => LastPage() != null && LastPage().gameObject.activeInHierarchy, 600), "no last page");
		return LastPage();
	}
}

public class Job13ViewerTests
{
	static string[] Footer() => Enumerable.Range(0, 3).Select(i => ViewerStage.Viewer.Find("Menu/Footer/ScrollView/ScrollContent/view_footer_episode_" + i + "/view_footer_episode_contents/Title"))
		.Select(t => t == null ? null : t.GetComponent<Text>().text).ToArray();

	static Transform Cell(int i) => ViewerStage.Viewer.Find("Menu/Footer/ScrollView/ScrollContent/view_footer_episode_" + i + "/view_footer_episode_contents");

	[Fact]
	public void ViewerReadsAnEpisodeToItsLastPage()
	{
		using var app = new TestApp();
		PurchaseStage.Build(1); // the demo user: has 1102 and 1202
		ViewerStage.Build();
		Noah.AllowNextConnection("noah-1");
		CALLEVEL.NoahManager.instance.connectAndCommit();

		ViewerStage.Open(102, 1102);
		Assert.Equal(4, ViewerStage.Pages()); // three pages and the last page
		Assert.Equal((102, 1102, 0), ViewerStage.Bookmark());
		Assert.True(TestApp.Run(() => Footer().All(t => t != null), 300), "footer: " + string.Join(",", Footer()));
		Assert.Equal(new[] { "銀河の剣士", "放課後ベーカリー", "雷鳴のストライカー" }, Footer());
		Assert.True(TestApp.Run(() => app.Api.Logs.Any(l => l.StartsWith("noah/view_episode user=1 ") && l.Contains("1102")), 300), "no Noah view");

		var last = ViewerStage.ToLastPage();
		Assert.Equal((102, 1102, 3), ViewerStage.Bookmark());
		Assert.Equal("第3話 決闘", last.Find("view_lastpage_next_button/Button/Title").GetComponent<Text>().text);
		Assert.Equal("シェアしてポイントGET", last.Find("view_share_button/Base/Title").GetComponent<Text>().text);
		Assert.NotNull(last.Find("view_community_button"));

		// back to a page, then close: the bookmark is dropped
		ViewerStage.Viewer.GetComponent<ViewerActivity>().prevPage();
		Assert.True(TestApp.Run(() => ViewerStage.Page() == 2, 300));
		LoungeStage.Tap(ViewerStage.Viewer.Find("Menu/ButtonBack"));
		Assert.True(TestApp.Run(() => ViewerStage.Viewer == null, 300), "the viewer did not close");
		Assert.Equal((0, 0, 0), ViewerStage.Bookmark());
	}

	[Fact]
	public void EpisodesChangeFromFooterAndLastPage()
	{
		using var app = new TestApp();
		PurchaseStage.Build(1);
		ViewerStage.Build();
		ViewerStage.Open(102, 1102);
		// the footer's 1202 (bought) opens in place
		Assert.True(TestApp.Run(() => Footer().All(t => t != null), 300));
		LoungeStage.Tap(ViewerStage.Viewer.Find("Menu/Footer/ScrollView/ScrollContent/view_footer_episode_1"));
		Assert.True(TestApp.Run(() => ViewerStage.Bookmark() == (102, 1202, 0), 600), "footer change: " + ViewerStage.Bookmark());
		// viewer/episode reported 1102 as read: the new strip shows it read, 1302 unread
		Assert.True(TestApp.Run(() => Footer().All(t => t != null) && !Cell(0).Find("UnRead").gameObject.activeSelf, 300), "1102 not read");
		Assert.True(Cell(2).Find("UnRead").gameObject.activeSelf);
		// the last page's next episode (1203, not bought) goes to the purchase dialog
		var last = ViewerStage.ToLastPage();
		LoungeStage.Tap(last.Find("view_lastpage_next_button/Button"));
		Assert.True(TestApp.Run(() => PurchaseStage.Shown("DialogPurchaseEpisode2") != null, 600), "no purchase dialog");
		LoungeStage.Wait(0.3f);
		Assert.Equal("第3話 文化祭前夜", PurchaseStage.Text(PurchaseStage.Shown("DialogPurchaseEpisode2"), "EpisodeHeader/Issue"));
	}

	[Fact]
	public void MainScreenOffersTheBookmarkBack()
	{
		using var app = new TestApp();
		PurchaseStage.Build(1);
		ViewerStage.Build();
		ViewerStage.Open(102, 1202, 2);
		Assert.Equal((102, 1202, 2), ViewerStage.Bookmark());
		// the app ends while reading and starts again on the main screen
		EngineHost.Reset();
		TestApp.Node("System/NetworkObject_Api").AddComponent<NetworkRequest>();
		TestApp.Node("System/NetworkObject_Image").AddComponent<NetworkRequest>();
		PurchaseStage.Build(1);
		ViewerStage.Build();
		LinkManager.instance.setNowScene(LinkManager.Scene.MAGAZINE);
		var popups = TestApp.Add<PopupManager>("System");
		popups.InformationRequested = popups.NoticeRequested = true;
		popups.showPopup();
		Assert.True(TestApp.Run(() => PurchaseStage.Shown("DialogViewerBookmarker") != null, 300), "no bookmark dialog");
		LoungeStage.Tap(PurchaseStage.Modal.Find("DialogViewerBookmarker/Button"));
		Assert.True(TestApp.Run(() => ViewerStage.Page() == 2, 900), "the viewer did not reopen at page 2");
		Assert.Equal((102, 1202, 2), ViewerStage.Bookmark());
	}
}
