// Job 25 (web views): PurchaseWebview, opened by ModalDialog, loads the URL NetworkRequest.GenerateWebviewUrl signs;
// the main screen's web page (an `event` link through LinkManager into MainActivity.ShowWebView) loads the event's URL;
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
		var holder = new GameObject("Prefabs");
		holder.SetActive(false);
		var p = new GameObject("activity_purchaseweb", typeof(RectTransform));
		p.transform.SetParent(holder.transform, false);
		foreach (string n in new[] { "CloseButton", "CaptionText", "WebViewObject" }) {
			var go = new GameObject(n, typeof(RectTransform));
			go.transform.SetParent(p.transform, false);
		}
		var page = new GameObject("WebViewPage", typeof(RectTransform));
		page.transform.SetParent(p.transform, false);
		foreach (Transform t in p.transform.Cast<Transform>().Where(t => t.name != "WebViewPage").ToArray()) t.SetParent(page.transform, false);
		page.transform.Find("CloseButton").gameObject.AddComponent<Button>();
		page.transform.Find("CaptionText").gameObject.AddComponent<Text>();
		if (hangs) page.transform.Find("WebViewObject").gameObject.AddComponent<WebViewObject>().NeverFinishes = true;
		p.AddComponent<PurchaseWebview>();
		Resources.Register("prefab/activity_purchaseweb", p);
	}

	static Transform PurchasePage => Constant.Static.RtrsCanvasTop.Find("activity_purchaseweb");
	static WebViewObject View(Transform page) => page.Find("WebViewPage/WebViewObject").GetComponent<WebViewObject>();
	static void Wait(float seconds) { float end = Time.time + seconds; TestApp.Run(() => Time.time >= end, (int)(seconds * 60) + 60); }
	static string Hex(byte[] b) => Convert.ToHexString(b).ToLowerInvariant();
	static string Md5(string s) => Hex(MD5.HashData(Encoding.UTF8.GetBytes(s)));

	[Fact]
	public void TermsPageLoadsTheSignedUrlAndCloses()
	{
		using var app = Start();
		PurchaseWebPrefab(false);
		ModalDialog.OpenWebviewRule();
		Assert.True(ModalLoadingSign.m_IsShow);
		Wait(1f);
		// hash = sha256 of the md5s of the values sorted by key (hash_key, user_id)
		string hash = Hex(SHA256.HashData(Encoding.UTF8.GetBytes(Md5("demo-hash-key") + Md5("1"))));
		Assert.Equal("https://api.reader-service.example/v1/rule?user_id=1&hash=" + hash + "&platform=2&version=" + Util.getVersionName(),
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
		Wait(1f);
		// sorted keys: hash_key, noah_id, user_id
		string hash = Hex(SHA256.HashData(Encoding.UTF8.GetBytes(Md5("demo-hash-key") + Md5("noah-7") + Md5("1"))));
		Assert.StartsWith("https://api.reader-service.example/v1/about/subscription?user_id=1&noah_id=noah-7&hash=" + hash + "&platform=2&",
			View(PurchasePage).LoadedUrls.Single());
		Assert.Equal("定期購読・ポイントについて", PurchasePage.Find("WebViewPage/CaptionText").GetComponent<Text>().text);
	}

	[Fact]
	public void PurchasePageThatNeverFinishesStaysHiddenAfterTwentySeconds()
	{
		using var app = Start();
		PurchaseWebPrefab(true);
		ModalDialog.OpenWebviewRule();
		Wait(20f);
		Assert.True(ModalLoadingSign.m_IsShow);
		Wait(1.5f);
		Assert.False(ModalLoadingSign.m_IsShow);
		Assert.False(View(PurchasePage).Visible);
		Assert.Single(View(PurchasePage).LoadedUrls);
	}

	/// <summary>activity_main with the few objects MainActivity.Awake and ShowWebView look up; the activity is left
	/// disabled, so its Start (the magazine screen, job 3) does not run.</summary>
	static GameObject MainActivityPage(bool hangs)
	{
		const string root = "/Main Camera/Canvas/Top/activity_main";
		var canvas = TestApp.Node("/Main Camera/Canvas");
		if (canvas.GetComponent<CanvasScaler>() == null) canvas.AddComponent<CanvasScaler>();
		if (canvas.GetComponent<CanvasScalerController>() == null) canvas.AddComponent<CanvasScalerController>();
		var main = TestApp.Node(root);
		main.SetActive(false);
		foreach (string n in new[] { "Panel/toolbar", "Panel/tab/TabL", "Panel/tab/TabR", "WebViewPage/Header" })
			TestApp.Node(root + "/" + n);
		foreach (string n in new[] { "Panel/tabs_weekly", "Panel/tabs_monthly", "WebViewPage/Footer/BackButton", "WebViewPage/Footer/ForwardButton" })
			TestApp.Node(root + "/" + n).AddComponent<Image>();
		foreach (string n in new[] { "BackButton", "ForwardButton" }) TestApp.Node(root + "/WebViewPage/Footer/" + n).AddComponent<Button>();
		TestApp.Node(root + "/WebViewPage/CaptionText").AddComponent<Text>();
		var view = TestApp.Node(root + "/WebViewPage/WebViewObject");
		if (hangs) view.AddComponent<WebViewObject>().NeverFinishes = true;
		TestApp.Node(root + "/WebViewPage").SetActive(false);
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
		Wait(hangs ? 21.5f : 1.5f);
		var page = main.transform.Find("WebViewPage");
		Assert.Equal("https://example.invalid/event/1", View(main.transform).LoadedUrls.Single());
		Assert.Equal(!hangs, page.gameObject.activeSelf);
		Assert.Equal(!hangs, View(main.transform).Visible);
		Assert.Equal(!hangs, MainActivity.m_ShowWebView);
		Assert.False(ModalLoadingSign.m_IsShow);
		Assert.Empty(TestApp.Errors);
	}
}
