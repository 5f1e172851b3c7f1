// Job 26 (crash trace): GaltaZa's log hook, joined by its Awake on the Main Camera. An error or exception logged
// while running posts log/trace (the trace of the scenes opened) for a registered user, then quits the app.
using System.Linq;
using UnityEngine;
using Xunit;

public class Job26CrashTraceTests
{
	[Fact]
	public void ErrorWhileRunningPostsTraceThenQuits()
	{
		using var app = new TestApp();
		MainScene.Build();
		UserManager.setUserID(1);
		UserManager.setHashKey("demo-hash-key");
		EngineHost.Step();
		Debug.LogError("boom");
		Assert.True(EngineHost.QuitRequested);
		Assert.True(TestApp.Run(() => app.Api.Logs.Any(l => l.StartsWith("log/trace")), 300));
		System.Console.WriteLine(string.Join("\n", app.Api.Logs));
	}
}
