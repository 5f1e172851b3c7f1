using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// ラウンジのWebビューとのやり取り
/// </summary>
public static class WebviewMessageManager
{
	/// <summary>
	/// Webページから届いたメッセージを振り分けます
	/// リンク（magazinepocket://、http(s)://、先頭#のアプリ内リンク）はLinkManagerで開きます
	/// </summary>
	/// <param name="_Message">Webページからのメッセージ</param>
	/// <param name="_EventId">表示中のイベントID</param>
	public static IEnumerator MessageCommandAllocation(string _Message, int _EventId)
	{
		if (string.IsNullOrEmpty(_Message))
		{
			yield break;
		}

		string _Url = _Message.StartsWith("#") ? _Message.Substring(1) : _Message;
		Uri _Uri;
		if (Uri.TryCreate(_Url, UriKind.Absolute, out _Uri))
		{
			LinkManager.instance.launchActivity(_Url);
			yield break;
		}

		Debug.Log("WebviewMessageManager: unknown message \"" + _Message + "\" (event_id " + _EventId + ")");
	}

	/// <summary>
	/// Webビューで開くURLにユーザー情報を付けます
	/// </summary>
	public static string WebviewLink(string _Url)
	{
		string _Separator = _Url.Contains("?") ? "&" : "?";
		return _Url + _Separator
			+ "user_id=" + UserManager.getUserID()
			+ "&platform=" + Util.GetPlatform()
			+ "&version=" + Uri.EscapeDataString(Util.getVersionName());
	}
}
