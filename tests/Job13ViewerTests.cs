// Job 13 (viewer): ViewerActivity opened by LinkManager.LaunchViewer on a test-made prefab and the API stand-in:
// pages, footer strip, last page (viewer/finish), the view report (viewer/episode, Noah) and the bookmark.
using System.Linq;
using NoahUnity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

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
		ViewerStage.Carousel.JumpToPageIndex(ViewerStage.Page() - 1);
		Assert.True(TestApp.Run(() => ViewerStage.Page() == 2, 300));
		TestApp.Tap(ViewerStage.Viewer.Find("Menu/ButtonBack"));
		Assert.True(TestApp.Run(() => ViewerStage.Viewer == null, 300), "the viewer did not close");
		Assert.Equal((0, 0, 0), ViewerStage.Bookmark());
	}

	// The menu's side view button opens the title's side panel (SideView): no "read the magazine" for an episode alone in its
	// magazine (100 holds only 1100), "buy" for a magazine not bought; "choose an episode" lands on the title's episode list.
	[Fact]
	public void SideViewOpensForTheTitleAndGoesToItsEpisodes()
	{
		using var app = new TestApp();
		PurchaseStage.Build(1);
		Job07TitleTests.TitlePrefabs();
		ViewerStage.Build();
		ViewerStage.Open(100, 1100);
		TestApp.Tap(ViewerStage.Viewer.Find("Menu/ButtonSideView"));
		Assert.Equal(LinkManager.Scene.VIEWER_SIDE_VIEW, LinkManager.instance.getNowScene());
		var panel = Scene.Top("activity_SideView");
		Assert.True(panel.gameObject.activeSelf);
		Assert.False(panel.Find("SidePanel/RelativeReadButton").gameObject.activeSelf);
		Assert.True(panel.Find("SidePanel/RelativeBuyButton").gameObject.activeSelf);

		panel.GetComponent<SideView>().PushButton(20);	// "choose an episode", as the prefab's button calls it
		var title = Scene.Top("activity_title");
		Assert.True(TestApp.Run(() => title != null && TestApp.Text(title, "view_title/ScrollView/ScrollContent/Title") == "銀河の剣士", 600), "no episode list\n" + TestApp.Log);
		Assert.Equal(LinkManager.Scene.STORE_EPISODE, LinkManager.instance.getNowScene());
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
		TestApp.Tap(ViewerStage.Viewer.Find("Menu/Footer/ScrollView/ScrollContent/view_footer_episode_1"));
		Assert.True(TestApp.Run(() => ViewerStage.Bookmark() == (102, 1202, 0), 600), "footer change: " + ViewerStage.Bookmark());
		// viewer/episode reported 1102 as read: the new strip shows it read, 1302 unread
		Assert.True(TestApp.Run(() => Footer().All(t => t != null) && !Cell(0).Find("UnRead").gameObject.activeSelf, 300), "1102 not read");
		Assert.True(Cell(2).Find("UnRead").gameObject.activeSelf);
		// the last page's next episode (1203, not bought) goes to the purchase dialog
		var last = ViewerStage.ToLastPage();
		TestApp.Tap(last.Find("view_lastpage_next_button/Button"));
		Assert.True(TestApp.Run(() => PurchaseStage.Shown("DialogPurchaseEpisode2") != null, 600), "no purchase dialog");
		TestApp.Wait(0.3f);
		Assert.Equal("第3話 文化祭前夜", TestApp.Text(PurchaseStage.Shown("DialogPurchaseEpisode2"), "EpisodeHeader/Issue"));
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
		app.Restart();
		PurchaseStage.Build(1);
		ViewerStage.Build();
		LinkManager.instance.setNowScene(LinkManager.Scene.MAGAZINE);
		var popups = TestApp.Add<PopupManager>("System");
		popups.InformationRequested = popups.NoticeRequested = true;
		popups.showPopup();
		Assert.True(TestApp.Run(() => PurchaseStage.Shown("DialogViewerBookmarker") != null, 300), "no bookmark dialog");
		TestApp.Tap(PurchaseStage.Modal.Find("DialogViewerBookmarker/Button"));
		Assert.True(TestApp.Run(() => ViewerStage.Page() == 2, 900), "the viewer did not reopen at page 2");
		Assert.Equal((102, 1202, 2), ViewerStage.Bookmark());
	}
}
