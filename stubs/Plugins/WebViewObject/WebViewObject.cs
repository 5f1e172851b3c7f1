// Stand-in for the unity-webview plugin's WebViewObject (no web view here): nothing is shown; it keeps the
// URLs it was told to load (LoadedUrls, with a back/forward history) and reports each page finished at once.
// WriteImageToGallary saves nothing (no device gallery here); EvaluateJS runs nothing.
// Test-only: NeverFinishes (set on a test-made view) makes its pages never finish, as a page that hangs.
using System;
using System.Collections.Generic;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
	public readonly List<string> LoadedUrls = new List<string>();
	public bool Visible { get; private set; }
	public bool NeverFinishes;

	Action<string> callback;
	readonly List<string> history = new List<string>();
	int current = -1;
	bool pageFinished;

	public void Init(Action<string> cb, bool httpError = false, bool webView = false) { callback = cb; }

	public void LoadURL(string url)
	{
		LoadedUrls.Add(url);
		history.RemoveRange(current + 1, history.Count - current - 1);
		history.Add(url);
		current = history.Count - 1;
		pageFinished = !NeverFinishes;
	}

	public bool IsPageFinished() { return pageFinished; }
	public bool CanGoBack() { return current > 0; }
	public bool CanGoForward() { return current < history.Count - 1; }
	public void GoBack() { if (CanGoBack()) current--; }
	public void GoForward() { if (CanGoForward()) current++; }

	public void SetVisibility(bool visible) { Visible = visible; }
	public void SetCenterPositionWithScale(Vector2 center, Vector2 scale) { }
	public void SetHardwareAccelerated(bool accelerated) { }
	public void SetApplicationPause(bool paused) { }
	public void EvaluateJS(string js) { }

	public static void WriteImageToGallary(string path, byte[] image) { }
}
