// The start: does the host's part of starting the app, as Unity does with the Boot scene.
// It sets the stand-ins' settings, creates the Boot object with the project's Boot component
// (Awake now, Start on the first frame) and steps the frame loop until Application.Quit or a frame limit.
using System;
using UnityEngine;

static class Program
{
	static int Main(string[] args)
	{
		int frames = args.Length > 0 ? int.Parse(args[0]) : 600;
		if (Environment.GetEnvironmentVariable("UNITY_WWW_BASE") == null)
			Console.Error.WriteLine("UNITY_WWW_BASE is not set: requests go where the scripts say (no network here).");
		new GameObject("Boot").AddComponent<Boot>();
		bool quit = EngineHost.RunUntil(() => EngineHost.QuitRequested, frames);
		Console.WriteLine(quit ? $"The app quit after {Time.frameCount} frames." : $"Stopped after {frames} frames.");
		return 0;
	}
}
