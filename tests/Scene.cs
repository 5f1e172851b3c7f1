// The Main scene's fixed objects and the prefab sets several jobs' tests share (activity frames, the purchase dialog,
// the viewer), built with TestApp's specs; and RawServer, a loopback server with canned answers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TestApp;

public static class Scene
{
	/// <summary>The Main scene: /GAv3, Main Camera (GaltaZa) with Canvas/Top and SettingsCanvas/SettingsOffset, the system
	/// dialog, the loading sign, the closed side menu, /System's managers (ReviewRequester counting this launch); and the message cell activities show.</summary>
	public static void Build()
	{
		Add<GoogleAnalyticsV3>("GAv3");
		Tree(Node("Main Camera"), ":Camera,GaltaZa", "Canvas:Canvas,CanvasScaler,CanvasScalerController", "SettingsCanvas:Canvas", "SettingsCanvas/SettingsOffset");
		Size(Node("Main Camera/SettingsCanvas"), 1080, 1920);
		Size(Node("Main Camera/SettingsCanvas/SettingsOffset"), 1080, 1920);
		const string c = "Border/Body/ScrollView/ScrollContent/";
		Tree(Node("Main Camera/Canvas/Top/SystemDialog"), ":SystemDialog", "Border/Body/ScrollView:ScrollRectExt",
			c + "DialogOk/Layout/Title:LayoutElement", c + "DialogOk/Layout/Title/Text:Text", c + "DialogOk/Layout/Button:Button",
			c + "DialogConfirm/Layout/Title:LayoutElement", c + "DialogConfirm/Layout/Title/Text:Text",
			c + "DialogConfirm/Layout/ButtonGroup/ButtonNo:Button", c + "DialogConfirm/Layout/ButtonGroup/ButtonYes:Button",
			c + "Dialog3Button/Layout/Title:LayoutElement", c + "Dialog3Button/Layout/Title/Text:Text",
			c + "Dialog3Button/Layout/Button1:Button", c + "Dialog3Button/Layout/Button1/Image/Text:Text", c + "Dialog3Button/Layout/Button2:Button",
			c + "Dialog3Button/Layout/Button2/Image/Text:Text", c + "Dialog3Button/Layout/Button3:Button", c + "Dialog3Button/Layout/Button3/Image/Text:Text",
			c + "DialogOk!", c + "DialogConfirm!", c + "Dialog3Button!", "Border/Body/ScrollView!", "!");
		Tree(Node("Main Camera/Canvas/Top/ModalLoadingSign"), ":Canvas", "Indicator", "BgImage:Image", "PanelImage", ":ModalLoadingSign");
		Tree(Node("Main Camera/Canvas/Top/activity_sidemenu"), "!:SideMenuFragment");	// made and closed (job 5's own set-up is its test's)
		Tree(Node("System"), ":LinkManager,TutorialManager,GAManager,PopupManager,IAPManager,ReviewRequester");
		Prefab("prefab/view_content_base", ":ViewCell", "base/text:Text", "base/button");
	}

	/// <summary>The system dialog is shown.</summary>
	public static bool DialogShown => SystemDialog.IsShow();

	/// <summary>An activity prefab with only its Canvas: the scene change is what is looked at, not the activity's own job.</summary>
	public static void PlainActivity(string name) => Prefab("prefab/" + name, ":Canvas");

	/// <summary>prefab/activity_main with the objects MainActivity.Awake looks up and its MainActivity disabled (the main screen's own loading is job 3's test).</summary>
	public static void IdleMainActivity() => Prefab("prefab/activity_main", ":Canvas", "Panel/toolbar", "Panel/tab/TabL", "Panel/tab/TabR",
		"Panel/tabs_weekly:Image", "Panel/tabs_monthly:Image", "WebViewPage/WebViewObject").AddComponent<MainActivity>().enabled = false;

