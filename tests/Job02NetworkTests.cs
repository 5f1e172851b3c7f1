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
	public static void Build()
	{
		ResetStatics();
		Node("/GAv3").AddComponent<GoogleAnalyticsV3>();
		var cam = Node("/Main Camera");
		cam.AddComponent<Camera>();
		cam.AddComponent<GaltaZa>();
		Node("/Main Camera/Canvas").AddComponent<Canvas>();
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

		var system = Node("/System");
		system.AddComponent<LinkManager>();
		system.AddComponent<TutorialManager>();
		system.AddComponent<CALLEVEL.GAManager>();
		system.AddComponent<PopupManager>();
	}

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
	static bool DOTweenBusy() => DG.Tweening.DOTween.IsTweening(Find("../../..").GetComponent<RectTransform>());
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
			Assert.True(TestApp.Run(() => !con.keepWaiting, 600));
			Assert.False(con.IsError());
			Assert.Equal(540, con.res.point);
			Assert.Equal(500, con.res.paidPoint);
		}
		Assert.False(EngineHost.QuitRequested);
	}
}
