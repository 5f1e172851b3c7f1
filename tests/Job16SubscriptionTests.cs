// Job 16 (subscription): the purchase dialog's subscription button → PurchaseManager.purchaseSubscription → IAPManager,
// on the store stand-in (unpaid unless the test's own AllowNextPurchase), the API stand-in and Noah's stand-in.
using System.Linq;
using NoahUnity;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class Job16SubscriptionTests
{
	/// <summary>The store started as the splash screen starts it, Noah connected, and the episode dialog of 1302 (weekly 102).</summary>
	static Transform Start(int userId)
	{
		PurchaseStage.Build(userId);
		TestApp.Add<CALLEVEL.NoahManager>("Noah");
		Noah.AllowNextConnection("noah-1");
		CALLEVEL.NoahManager.instance.connectAndCommit();
		ViewerStage.Build();
		IAPManager.instance.CheckInitSystem();
		Assert.True(TestApp.Run(() => IAPManager.instance.initResult == IAPManager.InitResult.END, 600), "the store did not start");
		LinkManager.instance.LaunchViewer(0, 1302, false);
		Assert.True(TestApp.Run(() => PurchaseStage.Shown("DialogPurchaseEpisode2") != null, 600), "no purchase dialog");
		TestApp.Wait(0.3f);
		return PurchaseStage.Shown("DialogPurchaseEpisode2");
	}

	[Fact]
	public void SubscriptionIsBoughtOnlyWhenTheStorePays()
	{
		using var app = new TestApp();
		var layout = Start(1);
		Assert.True(layout.Find("MagazineInfo/SubscriptionButton").gameObject.activeSelf);

		// the store as it is answers unpaid
		TestApp.Tap(layout.Find("MagazineInfo/SubscriptionButton/Image1"));
		TestApp.Await("Ok", "購入処理中にエラーが発生しました");
		Assert.Equal(new[] { "InitiatePurchase com.magazinepocket.subscription.weekly" }, StandardPurchasingModule.Calls);
		Assert.DoesNotContain(app.Api.Logs, l => l.StartsWith("noah/subscription"));
		TestApp.Press("Button");

		// the test lets the store pay: payment/receipt, Noah's commit, the thanks and the auto-download question
		StandardPurchasingModule.AllowNextPurchase(Job15BuyPointsTests.Receipt("com.magazinepocket.subscription.weekly", "s1"));
		TestApp.Tap(layout.Find("MagazineInfo/SubscriptionButton/Image1"));
		TestApp.Await("Ok", "<size=100>ありがとうございます");
		Assert.Equal("ConfirmPendingPurchase com.magazinepocket.subscription.weekly", StandardPurchasingModule.Calls.Last());
		Assert.True(TestApp.Run(() => app.Api.Logs.Any(l => l.StartsWith("noah/subscription user=1 ") && l.Contains("noah-1")), 300), "no Noah commit");
		Assert.Contains("sendCallevel 5747 _price=800&_currency=JPY", FoxPlugin.Calls);
		TestApp.Press("Button");
		TestApp.Await("Confirm", "<size=100>自動ダウンロード設定");
		TestApp.Press("ButtonNo");
		TestApp.Await("Confirm", "購入手続きが完了しました。\nすぐに読みますか？");
		// the weekly plan covers 1302 (weekly 102): it opens in the viewer
		TestApp.Press("ButtonYes");
		Assert.True(TestApp.Run(() => ViewerStage.Page() == 0 && ViewerStage.Idle(), 900), "the subscriber cannot read 1302\n" + TestApp.Log);
		Assert.Equal((102, 1302, 0), ViewerStage.Bookmark());
		// it covers weekly 102 itself: the side view offers no purchase of it, while monthly 202 keeps its price
		TestApp.Tap(ViewerStage.Viewer.Find("Menu/ButtonSideView"));
		Assert.False(Scene.Top("activity_SideView/SidePanel/RelativeBuyButton").gameObject.activeSelf);
		LinkManager.instance.LaunchViewerMagazine(202, false);
		Assert.True(TestApp.Run(() => PurchaseStage.Shown("DialogPurchaseEpisode") != null, 600), "no purchase dialog for 202");
		Assert.Equal("300", TestApp.Text(PurchaseStage.Shown("DialogPurchaseEpisode"), "MagazinePointButton/Point"));
	}

	[Fact]
	public void StoreThatFailedToStartSaysSo()
	{
		using var app = new TestApp();
		PurchaseStage.Build(1);
		// not started: purchaseSubscription finds no product and buys nothing; the store not ready answers INIT_FAILED
		PurchaseManager.instance.purchaseSubscription(1302, 102);
		TestApp.Wait(0.5f);
		Assert.Null(TestApp.Dialog("Ok"));
		IAPManager.instance.BuyProductID("com.magazinepocket.subscription.weekly");
		Assert.True(TestApp.Run(() => !IAPManager.instance.isActive, 60));
		Assert.Equal(IAPManager.BuyResult.INIT_FAILED, IAPManager.instance.buyResult);
		Assert.Empty(StandardPurchasingModule.Calls);
	}
}
