// Stand-in for Unity's AndroidJavaClass/AndroidJavaObject (no Android device here): each Java class member the scripts
// call answers plainly from this machine (version from UNITY_APP_VERSION, locale/time zone/OS/storage from .NET);
// no push registration; clipboard, brightness and rotation lock are kept in memory. An unknown member throws, naming it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		// Stand-in-only: what the app set on the "device" (clipboard, brightness, rotation lock).
		public static readonly Dictionary<string, object> DeviceState = new Dictionary<string, object>();

		static AndroidJavaObject Obj(string cls, object value = null) => new AndroidJavaObject(cls) { value = value };
		static string Locale => CultureInfo.CurrentCulture.Name.Length > 0 ? CultureInfo.CurrentCulture.Name.Replace('-', '_') : "en_US";

		static readonly Dictionary<string, Func<object, object[], object>> answers = new Dictionary<string, Func<object, object[], object>>
		{
			["com.unity3d.player.UnityPlayer.currentActivity"] = (o, a) => Obj("android.app.Activity"),
			["android.app.Activity.getApplicationContext"] = (o, a) => Obj("android.content.Context"),
			["android.app.Activity.getIntent"] = (o, a) => Obj("android.content.Intent"),
			["android.content.Intent.hasExtra"] = (o, a) => false,
			["android.content.Intent.getStringExtra"] = (o, a) => null,
			["android.content.Context.getPackageName"] = (o, a) => "jp.co.eltevio.android.magazinepocket",
			["android.content.Context.getPackageManager"] = (o, a) => Obj("android.content.pm.PackageManager"),
			["android.content.Context.getResources"] = (o, a) => Obj("android.content.res.Resources"),
			["android.content.Context.getFilesDir"] = (o, a) => Obj("java.io.File", Application.persistentDataPath),
			["android.content.Context.getCacheDir"] = (o, a) => Obj("java.io.File", Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "cache")).FullName),
			["java.io.File.getCanonicalPath"] = (o, a) => o,
			["android.content.pm.PackageManager.GET_META_DATA"] = (o, a) => 128,
			["android.content.pm.PackageManager.getPackageInfo"] = (o, a) => Obj("android.content.pm.PackageInfo"),
			["android.content.pm.PackageInfo.versionName"] = (o, a) => Application.version,
			["android.content.pm.PackageInfo.versionCode"] = (o, a) => 1,
			["android.content.res.Resources.getConfiguration"] = (o, a) => Obj("android.content.res.Configuration"),
			["android.content.res.Configuration.smallestScreenWidthDp"] = (o, a) => (int)(Math.Min(Screen.width, Screen.height) * 160f / Screen.dpi),
			["android.content.res.Resources.getDisplayMetrics"] = (o, a) => Obj("android.util.DisplayMetrics"),
			["android.util.DisplayMetrics.density"] = (o, a) => Screen.dpi / 160f,
			["android.os.Build.MANUFACTURER"] = (o, a) => "unknown",
			["android.os.Build.MODEL"] = (o, a) => Environment.MachineName,
			["android.os.Build$VERSION.RELEASE"] = (o, a) => Environment.OSVersion.Version.ToString(),
			["android.os.Build$VERSION.SDK_INT"] = (o, a) => Environment.OSVersion.Version.Major,
			["java.util.Locale.getDefault"] = (o, a) => Obj("java.util.Locale", Locale),
			["java.util.Locale.toString"] = (o, a) => o,
			["android.text.format.Time.getCurrentTimezone"] = (o, a) => TimeZoneInfo.Local.Id,
			["java.util.UUID.randomUUID"] = (o, a) => Obj("java.util.UUID", Guid.NewGuid().ToString()),
			["java.util.UUID.toString"] = (o, a) => o,
			["com.bradefen.util.MainActivity.EnableRotateLockMan"] = (o, a) => DeviceState["rotateLock"] = a[0],
			["com.bradefen.util.Util.CopyToClipboard"] = (o, a) => DeviceState["clipboard"] = a[0],
			["com.bradefen.util.Util.SetBrightness"] = (o, a) => DeviceState["brightness"] = a[0],
			["com.bradefen.util.Util.getStatusBarHeight"] = (o, a) => 0,
			["com.bradefen.util.Util.getNavigationBarHeight"] = (o, a) => 0,
			["com.bradefen.util.Util.getDeviceInfo"] = (o, a) => RuntimeInformation.OSDescription,
			["com.bradefen.util.Util.GetAvailableStorageSize"] = (o, a) => new DriveInfo(Path.GetPathRoot(Path.GetFullPath(Application.persistentDataPath))).AvailableFreeSpace,
			["jp.bradefen.GCM.GCMMain.checkPlayServices"] = (o, a) => "false",
			// No push registration here: the callback object is told the registration id is empty.
			["jp.bradefen.GCM.GCMMain.registerInBackground"] = (o, a) => { GameObject.Find((string)a[1])?.SendMessage((string)a[2], ""); return null; },
			["jp.bradefen.GCM.Pnote.init"] = (o, a) => null,
			["jp.bradefen.GCM.Pnote.sendMessageCounter"] = (o, a) => null,
			["com.bradefen.downloader.DownloaderService.Start"] = (o, a) => null,
		};

		readonly string className;
		object value;
		public AndroidJavaObject(string className, params object[] args) { this.className = className; }

		object Answer(string member, object[] args)
		{
			if (!answers.TryGetValue(className + "." + member, out var f))
				throw new AndroidJavaException("java.lang.NoSuchMethodError: no stand-in for " + className + "." + member);
			return f(value, args);
		}
		public T Call<T>(string methodName, params object[] args) => (T)Answer(methodName, args);
		public T CallStatic<T>(string methodName, params object[] args) => (T)Answer(methodName, args);
		public void CallStatic(string methodName, params object[] args) => Answer(methodName, args);
		public T Get<T>(string fieldName) => (T)Answer(fieldName, null);
		public T GetStatic<T>(string fieldName) => (T)Answer(fieldName, null);
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}

	public sealed class AndroidJavaException : Exception
	{
		public AndroidJavaException(string message) : base(message) { }
	}
}
