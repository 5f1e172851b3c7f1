// Job 14 (buying an episode or magazine with points): LinkManager.LaunchViewer's gate → ModalDialog → PurchaseManager,
// run on test-made objects and the API stand-in. PurchaseStage is shared by jobs 14, 15, 16 and 22.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class Job14PointPurchaseTests
{
	static Transform Open(int magazineId, int episodeId, string kind)
	{
		LinkManager.instance.LaunchViewer(magazineId, episodeId, false);
		Assert.True(TestApp.Run(() => PurchaseStage.Shown(kind) != null, 600), "no purchase dialog " + kind);
		TestApp.Wait(0.3f);
		return PurchaseStage.Shown(kind);
	}

	[Fact]
	public void EpisodeIsBoughtWithPointsAndOpens()
	{
		using var app = new TestApp();
		PurchaseStage.Build(1); // the demo user: 540 points
		var layout = Open(0, 1302, "DialogPurchaseEpisode2");
		Assert.Equal("雷鳴のストライカー", TestApp.Text(layout, "EpisodeHeader/Title"));
		Assert.Equal("第2話 雨のグラウンド", TestApp.Text(layout, "EpisodeHeader/Issue"));
		Assert.Equal("30ポイントで購入", TestApp.Text(layout, "EpisodePointButton/Point"));
		Assert.Equal("540", TestApp.Text(layout, "PointPaymentButton/Image1/Point"));
		Assert.Equal("200p", TestApp.Text(layout, "MagazineInfo/MagazineButton/Image1/Image/Text"));

		TestApp.Tap(layout.Find("EpisodePointButton/Image1"));
		Assert.Equal("30ポイントで購入します。", TestApp.Await("Confirm", "30"));
		TestApp.Press("ButtonYes");
		Assert.StartsWith("<size=100>ありがとうございます", TestApp.Await("Ok", "<size=100>あり"));
		Assert.True(TestApp.Run(() => PurchaseStage.Toolbar == "510", 600), "toolbar: " + PurchaseStage.Toolbar);
		TestApp.Press("Button");
		Assert.Equal("購入手続きが完了しました。\nすぐに読みますか？", TestApp.Await("Confirm", "購入手続き"));
		Assert.Null(PurchaseStage.Shown("DialogPurchaseEpisode2"));
		ViewerStage.Build();
		TestApp.Press("ButtonYes");
		Assert.True(TestApp.Run(() => ViewerStage.Page() == 0 && ViewerStage.Idle(), 900), "the bought episode did not open");
		Assert.Equal((102, 1302, 0), ViewerStage.Bookmark());
	}

	[Fact]
	public void TooFewPointsOfferTheShopAndBuyNothing()
	{
		using var app = new TestApp();
		PurchaseStage.Build(2); // a new user: 0 points
		var layout = Open(102, 1302, "DialogPurchaseEpisode2");
		Assert.Equal("0", TestApp.Text(layout, "PointPaymentButton/Image1/Point"));
		TestApp.Tap(layout.Find("EpisodePointButton/Image1"));
		Assert.Contains("<color=red>30</color>", TestApp.Await("Confirm", "<size=100>ポイントが"));
		TestApp.Press("ButtonYes");
		Assert.True(TestApp.Run(() => PurchaseStage.Shop != null && PurchaseStage.Shop.gameObject.activeSelf, 300), "the point shop did not open");
		Assert.Equal(LinkManager.Scene.POINT_PURCHASE, LinkManager.instance.getNowScene());
		Assert.True(TestApp.Run(() => TestApp.Text(PurchaseStage.Shop, "PointText") == "0", 600));

		// the magazine too: its dialog, then too few points
		PurchaseStage.Shop.gameObject.SetActive(false);
		layout = Open(101, 0, "DialogPurchaseEpisode");
		Assert.Equal("2024年 10号", TestApp.Text(layout, "MagazineHeader/Issue"));
		TestApp.Tap(layout.Find("MagazinePointButton/Image1"));
		Assert.Contains("<color=red>200</color>", TestApp.Await("Confirm", "<size=100>ポイントが"));
		TestApp.Press("ButtonNo");
		Assert.Equal(0, Point.getPoint());
	}

	[Fact]
	public void MagazineIsBoughtWithPoints()
	{
		using var app = new TestApp();
		PurchaseStage.Build(1);
		var layout = Open(102, 0, "DialogPurchaseEpisode");
		Assert.Equal("200", TestApp.Text(layout, "MagazinePointButton/Point"));
		Assert.True(layout.Find("SubscriptionButton").gameObject.activeSelf);
		TestApp.Tap(layout.Find("MagazinePointButton/Image1"));
		Assert.Equal("200ポイントで購入します。", TestApp.Await("Confirm", "200"));
		TestApp.Press("ButtonYes");
		TestApp.Await("Ok", "<size=100>あり");
		Assert.True(TestApp.Run(() => PurchaseStage.Toolbar == "340", 600), "toolbar: " + PurchaseStage.Toolbar);
		TestApp.Press("Button");
		TestApp.Await("Confirm", "購入手続き");
		TestApp.Press("ButtonNo");

		// bought: the gate now finds nothing to buy for its episodes that the user also has
		LinkManager.instance.LaunchViewer(0, 1202, false);
		Assert.StartsWith("購入できません", TestApp.Await("Ok", "購入できません"));
	}
}
