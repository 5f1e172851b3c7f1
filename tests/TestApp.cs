// Shared scaffolding of the job tests: a clean start (engine stand-in, PlayerPrefs, the app's statics), a fresh API
// stand-in on a free loopback port (UNITY_WWW_BASE points every request at it), the objects the app looks up for the
// network (System/NetworkObject_Api, System/NetworkObject_Image with NetworkRequest) and Main Camera/Canvas/Top;
// object trees and prefabs from short specs, frame stepping, taps, the system dialog and direct API calls.
// The Main scene's fixed objects are in Scene.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class TestApp : IDisposable
{
	public readonly ApiServerStandIn.ApiServer Api;
	/// <summary>Errors and exceptions the app logged (each of which makes GaltaZa quit the app).</summary>
	public static readonly List<string> Errors = new List<string>();
	public static string Log => string.Join("\n", Errors);
	static GameObject prefabs;

	/// <summary>A fresh start; dataDir: the API stand-in's data (default: its own Data folder).</summary>
	public TestApp(string dataDir = null)
	{
		// per process: suites running at once must not read each other's PlayerPrefs file on a restart
		Environment.SetEnvironmentVariable("UNITY_DATA_PATH", Path.Combine(Path.GetTempPath(), "MagazinePocketTests-" + Environment.ProcessId));
		EngineHost.Reset();
		PlayerPrefs.DeleteAll();
		Api = dataDir == null ? ApiServerStandIn.ApiServer.Start() : ApiServerStandIn.ApiServer.Start(0, dataDir);
		Environment.SetEnvironmentVariable("UNITY_WWW_BASE", Api.BaseUrl);
		Restart();
	}

	/// <summary>The app started again (what it saved and the server's state are kept): a clean engine and statics.</summary>
	public void Restart()
	{
		EngineHost.Reset();
		Errors.Clear();
		Application.logMessageReceived += (text, stack, type) => {
			if (type == LogType.Error || type == LogType.Exception) Errors.Add(text + "\n" + stack);
		};
		Node("System/NetworkObject_Api").AddComponent<NetworkRequest>();
		Node("System/NetworkObject_Image").AddComponent<NetworkRequest>();
		Node("Main Camera/Canvas").GetComponent<RectTransform>().sizeDelta = new Vector2(1080, 1920);
		Node("Main Camera/Canvas/Top").GetComponent<RectTransform>().sizeDelta = new Vector2(1080, 1920);
		ResetStatics();
		prefabs = new GameObject("TestPrefabs");
		prefabs.SetActive(false);
	}

	// ---- the app's static state as a fresh start has it ----
	static List<(FieldInfo field, object value)> fresh;

	/// <summary>Puts every changeable static field of the project's classes and the library stand-ins back to the value it
	/// had before the first test (collections as fresh copies), empties the stand-ins' call records, and points
	/// Constant.Static at this start's canvas.</summary>
	static void ResetStatics()
	{
		var app = typeof(NetworkRequest).Assembly;
		var plugins = typeof(GoogleAnalyticsV3).Assembly;
		fresh ??= new[] { app, plugins }.SelectMany(a => a.GetTypes())
			.Where(t => !t.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute)) && !t.ContainsGenericParameters && t != typeof(Constant.Static))
			.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			.Where(f => !f.IsLiteral && (!f.IsInitOnly || f.DeclaringType.Assembly == plugins && f.GetValue(null) is IList))
			.Select(f => (f, f.GetValue(null))).ToList();
		foreach (var (f, v) in fresh) {
			if (f.IsInitOnly) ((IList)v).Clear();
			else f.SetValue(null, v is Array a ? a.Clone() : v is ICollection ? Activator.CreateInstance(v.GetType(), v) : v);
		}
		Constant.Static.RtrsCanvas = Node("Main Camera/Canvas").GetComponent<RectTransform>();
		Constant.Static.RtrsCanvasTop = Node("Main Camera/Canvas/Top").GetComponent<RectTransform>();
	}

	// ---- objects ----
	/// <summary>The object at a path ("A/B/C", from the scene's root), made where missing, each with a RectTransform.</summary>
	public static GameObject Node(string path)
	{
		Transform parent = null;
		foreach (string name in path.TrimStart('/').Split('/')) {
			Transform found = parent == null ? GameObject.Find("/" + name)?.transform : parent.Find(name);
			if (found == null) {
				found = new GameObject(name, typeof(RectTransform)).transform;
				if (parent != null) found.SetParent(parent, false);
			}
			parent = found;
		}
		return parent.gameObject;
	}

	public static T Add<T>(string path) where T : Component => Node(path).AddComponent<T>();

	/// <summary>Fills the tree under root from specs "child/path:Type,Type" ("" or ":Type" is the root itself; a path ending
	/// in '!' is made inactive). A Text right under an InputField becomes its textComponent. Returns root.</summary>
	public static GameObject Tree(GameObject root, params string[] specs)
	{
		foreach (string spec in specs) {
			string[] bits = spec.Split(':');
			var node = root.transform;
			string path = bits[0].TrimEnd('!');
			if (path != "")
				foreach (string name in path.Split('/')) {
					var next = node.Find(name);
					if (next == null) { next = new GameObject(name, typeof(RectTransform)).transform; next.SetParent(node, false); }
					node = next;
				}
			if (bits[0].EndsWith("!")) node.gameObject.SetActive(false);
			if (bits.Length > 1)
				foreach (string t in bits[1].Split(','))
					if (node.GetComponent(TypeOf(t)) == null) node.gameObject.AddComponent(TypeOf(t));
			var field = node.parent?.GetComponent<InputField>();
			if (field != null && node.GetComponent<Text>() != null) field.textComponent = node.GetComponent<Text>();
		}
		return root;
	}

	/// <summary>A prefab for the project's Resources.Load(path) (kept under an inactive holder, so nothing in it wakes).</summary>
	public static GameObject Prefab(string path, params string[] specs)
	{
		var root = new GameObject(path.Substring(path.LastIndexOf('/') + 1), typeof(RectTransform));
		root.transform.SetParent(prefabs.transform, false);
		Resources.Register(path, Tree(root, specs));
		return root;
	}

	public static GameObject Size(GameObject g, float w, float h) { g.GetComponent<RectTransform>().sizeDelta = new Vector2(w, h); return g; }

	static readonly Dictionary<string, Type> types = new[] { typeof(GameObject), typeof(Text), typeof(NetworkRequest), typeof(GoogleAnalyticsV3) }
		.SelectMany(a => a.Assembly.GetTypes()).Where(t => typeof(Component).IsAssignableFrom(t))
		.GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First());
	static Type TypeOf(string name) => types[name];

	public static string Text(Transform t, string path) => t.Find(path).GetComponent<Text>().text;

	// ---- frames ----
	/// <summary>Steps frames until done() holds (HTTP answers come in real time); false past the limit.</summary>
	public static bool Run(Func<bool> done, int maxFrames = 3000) => EngineHost.RunUntil(done, maxFrames);

	/// <summary>Runs one of the app's coroutines to its end on a host object.</summary>
	public static void Run(IEnumerator routine, int maxFrames = 3000)
	{
		bool finished = false;
		Node("TestHost").AddComponent<Runner>().StartCoroutine(Wrap(routine, () => finished = true));
		Assert.True(Run(() => finished, maxFrames), "the coroutine did not end");
	}

	static IEnumerator Wrap(IEnumerator routine, Action end) { yield return routine; end(); }

	public sealed class Runner : MonoBehaviour { }

	/// <summary>Lets simulated time pass.</summary>
	public static void Wait(float seconds) { float end = Time.time + seconds; Run(() => Time.time >= end, (int)(seconds * 60) + 60); }

	/// <summary>A button tap through its wired listeners once the double-click guard (0.4 s) has passed; then lets what it opens finish showing.</summary>
	public static void Tap(Transform button) { Wait(0.5f); button.GetComponent<Button>().onClick.Invoke(); Wait(0.3f); }

	// ---- the system dialog ----
	const string DialogPath = "SystemDialog/Border/Body/ScrollView/ScrollContent/Dialog";

	/// <summary>The text of the system dialog of a kind ("Ok", "Confirm", "3Button") shown now, or null.</summary>
	public static string Dialog(string kind = "Ok")
	{
		var d = Constant.Static.RtrsCanvasTop.Find(DialogPath + kind);
		return d != null && (d.gameObject.activeInHierarchy || SystemDialog.IsShow() && d.gameObject.activeSelf) ? Text(d, "Layout/Title/Text") : null;
	}

	/// <summary>Presses a button of the dialog shown now ("Button", "ButtonYes", "ButtonNo", "Button1".."Button3") and lets it close.</summary>
	public static void Press(string button)
	{
		var b = Constant.Static.RtrsCanvasTop.Find(DialogPath + (button == "Button" ? "Ok/Layout/Button" : button.StartsWith("ButtonY") || button.StartsWith("ButtonN")
			? "Confirm/Layout/ButtonGroup/" + button : "3Button/Layout/" + button));
		Assert.True(b != null, "no dialog button " + button);
		Tap(b);
	}

	/// <summary>Waits until the system dialog of a kind shows text starting so, and returns it.</summary>
	public static string Await(string kind, string start, int frames = 600)
	{
		Assert.True(Run(() => Dialog(kind)?.StartsWith(start) == true, frames), "dialog " + kind + ": " + Dialog(kind) + " / " + Dialog(kind == "Ok" ? "Confirm" : "Ok"));
		Wait(0.3f);
		return Dialog(kind);
	}

	// ---- the API stand-in, called by the test itself ----
	/// <summary>A GET (no form) or form POST to /v1/path; the answer's JSON.</summary>
	public LitJson.JsonData Call(string path, params string[] form)
	{
		using var http = new HttpClient();
		var fields = Enumerable.Range(0, form.Length / 2).ToDictionary(i => form[2 * i], i => form[2 * i + 1]);
		return LitJson.JsonMapper.ToObject(form.Length == 0 ? http.GetStringAsync(Api.BaseUrl + "/v1/" + path).Result
			: http.PostAsync(Api.BaseUrl + "/v1/" + path, new FormUrlEncodedContent(fields)).Result.Content.ReadAsStringAsync().Result);
	}

	/// <summary>The user's point balance as the API stand-in answers it.</summary>
	public int Points(int userId = 1) => (int)Call("account/point?user_id=" + userId)["data"]["point"];

	/// <summary>The demo user (id 1, its device and hash key) or another one.</summary>
	public static void User(int id = 1) { UserManager.setUserID(id); UserManager.setHashKey("demo-hash-key"); PlayerPrefs.SetString("uuid", "demo-uuid"); }

	public void Dispose()
	{
		EngineHost.Reset();
		Api.Dispose();
		Environment.SetEnvironmentVariable("UNITY_WWW_BASE", null);
	}
}
