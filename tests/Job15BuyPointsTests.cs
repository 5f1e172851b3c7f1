// Job 15 (buying points): the point shop (PointPayment + IAPManager) opened by LinkManager.execActivity(POINT_PURCHASE),
// on the store stand-in (unpaid unless the test's own AllowNextPurchase) and the API stand-in.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class Job15BuyPointsTests
{
	/// <summary>A Google Play style receipt whose purchase data names the product.</summary>
	public static string Receipt(string productId, string token) =>
		JsonSerializer.Serialize(new Dictionary<string, string> { ["Store"] = "GooglePlay", ["Payload"] =
			JsonSerializer.Serialize(new Dictionary<string, string> { ["json"] = "{\"productId\":\"" + productId + "\",\"purchaseToken\":\"" + token + "\"}", ["signature"] = "sig" }) });

	static Transform Row(int i) => PurchaseStage.Shop.Find("Container/ScrollView/Content/Item_" + i);

	static void OpenShop(string balance)
	{
		LinkManager.instance.execActivity(LinkManager.Scene.POINT_PURCHASE);
		Assert.True(TestApp.Run(() => Row(2) != null && TestApp.Text(PurchaseStage.Shop, "PointText") == balance, 900), "the shop did not list its products");
		TestApp.Wait(0.5f);
	}

	static string Buy(int row)
	{
		TestApp.Tap(Row(row));
		Assert.StartsWith("App 内課金を確認", TestApp.Dialog("Confirm"));
		string text = TestApp.Dialog("Confirm");
		TestApp.Press("ButtonYes");
		return text;
	}

	[Fact]
	public void PointsAreBoughtOnlyWhenTheStorePays()
	{
		using var app = new TestApp();
		PurchaseStage.Build(1); // 540 points
		OpenShop("540");
		Assert.Equal(new[] { "100P ¥120", "500P ¥600", "1000P ¥1200" },
			Enumerable.Range(0, 3).Select(i => TestApp.Text(Row(i), "Point") + " " + TestApp.Text(Row(i), "Price")));
		Assert.Equal("540", TestApp.Text(PurchaseStage.Shop, "PointImage/Text"));

		// the store as it is answers unpaid: an error, nothing added
		Assert.Equal("App 内課金を確認\n500P\n¥600 で購入しますか？", Buy(1));
		Assert.StartsWith("購入処理中にエラーが発生しました", TestApp.Await("Ok", "購入処理中"));
		Assert.Equal(new[] { "InitiatePurchase com.magazinepocket.point500" }, StandardPurchasingModule.Calls);
		TestApp.Press("Button");
		Assert.Equal("540", TestApp.Text(PurchaseStage.Shop, "PointText"));

		// the test lets the store pay: the receipt goes to payment/receipt and the balance rises by 500
		StandardPurchasingModule.AllowNextPurchase(Receipt("com.magazinepocket.point500", "t1"));
		Buy(1);
		Assert.True(TestApp.Run(() => TestApp.Text(PurchaseStage.Shop, "PointText") == "1040" && PurchaseStage.Toolbar == "1040", 900),
			"balance " + TestApp.Text(PurchaseStage.Shop, "PointText") + " toolbar " + PurchaseStage.Toolbar);
		Assert.Equal("1040", TestApp.Text(PurchaseStage.Shop, "PointImage/Text"));
		Assert.Equal("ConfirmPendingPurchase com.magazinepocket.point500", StandardPurchasingModule.Calls.Last());
		Assert.Null(TestApp.Dialog("Ok"));
	}

	[Fact]
	public void UnreadableReceiptAddsNothing()
	{
		using var app = new TestApp();
		PurchaseStage.Build(2); // a new user: 0 points
		OpenShop("0");
		// a receipt that names no purchase data cannot be read: no payment/receipt, no points
		StandardPurchasingModule.AllowNextPurchase("{\"Store\":\"GooglePlay\"}");
		Buy(0);
		TestApp.Await("Ok", "購入処理中");
		Assert.Equal("0", TestApp.Text(PurchaseStage.Shop, "PointText"));
		Assert.DoesNotContain("ConfirmPendingPurchase com.magazinepocket.point100", StandardPurchasingModule.Calls);
	}

	[Fact]
	public void CampaignEndedSinceOpeningStopsThePurchase()
	{
		using var app = new TestApp();
		PurchaseStage.Build(1);
		OpenShop("540");
		Assert.Equal(0, GaltaZa.m_IsCampaign); // point/extra: no campaign now
		// as if the shop had been opened during a campaign that point/extra no longer reports
		GaltaZa.m_IsCampaign = 1;
		GaltaZa.m_CampaignFinishDate = "2099-01-01 00:00:00";
		Assert.EndsWith("\nキャンペーンは 12/31 23:59 まで", Buy(0));
		TestApp.Await("Ok", "キャンペーンは終了しました");
		Assert.Empty(StandardPurchasingModule.Calls);

		TestApp.Press("Button");
		TestApp.Tap(PurchaseStage.Shop.Find("CloseButton"));
		Assert.True(TestApp.Run(() => !PurchaseStage.Shop.gameObject.activeSelf, 300), "the shop did not close");
		Assert.Equal("540", PurchaseStage.Toolbar);
	}
}
