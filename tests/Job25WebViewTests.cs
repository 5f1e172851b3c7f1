// Job 25 (web views): PurchaseWebview, opened by ModalDialog, loads the URL NetworkRequest.GenerateWebviewUrl signs;
// the main screen's web page (an `event` link through LinkManager into MainActivity.ShowWebView) loads the event's URL;
// the lounge's (a lounge/event link into Lounge.ShowWebView) loads it with WebviewMessageManager.WebviewLink's query;
// a page that does not finish within the code's 20 seconds is given up. Test-made prefabs stand for the scene's objects.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using NoahUnity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class Job25WebViewTests
{
	static TestApp Start()
	{
		var app = new TestApp();
		Scene.Build();
		UserManager.setUserID(1);
		UserManager.setHashKey("demo-hash-key");
		return app;
	}

	static void PurchaseWebPrefab(bool hangs)
	{
		var p = TestApp.Prefab("prefab/activity_purchaseweb", "WebViewPage/CloseButton:Button", "WebViewPage/CaptionText:Text", "WebViewPage/WebViewObject", ":PurchaseWebview");
		if (hangs) p.transform.Find("WebViewPage/WebViewObject").gameObject.AddComponent<WebViewObject>().NeverFinishes = true;
	}

	static Transform PurchasePage => Constant.Static.RtrsCanvasTop.Find("activity_purchaseweb");
	static WebViewObject View(Transform page) => page.Find("WebViewPage/WebViewObject").GetComponent<WebViewObject>();
	static string Hex(byte[] b) => Convert.ToHexString(b).ToLowerInvariant();
	static string Md5(string s) => Hex(MD5.HashData(Encoding.UTF8.GetBytes(s)));

	[Fact]
	public void TermsPageLoadsTheSignedUrlAndCloses()
	{
		using var app = Start();
		PurchaseWebPrefab(false);
		ModalDialog.OpenWebviewRule();
		Assert.True(ModalLoadingSign.m_IsShow);
		TestApp.Wait(1f);
		// hash = sha256 of the md5s of the values sorted by key (hash_key, user_id)
		string hash = Hex(SHA256.HashData(Encoding.UTF8.GetBytes(Md5("demo-hash-key") + Md5("1"))));
		Assert.Equal("https://api.reader-service.example/v1/rule?user_id=1&hash=" + hash + "&platform=1&version=" + Util.getVersionName(),
			View(PurchasePage).LoadedUrls.Single());
		Assert.Equal("利用規約", PurchasePage.Find("WebViewPage/CaptionText").GetComponent<Text>().text);
		Assert.True(View(PurchasePage).Visible);
		Assert.False(ModalLoadingSign.m_IsShow);

		PurchasePage.Find("WebViewPage/CloseButton").GetComponent<Button>().onClick.Invoke();
		Assert.Null(PurchasePage);
		Assert.Empty(TestApp.Errors);
	}

	[Fact]
	public void SignedUrlCarriesTheNoahIdWhenConnected()
	{
		using var app = Start();
		TestApp.Add<CALLEVEL.NoahManager>("Noah");
		Noah.AllowNextConnection("noah-7");
		CALLEVEL.NoahManager.instance.connectAndCommit();
		PurchaseWebPrefab(false);
		ModalDialog.OpenWebviewPoint();
		TestApp.Wait(1f);
		// sorted keys: hash_key, noah_id, user_id
		string hash = Hex(SHA256.HashData(Encoding.UTF8.GetBytes(Md5("demo-hash-key") + Md5("noah-7") + Md5("1"))));
		Assert.StartsWith("https://api.reader-service.example/v1/about/subscription?user_id=1&noah_id=noah-7&hash=" + hash + "&platform=1&",
			View(PurchasePage).LoadedUrls.Single());
		Assert.Equal("定期購読・ポイントについて", PurchasePage.Find("WebViewPage/CaptionText").GetComponent<Text>().text);
	}

	[Fact]
	public void PurchasePageThatNeverFinishesStaysHiddenAfterTwentySeconds()
	{
		using var app = Start();
		PurchaseWebPrefab(true);
		ModalDialog.OpenWebviewRule();
		TestApp.Wait(20f);
		Assert.True(ModalLoadingSign.m_IsShow);
		TestApp.Wait(1.5f);
		Assert.False(ModalLoadingSign.m_IsShow);
		Assert.False(View(PurchasePage).Visible);
		Assert.Single(View(PurchasePage).LoadedUrls);
	}

	/// <summary>activity_main with the few objects MainActivity.Awake and ShowWebView look up; the activity is left
	/// disabled, so its Start (the magazine screen, job 3) does not run.</summary>
	static GameObject MainActivityPage(bool hangs)
	{
		var main = TestApp.Tree(TestApp.Node("Main Camera/Canvas/Top/activity_main"), "!", "Panel/toolbar", "Panel/tab/TabL", "Panel/tab/TabR",
			"Panel/tabs_weekly:Image", "Panel/tabs_monthly:Image", "WebViewPage/Header", "WebViewPage/Footer/BackButton:Image,Button",
			"WebViewPage/Footer/ForwardButton:Image,Button", "WebViewPage/CaptionText:Text", "WebViewPage/WebViewObject", "WebViewPage!");
		if (hangs) main.transform.Find("WebViewPage/WebViewObject").gameObject.AddComponent<WebViewObject>().NeverFinishes = true;
		main.AddComponent<MainActivity>().enabled = false;
		main.SetActive(true);
		return main;
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void EventLinkOpensTheMainWebPageUnlessItNeverFinishes(bool hangs)
	{
		using var app = Start();
		var main = MainActivityPage(hangs);
		LinkManager.instance.LoadEventAndLaunch(1);
		TestApp.Wait(hangs ? 21.5f : 1.5f);
		var page = main.transform.Find("WebViewPage");
		Assert.Equal("https://example.invalid/event/1", View(main.transform).LoadedUrls.Single());
		Assert.Equal(!hangs, page.gameObject.activeSelf);
		Assert.Equal(!hangs, View(main.transform).Visible);
		Assert.Equal(!hangs, MainActivity.m_ShowWebView);
		Assert.False(ModalLoadingSign.m_IsShow);
		Assert.Empty(TestApp.Errors);
	}

	// The lounge's event link (lounge/event answers flow 1 with a page): the page is loaded with the user's query
	// (WebviewMessageManager.WebviewLink) and shown over the list; one that never finishes is given up 0.5 s + 20 s on.
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void LoungeEventLinkOpensItsWebPageUnlessItNeverFinishes(bool hangs)
	{
		using var app = new TestApp();
		Job17LoungeTests.LoungePrefabs();
		TestApp.User();
		var page = ((GameObject)Resources.Load("prefab/activity_Lounge")).transform.Find("WebViewPage");
		page.gameObject.SetActive(false);   // hidden until a page is shown
		if (hangs) page.Find("WebViewObject").gameObject.AddComponent<WebViewObject>().NeverFinishes = true;
		LinkManager.instance.launchActivity("magazinepocket://lounge/event?event_id=3");
		var lounge = Scene.Top("activity_Lounge");
		Assert.True(TestApp.Run(() => View(lounge)?.LoadedUrls.Count > 0, 600), TestApp.Log);
		Assert.Equal("https://example.invalid/event/3?user_id=1&platform=1&version=" + Uri.EscapeDataString(Util.getVersionName()), View(lounge).LoadedUrls.Single());
		TestApp.Wait(hangs ? 20f : 1f);
		Assert.Equal(hangs, ModalLoadingSign.m_IsShow);
		TestApp.Wait(1f);
		Assert.False(ModalLoadingSign.m_IsShow);
		Assert.Equal(!hangs, lounge.Find("WebViewPage").gameObject.activeSelf);
		Assert.Equal(!hangs, View(lounge).Visible);
		Assert.Equal(hangs, lounge.Find("Container/ScrollView").gameObject.activeSelf);
		Assert.Empty(TestApp.Errors);
	}
}
