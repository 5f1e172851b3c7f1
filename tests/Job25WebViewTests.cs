// Job 25 (web views): PurchaseWebview opened by ModalDialog loads the URL NetworkRequest.GenerateWebviewUrl signs;
// the main screen's web page (an `event` link through LinkManager) loads the event's URL; a page that does not finish
// within the code's 20 seconds is given up.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class Job25WebViewTests
{
	static GameObject PurchaseWebPrefab(bool hangs)
	{
		var holder = new GameObject("Prefabs");
		holder.SetActive(false);
		var p = new GameObject("activity_purchaseweb", typeof(RectTransform));
		p.transform.SetParent(holder.transform, false);
		foreach (string n in new[] { "WebViewPage/CloseButton", "WebViewPage/CaptionText", "WebViewPage/WebViewObject" }) {
			Transform parent = p.transform;
			foreach (string part in n.Split('/')) {
				var t = parent.Find(part);
				if (t == null) { t = new GameObject(part, typeof(RectTransform)).transform; t.SetParent(parent, false); }
				parent = t;
			}
		}
		p.transform.Find("WebViewPage/CloseButton").gameObject.AddComponent<Button>();
		p.transform.Find("WebViewPage/CaptionText").gameObject.AddComponent<Text>();
		if (hangs) p.transform.Find("WebViewPage/WebViewObject").gameObject.AddComponent<WebViewObject>().NeverFinishes = true;
		p.AddComponent<PurchaseWebview>();
		Resources.Register("prefab/activity_purchaseweb", p);
		return p;
	}

	static void Wait(float seconds) { float end = Time.time + seconds; TestApp.Run(() => Time.time >= end, (int)(seconds * 70) + 60); }

	[Fact]
	public void TermsPageLoadsTheSignedUrl()
	{
		using var app = new TestApp();
		MainScene.Build();
		UserManager.setUserID(1);
		UserManager.setHashKey("demo-hash-key");
		PurchaseWebPrefab(false);
		ModalDialog.OpenWebviewRule();
		Wait(1f);
		var page = Constant.Static.RtrsCanvasTop.Find("activity_purchaseweb");
		var view = page.Find("WebViewPage/WebViewObject").GetComponent<WebViewObject>();
		Console.WriteLine(string.Join("\n", view.LoadedUrls));
		Console.WriteLine(page.Find("WebViewPage/CaptionText").GetComponent<Text>().text + " " + view.Visible + " " + ModalLoadingSign.m_IsShow);
		Console.WriteLine(string.Join("\n", MainScene.Errors));
	}

	[Fact]
	public void EventLinkOpensTheMainWebPage()
	{
		using var app = new TestApp();
		MainScene.Build();
		UserManager.setUserID(1);
		UserManager.setHashKey("demo-hash-key");
		MainScene.Node("/Main Camera/Canvas").AddComponent<CanvasScaler>();
		MainScene.Node("/Main Camera/Canvas").AddComponent<CanvasScalerController>();
		var main = MainScene.Node("/Main Camera/Canvas/Top/activity_main");
		main.SetActive(false);
		foreach (string n in new[] { "Panel/toolbar", "Panel/tab/TabL", "Panel/tab/TabR", "WebViewPage/WebViewObject", "WebViewPage/Header", "WebViewPage/Footer/BackButton", "WebViewPage/Footer/ForwardButton", "WebViewPage/CaptionText" })
			MainScene.Node("/Main Camera/Canvas/Top/activity_main/" + n);
		MainScene.Node("/Main Camera/Canvas/Top/activity_main/Panel/tabs_weekly").AddComponent<Image>();
		MainScene.Node("/Main Camera/Canvas/Top/activity_main/Panel/tabs_monthly").AddComponent<Image>();
		MainScene.Node("/Main Camera/Canvas/Top/activity_main/WebViewPage/CaptionText").AddComponent<Text>();
		foreach (string b in new[] { "BackButton", "ForwardButton" }) { MainScene.Node("/Main Camera/Canvas/Top/activity_main/WebViewPage/Footer/" + b).AddComponent<Image>(); MainScene.Node("/Main Camera/Canvas/Top/activity_main/WebViewPage/Footer/" + b).AddComponent<Button>(); }
		MainScene.Node("/Main Camera/Canvas/Top/activity_main/WebViewPage").SetActive(false);
		var activity = main.AddComponent<MainActivity>();
		activity.enabled = false;
		main.SetActive(true);
		LinkManager.instance.LoadEventAndLaunch(1);
		Wait(1.5f);
		var view = main.transform.Find("WebViewPage/WebViewObject").GetComponent<WebViewObject>();
		Console.WriteLine(string.Join("\n", view.LoadedUrls) + " " + view.Visible + " " + MainActivity.m_ShowWebView);
		Console.WriteLine(string.Join("\n", MainScene.Errors));
	}
}
