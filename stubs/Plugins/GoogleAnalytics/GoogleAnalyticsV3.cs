// Stand-in for the Google Analytics plugin for Unity (GoogleAnalyticsV3 and its hit builders; analytics
// service not available here): the component keeps its settings, nothing is sent; each hit is recorded as
// text in GoogleAnalyticsV3.Hits, e.g. "screen name=Top cd1=nonmember" or "event category=A action=B label=C".
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class GoogleAnalyticsV3 : MonoBehaviour
{
	public static GoogleAnalyticsV3 instance { get; private set; }
	public static readonly List<string> Hits = new List<string>();

	public string bundleIdentifier;
	public string bundleVersion;
	public string androidTrackingCode;
	public string IOSTrackingCode;
	public string otherTrackingCode;
	public int dispatchPeriod;

	void Awake() { instance = this; }

	void OnDestroy() { if (instance == this) instance = null; }

	public void LogScreen(string screenName) { LogScreen(new AppViewHitBuilder().SetScreenName(screenName)); }
	public void LogScreen(AppViewHitBuilder builder) { Hits.Add("screen" + builder.Text()); }
	public void LogEvent(EventHitBuilder builder) { Hits.Add("event" + builder.Text()); }
}

public class HitBuilder<T> where T : HitBuilder<T>
{
	readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

	protected T Set(string name, string value)
	{
		fields.Add(new KeyValuePair<string, string>(name, value));
		return (T)this;
	}

	public T SetCustomDimension(int index, string value) { return Set("cd" + index, value); }

	internal string Text()
	{
		var sb = new StringBuilder();
		foreach (var field in fields) sb.Append(' ').Append(field.Key).Append('=').Append(field.Value);
		return sb.ToString();
	}
}

public class AppViewHitBuilder : HitBuilder<AppViewHitBuilder>
{
	public AppViewHitBuilder SetScreenName(string screenName) { return Set("name", screenName); }
}

public class EventHitBuilder : HitBuilder<EventHitBuilder>
{
	public EventHitBuilder SetEventCategory(string category) { return Set("category", category); }
	public EventHitBuilder SetEventAction(string action) { return Set("action", action); }
	public EventHitBuilder SetEventLabel(string label) { return Set("label", label); }
}