	/// <summary>The viewer prefab LaunchViewer creates, kept inactive (the viewer's own run is job 13's).</summary>
	public static void ViewerPrefab() => Prefab("prefab/activity_viewer", "!:ViewerActivity");

	/// <summary>An activity prefab with the toolbar (title item shiftItem) and Panel/activity_container/ScrollView/ScrollContent.</summary>
	public static GameObject Activity(string path, string component, string shiftItem, params string[] more)
	{
		const string l = "Panel/toolbar/view_main_titlelayout/";
		return Prefab(path, new[] { ":" + component + ",Canvas", l + "view_episode_titlelayout_backlayout:Button", l + "view_main_titlelayout_right_layout:Button,Image,Point",
			l + "view_main_titlelayout_right_layout/Text:Text", l + "view_main_titlelayout_title_magazine", l + "view_main_titlelayout_title_campaign!",
			l + shiftItem + "!", l + shiftItem + "/Text:Text", "Panel/activity_container/ScrollView:ScrollRectExt",
			"Panel/activity_container/ScrollView/ScrollContent:VisibleController" }.Concat(more).ToArray());
	}

	/// <summary>The ViewCell children of an activity's scroll content, once each has its filled cell.</summary>
	public static List<Transform> Cells(Transform content, string cell) =>
		content.Cast<Transform>().Where(t => t.GetComponent<ViewCell>() != null && t.gameObject.activeSelf && t.Find(cell) != null).ToList();

	/// <summary>The episode cell prefabs EpisodeListAdapter fills.</summary>
	public static void EpisodeCells()
	{
		Size(Prefab("prefab/view_episodes", ":ViewCell,Button"), 1058, 200);
		Prefab("prefab/view_episode_cell", "intent:Image", "intent/thumbnail:RawImage", "intent/title:Text", "intent/subtitle:Text",
			"intent/description:Text", "intent/episode:Image", "intent/episode/Text:Text", "intent/badge/view_badge:Image",
			"intent/badge/view_badge/Text:Text", "intent/badge_p/view_badge:Image", "intent/badge_p/view_badge/Text:Text");
	}

	/// <summary>An object under Canvas/Top by path.</summary>
	public static Transform Top(string path) => Constant.Static.RtrsCanvasTop.Find(path);
}

/// <summary>The objects the purchase path looks up: the modal dialog, the point toolbar, the point shop, PurchaseManager (jobs 13-16, 22).</summary>
public static class PurchaseStage
{
	static readonly string[] EpisodeDialog = {
		"EpisodeHeader/Image:RawImage", "EpisodeHeader/Title:Text", "EpisodeHeader/Issue:Text", "EpisodeHeader/Author:Text",
		"EpisodeDescription:LayoutElement", "EpisodeDescription/Description:Text", "EpisodePointButton/Point:Text", "EpisodePointButton/Image1:Button",
		"EpisodeAboutPoint/Button:Button", "EpisodeAboutRule/Button:Button" };

