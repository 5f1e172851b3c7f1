// Job 2, network core: NetworkRequest (queue, default params and hash, timeout and retry), ApiConnectionBase
// (answer into the connection, error fields, RETRY_MODE) and the error dialogs, on the API stand-in.
// Also holds MainScene, the Main scene objects that jobs 1-6 look up (shared by Job01..Job06 test files).
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The Main scene's fixed objects (camera, canvases, system dialog, loading sign, /System managers),
/// and the app's static state put back as a fresh start has it.</summary>
public static class MainScene
{
	/// <summary>Errors and exceptions the app logged (each of which makes GaltaZa quit the app).</summary>
	public static readonly List<string> Errors = new List<string>();
	public static string Log => string.Join("\n", Errors);

	public static void Build()
	{
		ResetStatics();
		Errors.Clear();
		Application.logMessageReceived += (text, stack, type) => {
			if (type == LogType.Error || type == LogType.Exception) Errors.Add(text + "\n" + stack);
		};
		Node("/GAv3").AddComponent<GoogleAnalyticsV3>();
		var cam = Node("/Main Camera");
		cam.AddComponent<Camera>();
		cam.AddComponent<GaltaZa>();
		Node("/Main Camera/Canvas").AddComponent<Canvas>();
		Node("/Main Camera/Canvas").AddComponent<CanvasScaler>();
		Node("/Main Camera/Canvas").AddComponent<CanvasScalerController>();
		Node("/Main Camera/Canvas/Top");
		Constant.Static.RtrsCanvas = Node("/Main Camera/Canvas").GetComponent<RectTransform>();
		Constant.Static.RtrsCanvasTop = Node("/Main Camera/Canvas/Top").GetComponent<RectTransform>();
		Node("/Main Camera/SettingsCanvas").AddComponent<Canvas>();
		Node("/Main Camera/SettingsCanvas/SettingsOffset");

		var sd = Node("/Main Camera/Canvas/Top/SystemDialog");
		sd.AddComponent<SystemDialog>();
		Node("/Main Camera/Canvas/Top/SystemDialog/Border/Body/ScrollView").AddComponent<ScrollRectExt>();
		string content = "/Main Camera/Canvas/Top/SystemDialog/Border/Body/ScrollView/ScrollContent/";
		foreach (string d in new[] { "DialogOk", "DialogConfirm" }) {
			Node(content + d + "/Layout/Title").AddComponent<LayoutElement>();
			Node(content + d + "/Layout/Title/Text").AddComponent<Text>();
			Node(content + d).SetActive(false);
		}
		Node(content + "DialogOk/Layout/Button").AddComponent<Button>();
		Node(content + "DialogConfirm/Layout/ButtonGroup/ButtonNo").AddComponent<Button>();
		Node(content + "DialogConfirm/Layout/ButtonGroup/ButtonYes").AddComponent<Button>();
		Node("/Main Camera/Canvas/Top/SystemDialog/Border/Body/ScrollView").SetActive(false);
		sd.SetActive(false);

		var sign = Node("/Main Camera/Canvas/Top/ModalLoadingSign");
		sign.AddComponent<Canvas>();
		Node("/Main Camera/Canvas/Top/ModalLoadingSign/Indicator");
		Node("/Main Camera/Canvas/Top/ModalLoadingSign/BgImage").AddComponent<Image>();
		Node("/Main Camera/Canvas/Top/ModalLoadingSign/PanelImage");
		sign.AddComponent<ModalLoadingSign>();

		// the side menu, made and closed (its own set-up is job 5's; a closed menu is inactive)
		var menu = Node("/Main Camera/Canvas/Top/activity_sidemenu");
		menu.SetActive(false);
		menu.AddComponent<SideMenuFragment>();

		var system = Node("/System");
		system.AddComponent<LinkManager>();
		system.AddComponent<TutorialManager>();
		system.AddComponent<CALLEVEL.GAManager>();
		system.AddComponent<PopupManager>();
		system.AddComponent<IAPManager>();
	}

