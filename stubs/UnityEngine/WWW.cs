// Stand-in for Unity's WWW and WWWForm (engine not available here): real HTTP through one shared HttpClient.
// The setting UNITY_WWW_BASE (e.g. http://127.0.0.1:8765) replaces scheme and host of every URL, keeping path and query.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient client = new HttpClient();
		readonly Task<(byte[] body, string error)> request;
		Texture2D tex;

		public WWW(string url) : this(url, (byte[])null) { }
		public WWW(string url, WWWForm form) : this(url, form.data) { }
		WWW(string url, byte[] postData)
		{
			if (!Uri.TryCreate(Redirect(url), UriKind.Absolute, out var uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
			{
				request = Task.FromResult((new byte[0], "Malformed URL"));
				return;
			}
			var msg = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, uri);
			if (postData != null)
			{
				msg.Content = new ByteArrayContent(postData);
				msg.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
			}
			request = Send(msg);
			lock (inFlight) inFlight.Add((request, DateTime.UtcNow.AddMilliseconds(HoldMs)));
		}

		// The host's side (HTTP runs in real time, frames don't): waits until every request in flight has answered, each for
		// at most HoldMs of real time from its start (then it counts as unanswered and frames go on); false if none was open.
		const int HoldMs = 5000;
		static readonly List<(Task task, DateTime until)> inFlight = new List<(Task, DateTime)>();
		internal static bool WaitForAnswer()
		{
			(Task task, DateTime until)[] open;
			lock (inFlight) { inFlight.RemoveAll(r => r.task.IsCompleted || r.until <= DateTime.UtcNow); open = inFlight.ToArray(); }
			foreach (var r in open) Task.WaitAny(new[] { r.task }, Math.Max(0, (int)(r.until - DateTime.UtcNow).TotalMilliseconds));
			return open.Length > 0;
		}

		static string Redirect(string url)
		{
			var baseUrl = Environment.GetEnvironmentVariable("UNITY_WWW_BASE");
			if (string.IsNullOrEmpty(baseUrl)) return url;
			int scheme = url.IndexOf("://", StringComparison.Ordinal);
			int path = url.IndexOfAny(new[] { '/', '?' }, scheme < 0 ? 0 : scheme + 3);
			return baseUrl.TrimEnd('/') + (path < 0 ? "/" : (url[path] == '?' ? "/" : "") + url.Substring(path));
		}

		static async Task<(byte[], string)> Send(HttpRequestMessage msg)
		{
			try
			{
				using (var res = await client.SendAsync(msg).ConfigureAwait(false))
				{
					var body = await res.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					int code = (int)res.StatusCode;
					return (body, code >= 200 && code < 300 ? null : code + " " + res.ReasonPhrase);
				}
			}
			catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
			{
				return (new byte[0], "Cannot connect to destination host");
			}
		}

		public bool isDone => request.IsCompleted;
		public override bool keepWaiting => !isDone;
		public byte[] bytes => isDone ? request.Result.body : new byte[0];
		public string text => isDone ? Encoding.UTF8.GetString(request.Result.body) : "";
		public string error => isDone ? request.Result.error : null;
		public Texture2D texture
		{
			get
			{
				if (tex == null) { tex = new Texture2D(2, 2); tex.LoadImage(bytes); }
				return tex;
			}
		}
		public Texture2D textureNonReadable => texture;
		public void Dispose() { }

		public static string EscapeURL(string s) => HttpUtility.UrlEncode(s, Encoding.UTF8);
	}

	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
		public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
		internal byte[] data => Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => WWW.EscapeURL(f.Key) + "=" + WWW.EscapeURL(f.Value))));
	}
}
