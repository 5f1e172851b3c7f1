// Job 4, popups on the main screen: PopupManager.showPopup as MainActivity's first load calls it, on the Main scene
// (Scene.Build) with the ModalDialog tree: the information popup, then the unread notice count, then the viewer bookmark.
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;
using Xunit;

public class Job04PopupTests
{
	const string Modal = "/Main Camera/Canvas/Top/ModalDialog";
	const string Content = Modal + "/Border/Body/ScrollView/ScrollContent/";

	/// <summary>The magazine top after the splash, with the modal dialog the Main scene holds (its popup and bookmark views).</summary>
	static void AtMagazineTop()
	{
		Scene.Build();
		Scene.IdleMainActivity();
		const string c = "Border/Body/ScrollView/ScrollContent/";
		TestApp.Tree(TestApp.Node(Modal), "Border/Body:ProceduralImage", "Border/Body/ScrollView:Image,ScrollRectExt,Mask", "Border/Body/DefaultCloseButton:Button",
			"Border/Body/DefaultCloseButton/Image:Image", c + "DialogPopupView/View/Image:RawImage", c + "DialogPopupView/View/Comment:Text",
			c + "DialogPopupView/Button:Button", c + "DialogPopupView/Button/Text:Text", c + "DialogViewerBookmarker/Button:Button",
			c + "DialogPopupView!", c + "DialogViewerBookmarker!", ":ModalDialog", "!");
		MainActivity.m_ShowWebView = false;
		LinkManager.instance.execActivity(LinkManager.Scene.MAGAZINE);
	}

	/// <summary>What the user sees now: the system dialog's notice count, a modal dialog view, or null.</summary>
	static string Shown()
	{
		if (Scene.DialogShown) return "notice:" + TestApp.Dialog("Confirm");
		foreach (string d in new[] { "DialogPopupView", "DialogViewerBookmarker" })
			if (GameObject.Find(Content + d) != null) return d;
		return null;
	}

	static void Tap(string path) => TestApp.Tap(GameObject.Find(path).transform);

	[Fact]
	public void InformationThenNoticeThenBookmarkEachOnce()
	{
		using var app = new TestApp();
		AtMagazineTop();
		UserManager.setUserID(1);
		ViewerBookmarker.instance.mark(101, 1001, 5);
		PopupManager.instance.showPopup();		// as MainActivity's first load calls it
		Assert.True(TestApp.Run(() => Shown() != null, 600), TestApp.Log);
		Assert.Equal("DialogPopupView", Shown());
		Assert.Equal("新しい機能が追加されました。", GameObject.Find(Content + "DialogPopupView/View/Comment").GetComponent<Text>().text);
		Assert.Equal("OK", GameObject.Find(Content + "DialogPopupView/Button/Text").GetComponent<Text>().text);
		Tap(Modal + "/Border/Body/DefaultCloseButton");

		Assert.True(TestApp.Run(() => Shown() != "DialogPopupView" && Shown() != null, 600), TestApp.Log);
		Assert.Equal("notice:<size=100>ログインボーナスのお知らせ</size>\n\n未読のお知らせが3件あります。\nすぐに確認しますか？", Shown());
		TestApp.Wait(0.5f);
		TestApp.Press("ButtonNo");

		Assert.True(TestApp.Run(() => Shown() == "DialogViewerBookmarker", 600), Shown() + TestApp.Log);
		Tap(Modal + "/Border/Body/DefaultCloseButton");
		Assert.True(TestApp.Run(() => Shown() == null, 600));
		Assert.False(ViewerBookmarker.instance.isShowDialogViewerBookmark());

		PopupManager.instance.showPopup();		// the next load of the top: nothing more
		TestApp.Run(() => false, 120);
		Assert.Null(Shown());
		Assert.True(TestApp.Errors.Count == 0, TestApp.Log);
	}