	/// <summary>Registers a test-made prefab for Resources.Load(path): a tree built while inactive (so that no
	/// script wakes in the prefab itself), then marked active as a saved prefab is.</summary>
	public static GameObject Prefab(string path, Action<GameObject> build)
	{
		var root = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
		root.AddComponent<RectTransform>();
		root.SetActive(false);
		build(root);
		Resources.Register(path, root);
		typeof(GameObject).GetField("active", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(root, true);
		return root;
	}

	/// <summary>A child at a path under a prefab or object, made where missing, each with a RectTransform.</summary>
	public static GameObject Child(GameObject root, string path)
	{
		Transform t = root.transform;
		foreach (string name in path.Split('/')) {
			Transform found = t.Find(name);
			if (found == null) {
				var go = new GameObject(name);
				go.AddComponent<RectTransform>();
				go.transform.SetParent(t, false);
				found = go.transform;
			}
			t = found;
		}
		return t.gameObject;
	}

	/// <summary>An activity prefab with only its Canvas: the scene change is what is looked at, not the activity's own job.</summary>
	public static void PlainActivity(string name) => Prefab("prefab/" + name, g => g.AddComponent<Canvas>());

	/// <summary>prefab/activity_main with the objects MainActivity.Awake looks up and its MainActivity disabled
	/// (the main screen's own loading is job 3's test).</summary>
	public static void IdleMainActivity() => Prefab("prefab/activity_main", g => {
		g.AddComponent<Canvas>();
		Child(g, "Panel/toolbar");
		Child(g, "Panel/tab/TabL");
		Child(g, "Panel/tab/TabR");
		Child(g, "Panel/tabs_weekly").AddComponent<Image>();
		Child(g, "Panel/tabs_monthly").AddComponent<Image>();
		Child(g, "WebViewPage/WebViewObject");
		g.AddComponent<MainActivity>().enabled = false;
	});

	/// <summary>The object at a rooted path ("/A/B"), made where missing, each with a RectTransform.</summary>
	public static GameObject Node(string path)
	{
		Transform parent = null;
		foreach (string name in path.TrimStart('/').Split('/')) {
			Transform found = parent == null ? GameObject.Find("/" + name)?.transform : parent.Find(name);
			if (found == null) {
				var go = new GameObject(name);
				go.AddComponent<RectTransform>();
				if (parent != null) go.transform.SetParent(parent, false);
				found = go.transform;
			}
			parent = found;
		}
		return parent.gameObject;
	}

	// ---- the system dialog, as a user sees it ----
	public static bool DialogShown => SystemDialog.IsShow();
	public static string DialogText(string kind = "DialogOk") => Find(kind + "/Layout/Title/Text").GetComponent<Text>().text;
	public static void Press(string kind, string button)
	{
		Find(kind + "/Layout/" + button).GetComponent<Button>().onClick.Invoke();
		TestApp.Run(() => !DOTweenBusy(), 60);
		EngineHost.Step();
	}
	static bool DOTweenBusy() => DG.Tweening.DOTween.IsTweening(GameObject.Find("/Main Camera/Canvas/Top").transform.Find("SystemDialog/Border").GetComponent<RectTransform>());
	static Transform Find(string rel) => GameObject.Find("/Main Camera/Canvas/Top").transform.Find("SystemDialog/Border/Body/ScrollView/ScrollContent/" + rel);

	// ---- static state a fresh start has ----
	public static void ResetStatics()
	{
		var nr = typeof(NetworkRequest);
		foreach (string q in new[] { "m_RequestDescs", "m_ApiRequestDescs", "m_RetryRequestDescs", "m_ActiveRequestDescs", "m_AvarageElapsedTimes" })
			((System.Collections.IEnumerable)Get(nr, q)).GetType().GetMethod("Clear").Invoke(Get(nr, q), null);
		Set(nr, "m_ErrorDialog", null); Set(nr, "m_DidTimeout", false); Set(nr, "m_TimeoutSeconds", NetworkRequest.TIMEOUT_SECONDS);
		Set(nr, "m_MaxConnection", 4); Set(nr, "m_RetryWaitTime", 0f); Set(nr, "m_NetworkDisableCount", 0);
		NetworkRequest.m_IsNetworkError = false;
		Set(typeof(SystemDialog), "isOpen", false); Set(typeof(SystemDialog), "currentOrder", 0);
		Set(typeof(ModalLoadingSign), "m_ShowCount", 0); ModalLoadingSign.m_IsShow = false;
		Set(typeof(ApiConnectionBase), "isInitQA", false);
		SplashActivity.openUrl = string.Empty;
		GoogleAnalyticsV3.Hits.Clear();
	}
	static object Get(Type t, string name) => t.GetField(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(null);
	public static void Set(Type t, string name, object value) => t.GetField(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);
}

/// <summary>A loopback HTTP server that answers every request with the given body, or never (body null).</summary>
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
		MainScene.Build();
		Demo();
		using (var con = new AccountPointConnection("test")) {
			Assert.True(TestApp.Run(() => !con.keepWaiting, 600), MainScene.Log);
			Assert.False(con.IsError());
			Assert.Equal(540, con.res.point);
			Assert.Equal(500, con.res.paidPoint);
		}
		Assert.True(MainScene.Errors.Count == 0, string.Join("\n", MainScene.Errors));
	}

	[Fact]
	public void RequestsCarryUserHashPlatformAndVersion()
	{
		using var app = new TestApp();
		MainScene.Build();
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
	}

