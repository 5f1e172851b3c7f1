// Job 2, network core: NetworkRequest (queue, default params and hash, timeout and retry), ApiConnectionBase
// (answer into the connection, error fields, RETRY_MODE) and the error dialogs, on the API stand-in.
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class Job02NetworkTests
{
	static void Demo()
	{
		UserManager.setUserID(1);
		UserManager.setHashKey("demo-hash-key");
	}

	[Fact]
	public void ConnectionGetsTheCallersAnswer()
	{
		using var app = new TestApp();
		Scene.Build();
		Demo();
		using (var con = new AccountPointConnection("test")) {
			Assert.True(TestApp.Run(() => !con.keepWaiting, 600), TestApp.Log);
			Assert.False(con.IsError());
			Assert.Equal(540, con.res.point);
			Assert.Equal(500, con.res.paidPoint);
		}
		Assert.True(TestApp.Errors.Count == 0, string.Join("\n", TestApp.Errors));
	}

	[Fact]
	public void RequestsCarryUserHashPlatformAndVersion()
	{
		using var app = new TestApp();
		Scene.Build();
		UserManager.setUserID(7);
		var get = NetworkRequest.Api.Request(NetworkRequest.SCHEME.HTTPS, NetworkRequest.METHOD.GET, NetworkRequest.RESULT.JSON, "api.service.example/v1/user", new Dictionary<string, string> { { "a", "b c" } });
		Assert.True(TestApp.Run(() => get.m_Disposed, 600));
		Assert.Contains("a=b+c", get.m_ReuqestedUrl);
		Assert.Contains("user_id=7", get.m_ReuqestedUrl);
		Assert.Contains("platform=" + Util.GetPlatform(), get.m_ReuqestedUrl);
		Assert.Contains("version=" + Util.getVersionName(), get.m_ReuqestedUrl);
		Assert.DoesNotContain("hash=", get.m_ReuqestedUrl);		// no hash key yet: not signed

		UserManager.setHashKey("key-1");
		var post = NetworkRequest.Api.Request(NetworkRequest.SCHEME.HTTPS, NetworkRequest.METHOD.POST, NetworkRequest.RESULT.JSON, "api.service.example/v1/user/regid", new Dictionary<string, string> { { "regid", "r" } });
		Assert.True(TestApp.Run(() => post.m_Disposed, 600));
		Assert.Equal("7", post.m_Params["user_id"]);
		Assert.Matches("^[0-9a-f]{64}$", post.m_Params["hash"]);
		Assert.False(post.m_Params.ContainsKey("hash_key"));	// the key itself is not sent
		Assert.Equal(Util.getVersionName(), post.m_Params["version"]);

		// an empty hash_key of the caller's own is signed with the user's key, as if it were not there
		var own = NetworkRequest.Api.Request(NetworkRequest.SCHEME.HTTPS, NetworkRequest.METHOD.POST, NetworkRequest.RESULT.JSON, "api.service.example/v1/user/regid", new Dictionary<string, string> { { "regid", "r" }, { "hash_key", "" } });
		Assert.True(TestApp.Run(() => own.m_Disposed, 600), TestApp.Log);
		Assert.Equal(post.m_Params["hash"], own.m_Params["hash"]);
	}

	// An error answer (user/hash_key for an unknown device) fills the connection's error fields, then acts by its mode.
	[Theory]
	[InlineData(ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP, true, true)]
	[InlineData(ApiConnection.RETRY_MODE.NO_RETRY_AND_SHOW_DIALOG, true, false)]
	[InlineData(ApiConnection.RETRY_MODE.NO_RETRY_AND_THRU, false, false)]
	public void ErrorAnswerActsByRetryMode(ApiConnection.RETRY_MODE mode, bool dialog, bool toTop)
	{
		using var app = new TestApp();
		Scene.Build();
		Resources.Register("prefab/activity_main", new GameObject("activity_main", typeof(RectTransform), typeof(Canvas)));
		Resources.Register("prefab/activity_campaign", new GameObject("activity_campaign", typeof(RectTransform), typeof(Canvas)));
		LinkManager.instance.execActivity(LinkManager.Scene.CAMPAIGN);
		using (var con = new ApiConnectionBase("user/hash_key", "POST", new Dictionary<string, string> { { "uuid", "nobody" } }, "", mode)) {
			Assert.True(TestApp.Run(() => !con.keepWaiting, 600), TestApp.Log);
			Assert.True(con.IsError());
			Assert.Equal(404, con.GetErrorCode());
			Assert.Equal("データが見つかりません", con.GetErrorTitle());
			Assert.Equal("ユーザーが見つかりませんでした", con.GetErrorMessage());
		}
		TestApp.Run(() => false, 30);
		Assert.Equal(dialog, Scene.DialogShown);
		if (dialog) {
			Assert.Equal("データが見つかりません\n\nユーザーが見つかりませんでした\n[エラーコード:404]", TestApp.Dialog());
			TestApp.Press("Button");
			Assert.False(Scene.DialogShown);
		}
		var top = GameObject.Find("/Main Camera/Canvas/Top").transform;
		Assert.Equal(toTop, top.Find("activity_main") != null);
		Assert.Equal(toTop, top.Find("activity_campaign") == null);
		Assert.Equal(toTop ? LinkManager.Scene.MAGAZINE : LinkManager.Scene.CAMPAIGN, LinkManager.instance.getNowScene());
	}

	[Fact]
	public void RetryModeSendsAgainUntilAnswered()
	{
		using var app = new TestApp();
		Scene.Build();
		PlayerPrefs.SetString("uuid", "later-device");
		using (var con = new UserHashKeyRetry()) {
			Assert.False(TestApp.Run(() => !con.keepWaiting, 120), TestApp.Log);	// errors, sent again, no dialog
			Assert.False(Scene.DialogShown);
			using (var reg = new UserRegisterConnection()) {		// the device becomes known to the server
				Assert.True(TestApp.Run(() => !reg.keepWaiting && !con.keepWaiting, 600), TestApp.Log);
			}
			Assert.Matches("^[0-9a-f]{32}$", con.GetJsonData().GetString("hash_key"));
		}
	}

	[Fact]
	public void NoServerEndsInAnErrorDialog()
	{
		using var app = new TestApp();
		Scene.Build();
		app.Api.Dispose();
		using (var con = new UserConnection()) {
			Assert.True(TestApp.Run(() => !con.keepWaiting, 600), TestApp.Log);
			Assert.True(con.IsError());
			Assert.Null(con.res);
		}
		Assert.True(Scene.DialogShown);
		Assert.EndsWith("[エラーコード:0]", TestApp.Dialog());
	}

	sealed class UserHashKeyRetry : ApiConnectionBase
	{
		public UserHashKeyRetry() { ApiRequest("user/hash_key", "POST", new Dictionary<string, string> { { "uuid", UserManager.getUUID() } }, "", ApiConnection.RETRY_MODE.RETRY); }
	}

	// A PHP notice before the JSON ("<br />...</html>" or "...</pre>{"): the JSON after it is read.
	[Fact]
	public void HtmlPrefixedAnswerIsReadAfterTheMarkup()
	{
		using var app = new TestApp();
		Scene.Build();
		using var raw = new RawServer(n => n == 1
			? "<br />\n<b>Notice</b>: x<br />\n</html>{\"status\":\"success\",\"data\":{\"point\":12}}"
			: "<pre class='xdebug'>warning</pre>{\"status\":\"error\",\"response_code\":503,\"error_title\":\"T\",\"error_message\":\"M\"}");
		using (var con = new AccountPointConnection()) {
			Assert.True(TestApp.Run(() => !con.keepWaiting, 600), TestApp.Log);
			Assert.False(con.IsError());
			Assert.Equal(12, con.res.point);
		}
		using (var con = new UserConnection()) {		// an error after markup: its code and dialog
			Assert.True(TestApp.Run(() => !con.keepWaiting, 600), TestApp.Log);
			Assert.Equal(503, con.GetErrorCode());
			Assert.Equal("M", con.GetErrorMessage());
		}
		Assert.Equal("T\n\nM\n[エラーコード:503]", TestApp.Dialog());
		TestApp.Press("Button");
		using (var con = new ApiConnectionBase("user", "GET", null, "", ApiConnection.RETRY_MODE.NO_RETRY_AND_SHOW_DIALOG)) {
			Assert.True(TestApp.Run(() => !con.keepWaiting, 600), TestApp.Log);		// direct call: an error page is an error, no dialog
			Assert.True(con.IsError());
			Assert.Equal(0, con.GetErrorCode());
		}
		Assert.False(Scene.DialogShown);
	}

	// An answer that is not JSON at all ends the request as an error with the general dialog.
	[Fact]
	public void AnswerThatIsNotJsonEndsInAnErrorDialog()
	{
		using var app = new TestApp();
		Scene.Build();
		using var raw = new RawServer(n => "Service Unavailable");
		using (var con = new UserConnection()) {
			Assert.True(TestApp.Run(() => !con.keepWaiting, 600), TestApp.Log);
			Assert.True(con.IsError());
			Assert.Equal(-300, con.GetErrorCode());
		}
		Assert.Equal("通信エラーが発生しました\n\nしばらく経ってからお試し頂くか\nアプリを再起動してください。\n[エラーコード:-300]", TestApp.Dialog());
	}

	[Fact]
	public void UnansweredRequestTimesOutIntoItsDialogAndOkSendsAgain()
	{
		using var app = new TestApp();
		Scene.Build();
		using var raw = new RawServer(n => n <= 2 ? null : "{\"status\":\"success\",\"data\":{\"point\":3}}");
		using (var con = new AccountPointConnection()) {
			Assert.False(EngineHost.RunUntil(() => Scene.DialogShown, 20, 1f));	// 20 s: still waiting
			Assert.True(EngineHost.RunUntil(() => Scene.DialogShown, 100, 1f), TestApp.Log);
			Assert.Equal(2, raw.Requests);		// sent once more before the dialog
			Assert.Equal("通信エラーが発生しました\n\nしばらく経ってからお試し頂くか\nアプリを再起動してください。\n[エラーコード:-100]", TestApp.Dialog());
			Assert.True(con.keepWaiting);
			TestApp.Press("Button");
			Assert.True(TestApp.Run(() => !con.keepWaiting, 600), TestApp.Log);
			Assert.Equal(3, raw.Requests);
			Assert.Equal(3, con.res.point);
		}
	}
}
