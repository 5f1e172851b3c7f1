// Job 14 (buying an episode or magazine with points): LinkManager.LaunchViewer's gate → ModalDialog → PurchaseManager,
// run on test-made objects and the API stand-in. PurchaseStage is shared by jobs 14, 15, 16 and 22.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The objects the purchase path looks up: the modal dialog, the point toolbar, the point shop, PurchaseManager and IAPManager.</summary>
public static class PurchaseStage
{
	static GameObject holder;

	/// <summary>An object tree from "path=Type,Type" lines ("" = the root); types are found by name in the app and the engine.</summary>
	public static GameObject Tree(string name, Transform parent, params string[] nodes)
	{
		var root = new GameObject(name, typeof(RectTransform));
		if (parent != null) root.transform.SetParent(parent, false);
		foreach (string spec in nodes) {
			string[] kv = spec.Split('=');
			var go = root;
			if (kv[0] != "")
				foreach (string part in kv[0].Split('/')) {
					var t = go.transform.Find(part);
					if (t == null) { t = new GameObject(part, typeof(RectTransform)).transform; t.SetParent(go.transform, false); }
					go = t.gameObject;
				}
			if (kv.Length > 1)
				foreach (string type in kv[1].Split(','))
					go.AddComponent(new[] { typeof(PurchaseManager).Assembly, typeof(GameObject).Assembly, typeof(Text).Assembly, typeof(NoahUnity.Noah).Assembly }
						.SelectMany(a => a.GetTypes()).First(t => t.Name == type && typeof(Component).IsAssignableFrom(t)));
		}
		return root;
	}

	/// <summary>A prefab the project's Resources.Load(path) returns (kept under an inactive holder).</summary>
	public static GameObject Prefab(string path, params string[] nodes)
	{
		if (holder == null) { holder = new GameObject("TestPrefabs2"); holder.SetActive(false); }
		var p = Tree(System.IO.Path.GetFileName(path), holder.transform, nodes);
		Resources.Register(path, p);
		return p;
	}

	static readonly string[] EpisodeDialog = {
		"EpisodeHeader/Image=RawImage", "EpisodeHeader/Title=Text", "EpisodeHeader/Issue=Text", "EpisodeHeader/Author=Text",
		"EpisodeDescription=LayoutElement", "EpisodeDescription/Description=Text", "EpisodePointButton/Point=Text", "EpisodePointButton/Image1=Button",
		"EpisodeAboutPoint/Button=Button", "EpisodeAboutRule/Button=Button" };