	/// <summary>The Main scene with the modal dialog, a point toolbar, PurchaseManager and the point shop prefab; user = userId.</summary>
	public static void Build(int userId)
	{
		Scene.Build();
		Node("Main Camera/Canvas").GetComponent<CanvasScaler>().referenceResolution = new Vector2(1080, 1920);
		Add<PurchaseManager>("System");
		UserManager.setUserID(userId);
		GaltaZa.m_IsCampaign = -1;
		var l = "Border/Body/ScrollView/ScrollContent/DialogPurchaseEpisode2/Layout/";
		var m = "Border/Body/ScrollView/ScrollContent/DialogPurchaseEpisode/Layout/";
		var modal = Tree(Node("Main Camera/Canvas/Top/ModalDialog"), new[] {
			"Border/Body:ProceduralImage", "Border/Body/ScrollView:Image,ScrollRectExt,Mask", "Border/Body/DefaultCloseButton:Button", "Border/Body/DefaultCloseButton/Image:Image",
			l + "PointPaymentButton/Image1:Button", l + "PointPaymentButton/Image1/Point:Text", l + "MarginTop:LayoutElement", l + "BuyPointButton/Image1:Button",
			l + "FreePointGetButton/Image1:Button", l + "EpisodeSeparator2", l + "MagazineInfo/MagazineButton/Image1:Button", l + "MagazineInfo/MagazineButton/Image1/RawImage:RawImage",
			l + "MagazineInfo/MagazineButton/Image1/Image/Text:Text", l + "MagazineInfo/AboutSubscription/Text:Text", l + "MagazineInfo/AboutSubscription/Button:Button",
			l + "MagazineInfo/SubscriptionButton/Image1:Button,RawImage",
			m + "EpisodeSeparator", m + "MagazineHeader/Image:RawImage", m + "MagazineHeader/Title:Text", m + "MagazineHeader/Issue:Text",
			m + "MagazineDescription:LayoutElement", m + "MagazineDescription/Description:Text", m + "MagazinePointButton/Point:Text", m + "MagazinePointButton/Image1:Button",
			m + "MagazineAboutPoint/Button:Button", m + "MagazineAboutRule/Button:Button", m + "SubscriptionButton/Text:Text", m + "SubscriptionButton/Image:Button",
			m + "MagazineSeparator" }.Concat(EpisodeDialog.Select(s => l + s)).Concat(EpisodeDialog.Select(s => m + s)).Append(":ModalDialog").ToArray());
		modal.transform.Find(m + "SubscriptionButton/Text").GetComponent<Text>().text = "月額¥---";
		foreach (Transform d in Modal) d.gameObject.SetActive(false);
		modal.SetActive(false);
		Tree(Node("Main Camera/Canvas/Top/activity_main"), "view_main_titlelayout/view_main_titlelayout_right_layout:Image,Point",
			"view_main_titlelayout/view_main_titlelayout_right_layout/Text:Text");
		Prefab("prefab/activity_PointPayment", ":PointPayment,Canvas", "PointText:Text", "CountPointText", "PointImage", "PointImage/Text:Text", "CloseButton:Button",
			"TransactionButton:Button", "RuleButton:Button", "Container/ScrollView/Content", "Container/ScrollView/Content/Item:Button",
			"Container/ScrollView/Content/Item/Point:Text", "Container/ScrollView/Content/Item/Price:Text");
	}

	public static Transform Modal => Constant.Static.RtrsCanvasTop.Find("ModalDialog/Border/Body/ScrollView/ScrollContent");
	public static Transform Shop => Constant.Static.RtrsCanvasTop.Find("activity_PointPayment");

	/// <summary>The modal dialog's Layout of one kind once it is shown and has finished opening, else null.</summary>
	public static Transform Shown(string kind)
	{
		var d = Modal.Find(kind);
		return d.gameObject.activeInHierarchy && Modal.parent.parent.parent.localScale.x == 1f ? d.Find("Layout") ?? d : null;
	}

	/// <summary>The point toolbar's balance.</summary>
	public static string Toolbar => Text(Constant.Static.RtrsCanvasTop, "activity_main/view_main_titlelayout/view_main_titlelayout_right_layout/Text");
}

