// Job 22 (sharing): the viewer's last page share buttons (ViewerLastPageAdapter) → TwitterManager, FacebookManager and
// SocialWorker's LINE and mail, on their stand-ins (not shared unless the test's own SocialWorker.AllowNextPost), and `share`.
using System.Linq;
using Facebook.Unity;
using SWorker;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class Job22SharingTests
{
	static Transform Share(Transform last, string button) => last.Find("view_share_button/Base/ButtonBase/" + button);

	/// <summary>The modal "Ok" dialog's text once shown; closes it.</summary>
	static string ModalOk()
	{
		Assert.True(TestApp.Run(() => PurchaseStage.Shown("DialogOk") != null, 120), "no modal dialog");
		string text = TestApp.Text(PurchaseStage.Modal, "DialogOk/Text");
		ModalDialog.Hide();
		TestApp.Wait(0.5f);
		return text;
	}

	static int Hits(string category) => GoogleAnalyticsV3.Hits.Count(h => h.StartsWith("event category=" + category + " "));

	[Fact]
	public void SharingFromTheLastPageEarnsPointsOnce()
	{
		using var app = new TestApp();
		PurchaseStage.Build(1);
		ViewerStage.Build();
		SocialWorker.Posts.Clear();
		ViewerStage.Open(102, 1102);
		var last = ViewerStage.ToLastPage();
		// points can still be earned: Twitter and Facebook only
		Assert.False(Share(last, "Line").gameObject.activeSelf);
		Assert.False(Share(last, "Mail").gameObject.activeSelf);

		// Twitter as it is: not available, nothing posted to `share`
		TestApp.Tap(Share(last, "Twitter"));
		Assert.Equal("Twitter 銀河の剣士を読みました ", SocialWorker.Posts.Single());
		Assert.Equal("Twitterのアカウントが設定画面で登録されていません", ModalOk());
		Assert.Equal(0, Hits("012_dokuryo_share_pget"));

		// shared: `share` gives 5 points, shown on the viewer
		SocialWorker.AllowNextPost();
		TestApp.Tap(Share(last, "Twitter"));
		Assert.True(TestApp.Run(() => ViewerStage.Viewer.Find("view_privilegepoint") != null, 300), "no points shown");
		Assert.Equal("+5ポイント獲得しました", TestApp.Text(ViewerStage.Viewer, "view_privilegepoint/Label"));
		Assert.Equal(1, Hits("012_dokuryo_share_pget"));

		// a second share of the same episode earns nothing more; its refresh (viewer/finish), sent once the first share is
		// recorded, has the buttons offer LINE and mail too (the first share's refresh runs beside its post, and may answer first)
		SocialWorker.AllowNextPost();
		TestApp.Tap(Share(last, "Twitter"));
		Assert.True(TestApp.Run(() => Hits("012_dokuryo_share") == 1, 300), "second share not posted");
		Assert.True(TestApp.Run(() => Share(last, "Line").gameObject.activeSelf && Share(last, "Mail").gameObject.activeSelf, 300), "LINE and mail not offered");
		Assert.Equal(1, Hits("012_dokuryo_share_pget"));
	}

	[Fact]
	public void LineMailAndFacebookReachTheirStandIns()
	{
		using var app = new TestApp();
		PurchaseStage.Build(1);
		ViewerStage.Build();
		SocialWorker.Posts.Clear();
		FB.Calls.Clear();
		ViewerStage.Open(102, 1202);
		var last = ViewerStage.ToLastPage();
		foreach (var b in new[] { "Line", "Mail" }) Share(last, b).gameObject.SetActive(true);

		TestApp.Tap(Share(last, "Line"));
		Assert.Equal("LINEアプリケーションがインストールされていません", ModalOk());
		TestApp.Tap(Share(last, "Mail"));
		Assert.Equal("メールアカウントが設定画面で登録されていません", ModalOk());
		Assert.Equal(new[] { "Line 放課後ベーカリーを読みました ", "Mail 放課後ベーカリーを読みました" }, SocialWorker.Posts);

		// Facebook: nobody is signed in, so it asks to sign in and shares nothing
		TestApp.Tap(Share(last, "Facebook"));
		Assert.Equal("LogInWithReadPermissions public_profile,email,user_friends", FB.Calls.Last());
		Assert.DoesNotContain(FB.Calls, c => c.StartsWith("ShareLink"));
		Assert.Null(ViewerStage.Viewer.Find("view_privilegepoint"));
	}
}
