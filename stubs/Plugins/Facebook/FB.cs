// Stand-in for the Facebook SDK for Unity (Facebook.Unity; sign-in and sharing not available here): Init
// completes at once, nobody is ever signed in, a log-in answers the error "not signed in" and a share answers
// cancelled. Every call is recorded in FB.Calls.
using System;
using System.Collections.Generic;
using LitJson;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum ShareDialogMode { FEED }

	public interface IResult
	{
		string Error { get; }
		IDictionary<string, object> ResultDictionary { get; }
		bool Cancelled { get; }
	}
	public interface ILoginResult : IResult { }
	public interface IShareResult : IResult { }

	class Result : ILoginResult, IShareResult
	{
		public string Error { get; set; }
		public IDictionary<string, object> ResultDictionary { get; } = new Dictionary<string, object>();
		public bool Cancelled { get; set; }
	}

	public static class FB
	{
		public static readonly List<string> Calls = new List<string>();
		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return false; } }

		public static class Mobile
		{
			public static ShareDialogMode ShareDialogMode { get; set; }
		}

		public static void Init(string appId, bool cookie, bool logging, bool status, bool xfbml, bool frictionlessRequests,
			string authResponse, string javascriptSDKLocale, HideUnityDelegate onHideUnity, InitDelegate onInitComplete)
		{
			Calls.Add("Init " + appId);
			IsInitialized = true;
			if (onInitComplete != null) onInitComplete();
		}

		public static void ActivateApp() { Calls.Add("ActivateApp"); }
		public static void LogOut() { Calls.Add("LogOut"); }

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			Calls.Add("LogInWithReadPermissions " + string.Join(",", permissions ?? new string[0]));
			var result = new Result { Error = "not signed in" };
			result.ResultDictionary["error"] = result.Error;
			if (callback != null) callback(result);
		}

		public static void ShareLink(Uri contentURL, string contentTitle, string contentDescription, Uri photoURL, FacebookDelegate<IShareResult> callback)
		{
			Calls.Add("ShareLink " + contentURL);
			var result = new Result { Cancelled = true };
			result.ResultDictionary["cancelled"] = true;
			if (callback != null) callback(result);
		}
	}

	public static class Utilities
	{
		public static string ToJson(IDictionary<string, object> dictionary)
		{
			return ToData(dictionary).ToJson();
		}

		static JsonData ToData(object value)
		{
			if (value == null) return null;
			if (value is bool b) return b;
			if (value is int i) return i;
			if (value is long l) return l;
			if (value is double d) return d;
			if (value is IDictionary<string, object> dict)
			{
				var obj = new JsonData(JsonType.Object);
				foreach (var pair in dict) obj[pair.Key] = ToData(pair.Value);
				return obj;
			}
			return value.ToString();
		}
	}
}