/// <summary>The viewer's prefabs and the objects it looks up (on top of PurchaseStage); jobs 13, 14 and 22.</summary>
public static class ViewerStage
{
	public static void Build()
	{
		if (CALLEVEL.NoahManager.instance == null) Add<CALLEVEL.NoahManager>("Noah");
		foreach (var n in new[] { "Twitter", "Facebook", "SocialWorker" }) Node(n);
		TutorialManager.instance.hideViewer(); // the first-viewer tutorial has been seen
		Prefab("prefab/activity_viewer", "MagazineCarousel:Carousel", "Menu/ButtonBack:Button", "Menu/ButtonSideView:Button", "Menu/Footer/ScrollView:ScrollRectExt",
			"Menu/Footer/ScrollView/ScrollContent:VisibleController", ":ViewerActivity");
		Size(Prefab("prefab/view_footer_episode", ":ViewCell,Button"), 200, 200);
		Prefab("prefab/view_footer_episode_contents", ":ViewCell", "ImageView:RawImage", "Title:Text", "UnRead", "Frame");
		Prefab("prefab/view_lastpage", ":ViewCell");
		Prefab("prefab/view_lastpage_contents", "PageBase");
		Prefab("prefab/view_lastpage_next_button", "Button:Button", "Button/Title:Text", "Button/Thumbnail:RawImage");
		Prefab("prefab/view_community_button", "Button:Button");
		Prefab("prefab/view_share_button", "Base/Title:Text", "Base/SubTitle:Text", "Base/ButtonBase/Twitter:Button",
			"Base/ButtonBase/Facebook:Button", "Base/ButtonBase/Line:Button", "Base/ButtonBase/Mail:Button");
		Prefab("prefab/view_privilegepoint", "Label:Text");
		Prefab("prefab/activity_SideView", ":SideView,Canvas", "GrayImage:Image", "SidePanel/BrightnessPanel/Slider:Slider",
			"SidePanel/RelativeReadButton", "SidePanel/RelativeBuyButton", "SidePanel/RelativeIcon", "SidePanel/RelativeText");
		Tree(Node("Main Camera/Canvas/Top/ModalDialog/Border/Body/ScrollView/ScrollContent/DialogViewerBookmarker"), "!", "Button:Button");
		Tree(Node("Main Camera/Canvas/Top/ModalDialog/Border/Body/ScrollView/ScrollContent/DialogOk"), "!", "Text:Text", "Button:Button");
	}

	public static Transform Viewer => Constant.Static.RtrsCanvasTop.Find("activity_viewer");
	public static Carousel Carousel => Viewer?.Find("MagazineCarousel").GetComponent<Carousel>();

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
		Assert.True(Run(() => Page() == page && !ModalLoadingSign.m_IsShow && Idle(), 900), "the viewer did not open");
	}

	/// <summary>No request queued or in flight.</summary>
	public static bool Idle() => new[] { "m_RequestDescs", "m_ApiRequestDescs", "m_RetryRequestDescs", "m_ActiveRequestDescs" }
		.All(f => ((ICollection)typeof(NetworkRequest).GetField(f, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Count == 0);

	/// <summary>Goes to the last page and waits for viewer/finish.</summary>
	public static Transform ToLastPage()
	{
		while (Page() < Pages() - 1) { int p = Page(); Carousel.JumpToPageIndex(p + 1); Assert.True(Run(() => Page() == p + 1, 300), "no page turn"); }
		Assert.True(Run(() => LastPage() != null && LastPage().gameObject.activeInHierarchy, 600), "no last page");
		return LastPage();
	}
}

/// <summary>A loopback HTTP server that answers every request with the given body, or never (body null); UNITY_WWW_BASE points at it.</summary>
public sealed class RawServer : IDisposable
{
	readonly HttpListener listener = new HttpListener();
	public readonly string BaseUrl;
	public Func<int, string> Body;
	public int Requests;

	public RawServer(Func<int, string> body)
	{
		var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		BaseUrl = "http://127.0.0.1:" + port;
		Body = body;
		listener.Prefixes.Add(BaseUrl + "/");
		listener.Start();
		Task.Run(async () => {
			while (listener.IsListening) {
				HttpListenerContext ctx;
				try { ctx = await listener.GetContextAsync(); } catch (Exception) { return; }
				string text = Body(++Requests);
				if (text == null) continue;
				byte[] bytes = Encoding.UTF8.GetBytes(text);
				ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
				ctx.Response.Close();
			}
		});
		Environment.SetEnvironmentVariable("UNITY_WWW_BASE", BaseUrl);
	}

	public void Dispose() { try { listener.Close(); } catch (ObjectDisposedException) { } }
}
