// Stand-in for Unity's Application, PlayerPrefs, Screen, Input and settings (engine not available here):
// answers from this machine; PlayerPrefs live in a file under persistentDataPath; Quit and OpenURL are recorded for the host.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public enum RuntimePlatform { Android = 11 }
	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
	public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }
	public enum DeviceOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4 }
	public enum TouchPhase { Began = 0, Ended = 3, Canceled = 4 }
	public enum KeyCode { None = 0, Escape = 27 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		internal static void ClearLogHandlers() => logMessageReceived = null;
		internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);

		// Stand-in-only: every URL the app asked to open (nothing is opened).
		public static readonly List<string> OpenedUrls = new List<string>();
		public static void OpenURL(string url) => OpenedUrls.Add(url);
		public static void Quit() => EngineHost.QuitRequested = true;

		public static string persistentDataPath
		{
			get
			{
				var dir = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
				if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Path.GetTempPath(), "MagazinePocket");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}
		public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
		public static RuntimePlatform platform => RuntimePlatform.Android;
		public static string version => Environment.GetEnvironmentVariable("UNITY_APP_VERSION") ?? "1.0.0";
		public static bool genuine => false;
		public static int targetFrameRate { get; set; } = -1;
	}

	// Kept as "key<TAB>kind<TAB>value" lines in a file under persistentDataPath, loaded on first use.
	public static class PlayerPrefs
	{
		internal static Dictionary<string, object> values;
		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
		static Dictionary<string, object> Values
		{
			get
			{
				if (values != null) return values;
				values = new Dictionary<string, object>();
				if (File.Exists(FilePath))
					foreach (var line in File.ReadAllLines(FilePath))
					{
						var p = line.Split('\t');
						if (p.Length != 3) continue;
						var text = Uri.UnescapeDataString(p[2]);
						values[Uri.UnescapeDataString(p[0])] = p[1] == "i" ? int.Parse(text, CultureInfo.InvariantCulture)
							: p[1] == "f" ? float.Parse(text, CultureInfo.InvariantCulture) : (object)text;
					}
				return values;
			}
		}
		public static void Save() => File.WriteAllLines(FilePath, Values.Select(kv =>
			Uri.EscapeDataString(kv.Key) + "\t" + (kv.Value is int ? "i" : kv.Value is float ? "f" : "s") + "\t"
			+ Uri.EscapeDataString(Convert.ToString(kv.Value, CultureInfo.InvariantCulture))));

		public static void SetInt(string key, int value) { Values[key] = value; Save(); }
		public static void SetFloat(string key, float value) { Values[key] = value; Save(); }
		public static void SetString(string key, string value) { Values[key] = value ?? ""; Save(); }
		public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
		public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
		public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
		public static void DeleteAll() { Values.Clear(); Save(); }
	}

	public static class Screen
	{
		public static int width => 1080;
		public static int height => 1920;
		public static float dpi => 480f;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
		public static bool autorotateToPortrait { get; set; } = true;
		public static bool autorotateToPortraitUpsideDown { get; set; } = true;
		public static bool autorotateToLandscapeLeft { get; set; } = true;
		public static bool autorotateToLandscapeRight { get; set; } = true;
		public static int sleepTimeout { get; set; } = -2;
	}

	public static class QualitySettings { public static int vSyncCount { get; set; } = 1; }

	public struct Touch
	{
		public Vector2 position { get; }
		public TouchPhase phase { get; }
	}

	// No touch screen or mouse here; keys are pressed by the host (EngineHost.PressKey) for the next frame.
	public static class Input
	{
		internal static readonly HashSet<KeyCode> pending = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
		public static bool GetMouseButton(int button) => false;
		public static bool GetMouseButtonUp(int button) => false;
		public static void ResetInputAxes() => down.Clear();
		public static DeviceOrientation deviceOrientation => DeviceOrientation.Portrait;
		public static bool multiTouchEnabled { get; set; } = true;
		public static int touchCount => 0;
		public static Touch[] touches => new Touch[0];
	}

	public class TouchScreenKeyboard
	{
		public static bool hideInput { get; set; }
	}
}