	/// <summary>Main Camera/Canvas/Top (LoungeStage) with the modal dialog, a point toolbar, PurchaseManager, IAPManager and the point shop prefab; user = userId.</summary>
	public static void Build(int userId)
	{
		holder = null;
		// NetworkRequest's queues are static: drop what an earlier test left queued or in flight
		foreach (var f in new[] { "m_RequestDescs", "m_ApiRequestDescs", "m_RetryRequestDescs", "m_ActiveRequestDescs" }) {
			object q = typeof(NetworkRequest).GetField(f, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
			q.GetType().GetMethod("Clear").Invoke(q, null);
		}
		LoungeStage.Build();
		Constant.Static.RtrsCanvas.gameObject.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1080, 1920);
		TestApp.Add<PurchaseManager>("System");
		TestApp.Add<IAPManager>("System");
		UserManager.setUserID(userId);
		UnityEngine.Purchasing.StandardPurchasingModule.Calls.Clear();
		GaltaZa.m_IsCampaign = -1;
		var l = "Border/Body/ScrollView/ScrollContent/DialogPurchaseEpisode2/Layout/";
		var m = "Border/Body/ScrollView/ScrollContent/DialogPurchaseEpisode/Layout/";
		var modal = Tree("ModalDialog", Constant.Static.RtrsCanvasTop, new[] {
			"Border/Body=ProceduralImage", "Border/Body/ScrollView=Image,ScrollRectExt,Mask", "Border/Body/DefaultCloseButton=Button", "Border/Body/DefaultCloseButton/Image=Image",
			l + "PointPaymentButton/Image1=Button", l + "PointPaymentButton/Image1/Point=Text", l + "MarginTop=LayoutElement", l + "BuyPointButton/Image1=Button",
			l + "FreePointGetButton/Image1=Button", l + "EpisodeSeparator2", l + "MagazineInfo/MagazineButton/Image1=Button", l + "MagazineInfo/MagazineButton/Image1/RawImage=RawImage",
			l + "MagazineInfo/MagazineButton/Image1/Image/Text=Text", l + "MagazineInfo/AboutSubscription/Text=Text", l + "MagazineInfo/AboutSubscription/Button=Button",
			l + "MagazineInfo/SubscriptionButton/Image1=Button,RawImage",
			m + "EpisodeSeparator", m + "MagazineHeader/Image=RawImage", m + "MagazineHeader/Title=Text", m + "MagazineHeader/Issue=Text",
			m + "MagazineDescription=LayoutElement", m + "MagazineDescription/Description=Text", m + "MagazinePointButton/Point=Text", m + "MagazinePointButton/Image1=Button",
			m + "MagazineAboutPoint/Button=Button", m + "MagazineAboutRule/Button=Button", m + "SubscriptionButton/Text=Text", m + "SubscriptionButton/Image=Button",
			m + "MagazineSeparator" }.Concat(EpisodeDialog.Select(s => l + s)).Concat(EpisodeDialog.Select(s => m + s)).Append("=ModalDialog").ToArray());
		modal.transform.Find(m + "SubscriptionButton/Text").GetComponent<Text>().text = "月額¥---";
		foreach (Transform d in Modal) d.gameObject.SetActive(false);
		modal.SetActive(false);
		Tree("activity_main", Constant.Static.RtrsCanvasTop, "view_main_titlelayout/view_main_titlelayout_right_layout=Image,Point",
			"view_main_titlelayout/view_main_titlelayout_right_layout/Text=Text");
		Prefab("prefab/activity_PointPayment", "=PointPayment,Canvas", "PointText=Text", "CountPointText", "PointImage", "PointImage/Text=Text", "CloseButton=Button",
			"TransactionButton=Button", "RuleButton=Button", "Container/ScrollView/Content", "Container/ScrollView/Content/Item=Button",
			"Container/ScrollView/Content/Item/Point=Text", "Container/ScrollView/Content/Item/Price=Text");
	}

	public static Transform Modal => Constant.Static.RtrsCanvasTop.Find("ModalDialog/Border/Body/ScrollView/ScrollContent");
	public static Transform Shop => Constant.Static.RtrsCanvasTop.Find("activity_PointPayment");

	/// <summary>The modal dialog's Layout of one kind once it is shown and has finished opening, else null.</summary>
	public static Transform Shown(string kind)
	{
		var d = Modal.Find(kind);
		return d.gameObject.activeInHierarchy && Modal.parent.parent.parent.localScale.x == 1f ? d.Find("Layout") ?? d : null;
	}

	public static string Text(Transform t, string path) => t.Find(path).GetComponent<Text>().text;

	/// <summary>The point toolbar's balance.</summary>
	public static string Toolbar => Text(Constant.Static.RtrsCanvasTop, "activity_main/view_main_titlelayout/view_main_titlelayout_right_layout/Text");

	/// <summary>Waits until the system dialog of a kind shows text starting so, and returns it.</summary>
	public static string Await(string kind, string start, int frames = 600)
	{
		Assert.True(TestApp.Run(() => LoungeStage.DialogText(kind)?.StartsWith(start) == true, frames), "dialog " + kind + ": " + LoungeStage.DialogText(kind) + " / " + LoungeStage.DialogText(kind == "Ok" ? "Confirm" : "Ok"));
		LoungeStage.Wait(0.3f);
		return LoungeStage.DialogText(kind);
	}
}

public class Job14PointPurchaseTests
{
	static Transform Open(int magazineId, int episodeId, string kind)
	{
		LinkManager.instance.LaunchViewer(magazineId, episodeId, false);
		Assert.True(TestApp.Run(() => PurchaseStage.Shown(kind) != null, 600), "no purchase dialog " + kind);
		LoungeStage.Wait(0.3f);
		return PurchaseStage.Shown(kind);
	}

