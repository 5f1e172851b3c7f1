// Stand-in for the app's web API server (the real backend can't be had): HTTP plumbing.
// Serves http://127.0.0.1:PORT/v1/<path> (GET query or form POST) with {"status":"success","data":{...}}
// or the error shape {"status":"error","response_code",...,"error_title","error_message"}, and any /img/... path as a tiny PNG.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Web;

namespace ApiServerStandIn
{
	/// <summary>An answer in the API's error shape.</summary>
	public sealed class ApiError : Exception
	{
		public readonly int Code;
		public readonly string Title;
		public ApiError(int code, string title, string message) : base(message) { Code = code; Title = title; }
	}

	/// <summary>One request: its fields (query and form) and the calling user.</summary>
	public sealed class Req
	{
		public NameValueCollection Fields;
		public User User;
		public string this[string key] => Fields[key] ?? string.Empty;
		public int Int(string key) => int.TryParse(Fields[key], out int v) ? v : 0;
	}

	public sealed partial class ApiServer : IDisposable
	{
		// A 1x1 PNG.
		static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==");

		readonly HttpListener listener = new HttpListener();
		readonly Dictionary<string, Func<Req, JsonObject>> routes = new Dictionary<string, Func<Req, JsonObject>>();
		readonly object sync = new object();
		static readonly JsonSerializerOptions Json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		public int Port { get; private set; }
		public string BaseUrl => "http://127.0.0.1:" + Port;

		/// <summary>Starts serving on 127.0.0.1:port (0 = a free port) with the data files in dataDir (default: Data beside the assembly).</summary>
		public static ApiServer Start(int port = 0, string dataDir = null)
		{
			if (port == 0) {
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			var server = new ApiServer { Port = port };
			server.Load(dataDir ?? Path.Combine(AppContext.BaseDirectory, "Data"));
			server.listener.Prefixes.Add(server.BaseUrl + "/");
			server.listener.Start();
			Task.Run(server.Loop);
			return server;
		}

		public void Dispose()
		{
			try { listener.Close(); } catch (ObjectDisposedException) { }
		}

		void Get(string path, Func<Req, JsonObject> handler) { routes["GET " + path] = handler; }
		void Post(string path, Func<Req, JsonObject> handler) { routes["POST " + path] = handler; }

		async Task Loop()
		{
			while (listener.IsListening) {
				HttpListenerContext ctx;
				try { ctx = await listener.GetContextAsync(); }
				catch (Exception) { return; }
				_ = Task.Run(() => Serve(ctx));
			}
		}

		void Serve(HttpListenerContext ctx)
		{
			try {
				string path = ctx.Request.Url.AbsolutePath;
				if (path.StartsWith("/img/")) {
					Send(ctx, 200, "image/png", Png);
					return;
				}
				int status = 200;
				JsonObject answer;
				if (!path.StartsWith("/v1/") || !routes.TryGetValue(ctx.Request.HttpMethod + " " + path.Substring(4), out var handler)) {
					status = 404;
					answer = Error(new ApiError(404, "通信エラーが発生しました", "API not found: " + ctx.Request.HttpMethod + " " + path));
				} else {
					var fields = HttpUtility.ParseQueryString(ctx.Request.Url.Query);
					if (ctx.Request.HasEntityBody) {
						using var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8);
						fields.Add(HttpUtility.ParseQueryString(reader.ReadToEnd()));
					}
					var req = new Req { Fields = fields };
					try {
						lock (sync) {
							req.User = UserOf(req);
							answer = new JsonObject { ["status"] = "success", ["data"] = handler(req) ?? new JsonObject() };
						}
					} catch (ApiError e) {
						answer = Error(e);
					}
				}
				Send(ctx, status, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(answer.ToJsonString(Json)));
			} catch (Exception e) {
				try { Send(ctx, 500, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(Error(new ApiError(500, "サーバーエラー", e.Message)).ToJsonString(Json))); }
				catch (Exception) { }
			}
		}

		static JsonObject Error(ApiError e) => new JsonObject {
			["status"] = "error", ["response_code"] = e.Code, ["error_title"] = e.Title, ["error_message"] = e.Message };

		static void Send(HttpListenerContext ctx, int status, string type, byte[] body)
		{
			ctx.Response.StatusCode = status;
			ctx.Response.ContentType = type;
			ctx.Response.ContentLength64 = body.Length;
			ctx.Response.OutputStream.Write(body, 0, body.Length);
			ctx.Response.Close();
		}
	}
}