	// How the top was opened: the app's launch asks for every popup again; a deep link to the newest or free issue
	// leaves the information and the notice count out (the bookmark is still asked).
	[Theory]
	[InlineData(LinkManager.Scene.MAGAZINE_LAUNCH, "DialogPopupView")]
	[InlineData(LinkManager.Scene.MAGAZINE_NEW, "DialogViewerBookmarker")]
	public void HowTheTopIsOpenedDecidesWhichPopupsAreAsked(LinkManager.Scene scene, string first)
	{
		using var app = new TestApp();
		AtMagazineTop();
		ViewerBookmarker.instance.mark(101, 1001, 5);
		PopupManager.instance.InformationRequested = PopupManager.instance.NoticeRequested = true;	// shown before
		LinkManager.instance.execActivity(scene);
		PopupManager.instance.showPopup();
		Assert.True(TestApp.Run(() => Shown() != null, 600), TestApp.Log);
		Assert.Equal(first, Shown());
	}

	// A popup with nothing to say is skipped: no information (no id) and no unread notice go straight on to the next.
	[Theory]
	[InlineData(2, true, "notice:<size=100>T</size>\n\n未読のお知らせが2件あります。\nすぐに確認しますか？")]
	[InlineData(0, true, "DialogViewerBookmarker")]
	[InlineData(0, false, null)]
	public void EmptyPopupsAreSkipped(int unread, bool bookmark, string first)
	{
		using var app = new TestApp();
		AtMagazineTop();
		using var raw = new RawServer(n => n == 1 ? "{\"status\":\"success\",\"data\":{\"information\":{}}}"
			: "{\"status\":\"success\",\"data\":{\"notice\":{\"title\":\"T\",\"number\":" + unread + "}}}");
		if (bookmark) ViewerBookmarker.instance.mark(101, 1001, 5);
		PopupManager.instance.showPopup();
		TestApp.Run(() => raw.Requests >= 2 && Shown() != null, 300);
		Assert.Equal(2, raw.Requests);
		Assert.Equal(first, Shown());
		Assert.True(TestApp.Errors.Count == 0, TestApp.Log);
	}

	// Popups wait for the magazine top: asked elsewhere (or over the top's web page) nothing is asked or kept as done.
	[Fact]
	public void PopupsWaitForTheMagazineTop()
	{
		using var app = new TestApp();
		AtMagazineTop();
		using var raw = new RawServer(n => "{\"status\":\"success\",\"data\":{\"information\":{},\"notice\":{\"title\":\"T\",\"number\":1}}}");
		Scene.PlainActivity("activity_campaign");
		LinkManager.instance.execActivity(LinkManager.Scene.CAMPAIGN);
		PopupManager.instance.showPopup();
		MainActivity.m_ShowWebView = true;
		LinkManager.instance.execActivity(LinkManager.Scene.MAGAZINE);
		PopupManager.instance.showPopup();
		TestApp.Run(() => false, 60);
		Assert.Equal(0, raw.Requests);
		Assert.False(PopupManager.instance.InformationRequested);

		MainActivity.m_ShowWebView = false;
		PopupManager.instance.showPopup();
		Assert.True(TestApp.Run(() => Shown() != null, 300), TestApp.Log);
		Assert.StartsWith("notice:", Shown());
	}

	// "Yes" to the unread notice count forgets the bookmark and opens the settings' notice list (through the side menu).
	[Fact]
	public void YesToTheNoticeCountOpensTheNotices()
	{
		using var app = new TestApp();
		AtMagazineTop();
		Job05SideMenuTests.Prefabs();
		UserManager.setUserID(1);
		ViewerBookmarker.instance.mark(101, 1001, 5);
		PopupManager.instance.InformationRequested = true;		// the information was shown
		PopupManager.instance.showPopup();
		Assert.True(TestApp.Run(() => Shown()?.StartsWith("notice:") == true, 600), TestApp.Log);
		TestApp.Wait(0.5f);
		TestApp.Press("ButtonYes");
		var list = GameObject.Find("/Main Camera/SettingsCanvas/SettingsOffset").transform.Find("Settings/Mask/NotifyPage/ScrollView/Content");
		Assert.True(TestApp.Run(() => list.Find("Button_0/Text") != null, 600), TestApp.Log);
		Assert.Equal("ログインボーナスのお知らせ", list.Find("Button_0/Text").GetComponent<Text>().text);
		Assert.Equal(LinkManager.Scene.SETTING_NOTICE, LinkManager.instance.getNowScene());
		Assert.False(ViewerBookmarker.instance.isShowDialogViewerBookmark());
		Assert.True(TestApp.Errors.Count == 0, TestApp.Log);
	}
}