	[Fact]
	public void EpisodeIsBoughtWithPointsAndOpens()
	{
		using var app = new TestApp();
		PurchaseStage.Build(1); // the demo user: 540 points
		var layout = Open(0, 1302, "DialogPurchaseEpisode2");
		Assert.Equal("雷鳴のストライカー", PurchaseStage.Text(layout, "EpisodeHeader/Title"));
		Assert.Equal("第2話 雨のグラウンド", PurchaseStage.Text(layout, "EpisodeHeader/Issue"));
		Assert.Equal("30ポイントで購入", PurchaseStage.Text(layout, "EpisodePointButton/Point"));
		Assert.Equal("540", PurchaseStage.Text(layout, "PointPaymentButton/Image1/Point"));
		Assert.Equal("200p", PurchaseStage.Text(layout, "MagazineInfo/MagazineButton/Image1/Image/Text"));

		LoungeStage.Tap(layout.Find("EpisodePointButton/Image1"));
		Assert.Equal("30ポイントで購入します。", PurchaseStage.Await("Confirm", "30"));
		LoungeStage.Press("ButtonYes");
		Assert.StartsWith("<size=100>ありがとうございます", PurchaseStage.Await("Ok", "<size=100>あり"));
		Assert.True(TestApp.Run(() => PurchaseStage.Toolbar == "510", 600), "toolbar: " + PurchaseStage.Toolbar);
		LoungeStage.Press("Button");
		Assert.Equal("購入手続きが完了しました。\nすぐに読みますか？", PurchaseStage.Await("Confirm", "購入手続き"));
		Assert.Null(PurchaseStage.Shown("DialogPurchaseEpisode2"));
		ViewerStage.Build();
		LoungeStage.Press("ButtonYes");
		Assert.True(TestApp.Run(() => ViewerStage.Page() == 0 && ViewerStage.Idle(), 900), "the bought episode did not open");
		Assert.Equal((102, 1302, 0), ViewerStage.Bookmark());
	}

	[Fact]
	public void TooFewPointsOfferTheShopAndBuyNothing()
	{
		using var app = new TestApp();
		PurchaseStage.Build(2); // a new user: 0 points
		var layout = Open(102, 1302, "DialogPurchaseEpisode2");
		Assert.Equal("0", PurchaseStage.Text(layout, "PointPaymentButton/Image1/Point"));
		LoungeStage.Tap(layout.Find("EpisodePointButton/Image1"));
		Assert.Contains("<color=red>30</color>", PurchaseStage.Await("Confirm", "<size=100>ポイントが"));
		LoungeStage.Press("ButtonYes");
		Assert.True(TestApp.Run(() => PurchaseStage.Shop != null && PurchaseStage.Shop.gameObject.activeSelf, 300), "the point shop did not open");
		Assert.Equal(LinkManager.Scene.POINT_PURCHASE, LinkManager.instance.getNowScene());
		Assert.True(TestApp.Run(() => PurchaseStage.Text(PurchaseStage.Shop, "PointText") == "0", 600));

		// the magazine too: its dialog, then too few points
		PurchaseStage.Shop.gameObject.SetActive(false);
		layout = Open(101, 0, "DialogPurchaseEpisode");
		Assert.Equal("2024年 10号", PurchaseStage.Text(layout, "MagazineHeader/Issue"));
		LoungeStage.Tap(layout.Find("MagazinePointButton/Image1"));
		Assert.Contains("<color=red>200</color>", PurchaseStage.Await("Confirm", "<size=100>ポイントが"));
		LoungeStage.Press("ButtonNo");
		Assert.Equal(0, Point.getPoint());
	}

	[Fact]
	public void MagazineIsBoughtWithPoints()
	{
		using var app = new TestApp();
		PurchaseStage.Build(1);
		var layout = Open(102, 0, "DialogPurchaseEpisode");
		Assert.Equal("200", PurchaseStage.Text(layout, "MagazinePointButton/Point"));
		Assert.True(layout.Find("SubscriptionButton").gameObject.activeSelf);
		LoungeStage.Tap(layout.Find("MagazinePointButton/Image1"));
		Assert.Equal("200ポイントで購入します。", PurchaseStage.Await("Confirm", "200"));
		LoungeStage.Press("ButtonYes");
		PurchaseStage.Await("Ok", "<size=100>あり");
		Assert.True(TestApp.Run(() => PurchaseStage.Toolbar == "340", 600), "toolbar: " + PurchaseStage.Toolbar);
		LoungeStage.Press("Button");
		PurchaseStage.Await("Confirm", "購入手続き");
		LoungeStage.Press("ButtonNo");

		// bought: the gate now finds nothing to buy for its episodes that the user also has
		LinkManager.instance.LaunchViewer(0, 1202, false);
		Assert.StartsWith("購入できません", PurchaseStage.Await("Ok", "購入できません"));
	}
}
