// Job 26 (crash trace): GaltaZa's log hook, joined by its Awake on the Main Camera. An error or exception logged while
// running posts log/trace (type, message, stack and LinkManager's scene trace) for a registered user, then quits the app.
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class Job26CrashTraceTests
{
	public sealed class Faulty : MonoBehaviour
	{
		void Update() { throw new InvalidOperationException("broken cell"); }
	}

	static TestApp Start(int userId)
	{
		var app = new TestApp();
		Scene.Build();
		UserManager.setUserID(userId);
		UserManager.setHashKey("demo-hash-key");
		EngineHost.Step();
		return app;
	}

	static string Decoded(string log) => Uri.UnescapeDataString(log.Replace('+', ' '));

	static bool Posted(TestApp app) => TestApp.Run(() => app.Api.Logs.Any(l => l.StartsWith("log/trace")), 300);

	[Fact]
	public void ExceptionWhileRunningPostsTraceThenQuits()
	{
		using var app = Start(1);
		TestApp.Add<Faulty>("Broken");
		EngineHost.Step();
		Assert.True(EngineHost.QuitRequested);
		UnityEngine.Object.DestroyImmediate(GameObject.Find("Broken"));   // the app has quit: the broken part runs no more
		Assert.True(Posted(app));
		string log = Decoded(app.Api.Logs.Single());
		Assert.StartsWith("log/trace user=1 trace_data=[Exception Error]\nException, InvalidOperationException: broken cell, ", log);
		Assert.Contains("Faulty.Update", log);
	}

	[Theory]
	[InlineData(1, LogType.Error, "boom", true, true)]
	[InlineData(0, LogType.Error, "boom", false, true)]                      // no user yet: nothing to post, still quits
	[InlineData(1, LogType.Error, "Stale touch detected!", true, false)]     // posted, but the app goes on
	[InlineData(1, LogType.Warning, "careful", false, false)]
	[InlineData(1, LogType.Log, "hello", false, false)]
	public void LogHookPostsAndQuitsByTypeAndUser(int userId, LogType type, string text, bool posts, bool quits)
	{
		using var app = Start(userId);
		if (type == LogType.Error) Debug.LogError(text);
		else if (type == LogType.Warning) Debug.LogWarning(text);
		else Debug.Log(text);
		Assert.Equal(quits, EngineHost.QuitRequested);
		Assert.Equal(posts, Posted(app) && Decoded(app.Api.Logs.Single()).Contains("Error, " + text + ", "));
	}
}
