// Shared scaffolding of the job tests: a clean engine stand-in, a fresh API stand-in on a free
// loopback port (UNITY_WWW_BASE points every request at it), and the objects the app looks up
// for the network (System/NetworkObject_Api, System/NetworkObject_Image with NetworkRequest).
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class TestApp : IDisposable
{
	public readonly ApiServerStandIn.ApiServer Api;

	public TestApp()
	{
		Environment.SetEnvironmentVariable("UNITY_DATA_PATH", Path.Combine(Path.GetTempPath(), "MagazinePocketTests"));
		EngineHost.Reset();
		PlayerPrefs.DeleteAll();
		Api = ApiServerStandIn.ApiServer.Start();
		Environment.SetEnvironmentVariable("UNITY_WWW_BASE", Api.BaseUrl);
		Node("System/NetworkObject_Api").AddComponent<NetworkRequest>();
		Node("System/NetworkObject_Image").AddComponent<NetworkRequest>();
	}

	/// <summary>The object at a path ("A/B/C"), made where missing; the last one gets the component T.</summary>
	public static GameObject Node(string path)
	{
		Transform parent = null;
		foreach (string name in path.Split('/')) {
			Transform found = parent == null ? GameObject.Find("/" + name)?.transform : parent.Find(name);
			if (found == null) {
				var go = new GameObject(name);
				if (parent != null) go.transform.SetParent(parent, false);
				found = go.transform;
			}
			parent = found;
		}
		return parent.gameObject;
	}

	public static T Add<T>(string path) where T : Component => Node(path).AddComponent<T>();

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

	public void Dispose()
	{
		EngineHost.Reset();
		Api.Dispose();
		Environment.SetEnvironmentVariable("UNITY_WWW_BASE", null);
	}
}