	// An error answer (user/hash_key for an unknown device) fills the connection's error fields, then acts by its mode.
	[Theory]
	[InlineData(ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP, true, true)]
	[InlineData(ApiConnection.RETRY_MODE.NO_RETRY_AND_SHOW_DIALOG, true, false)]
	[InlineData(ApiConnection.RETRY_MODE.NO_RETRY_AND_THRU, false, false)]
	public void ErrorAnswerActsByRetryMode(ApiConnection.RETRY_MODE mode, bool dialog, bool toTop)
	{
		using var app = new TestApp();
		MainScene.Build();
		Resources.Register("prefab/activity_main", new GameObject("activity_main", typeof(RectTransform), typeof(Canvas)));
		Resources.Register("prefab/activity_campaign", new GameObject("activity_campaign", typeof(RectTransform), typeof(Canvas)));
		LinkManager.instance.execActivity(LinkManager.Scene.CAMPAIGN);
		using (var con = new ApiConnectionBase("user/hash_key", "POST", new Dictionary<string, string> { { "uuid", "nobody" } }, "", mode)) {
			Assert.True(TestApp.Run(() => !con.keepWaiting, 600), MainScene.Log);
			Assert.True(con.IsError());
			Assert.Equal(404, con.GetErrorCode());
			Assert.Equal("データが見つかりません", con.GetErrorTitle());
			Assert.Equal("ユーザーが見つかりませんでした", con.GetErrorMessage());
		}
		TestApp.Run(() => false, 30);
		Assert.Equal(dialog, MainScene.DialogShown);
		if (dialog) {
			Assert.Equal("データが見つかりません\n\nユーザーが見つかりませんでした\n[エラーコード:404]", MainScene.DialogText());
			MainScene.Press("DialogOk", "Button");
			Assert.False(MainScene.DialogShown);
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
		MainScene.Build();
		PlayerPrefs.SetString("uuid", "later-device");
		using (var con = new UserHashKeyRetry()) {
			Assert.False(TestApp.Run(() => !con.keepWaiting, 120), MainScene.Log);	// errors, sent again, no dialog
			Assert.False(MainScene.DialogShown);
			using (var reg = new UserRegisterConnection()) {		// the device becomes known to the server
				Assert.True(TestApp.Run(() => !reg.keepWaiting && !con.keepWaiting, 600), MainScene.Log);
			}
			Assert.Matches("^[0-9a-f]{32}$", con.GetJsonData().GetString("hash_key"));
		}
	}

	[Fact]
	public void NoServerEndsInAnErrorDialog()
	{
		using var app = new TestApp();
		MainScene.Build();
		app.Api.Dispose();
		using (var con = new UserConnection()) {
			Assert.True(TestApp.Run(() => !con.keepWaiting, 600), MainScene.Log);
			Assert.True(con.IsError());
			Assert.Null(con.res);
		}
		Assert.True(MainScene.DialogShown);
		Assert.EndsWith("[エラーコード:0]", MainScene.DialogText());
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
		MainScene.Build();
		using var raw = new RawServer(n => n == 1
			? "<br />\n<b>Notice</b>: x<br />\n</html>{\"status\":\"success\",\"data\":{\"point\":12}}"
			: "<pre class='xdebug'>warning</pre>{\"status\":\"error\",\"response_code\":503,\"error_title\":\"T\",\"error_message\":\"M\"}");
		using (var con = new AccountPointConnection()) {
			Assert.True(TestApp.Run(() => !con.keepWaiting, 600), MainScene.Log);
			Assert.False(con.IsError());
			Assert.Equal(12, con.res.point);
		}
		using (var con = new UserConnection()) {		// an error after markup: its code and dialog
			Assert.True(TestApp.Run(() => !con.keepWaiting, 600), MainScene.Log);
			Assert.Equal(503, con.GetErrorCode());
			Assert.Equal("M", con.GetErrorMessage());
		}
		Assert.Equal("T\n\nM\n[エラーコード:503]", MainScene.DialogText());
		MainScene.Press("DialogOk", "Button");
		using (var con = new ApiConnectionBase("user", "GET", null, "", ApiConnection.RETRY_MODE.NO_RETRY_AND_SHOW_DIALOG)) {
			Assert.True(TestApp.Run(() => !con.keepWaiting, 600), MainScene.Log);		// direct call: an error page is an error, no dialog
			Assert.True(con.IsError());
			Assert.Equal(0, con.GetErrorCode());
		}
		Assert.False(MainScene.DialogShown);
	}

	[Fact]
	public void UnansweredRequestTimesOutIntoItsDialogAndOkSendsAgain()
	{
		using var app = new TestApp();
		MainScene.Build();
		using var raw = new RawServer(n => n == 1 ? null : "{\"status\":\"success\",\"data\":{\"point\":3}}");
		using (var con = new AccountPointConnection()) {
			Assert.False(EngineHost.RunUntil(() => MainScene.DialogShown, 20, 1f));	// 20 s: still waiting
			Assert.True(EngineHost.RunUntil(() => MainScene.DialogShown, 100, 1f), MainScene.Log);
			Assert.Equal("通信エラーが発生しました\n\nしばらく経ってからお試し頂くか\nアプリを再起動してください。\n[エラーコード:-100]", MainScene.DialogText());
			Assert.True(con.keepWaiting);
			MainScene.Press("DialogOk", "Button");
			Assert.True(TestApp.Run(() => !con.keepWaiting, 600), MainScene.Log);
			Assert.Equal(2, raw.Requests);
			Assert.Equal(3, con.res.point);
		}
	}
}
