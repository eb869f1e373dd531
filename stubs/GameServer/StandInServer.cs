// Stands in for the game's auth and game servers (not the real server): a small HTTP server on
// 127.0.0.1 that lets the game's own client code run. It answers from what the client sends and
// from the state it keeps in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace GameServer
{
	/// <summary>
	/// Serves, on http://127.0.0.1:{port}/:
	/// POST /api/bow/auth?sign=S&amp;s=1 (auth), POST /game (game commands, headers ticket and command),
	/// GET /{prefix}-{hd|sd}/{name}-{hd|sd}.xml and /{prefix}-{hd|sd}/bundles-{hd|sd}.zip (content
	/// update), GET /discount.png (the discount offer's image), POST /api/{project}/store/ (Sentry sink).
	/// </summary>
	public sealed partial class StandInServer : IDisposable
	{
		static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		readonly HttpListener listener;
		readonly object sync = new object();
		readonly List<KeyValuePair<string, string>> commands = new List<KeyValuePair<string, string>>();
		readonly List<string> sentryReports = new List<string>();
		bool disposed;

		StandInServer(HttpListener listener, int port, string minVersion)
		{
			this.listener = listener;
			Port = port;
			BaseUrl = "http://127.0.0.1:" + port;
			MinVersion = string.IsNullOrEmpty(minVersion) ? null : minVersion;
			RouletteCooldownSeconds = 1800;
			Task.Run(Loop);
			Log("listening on " + BaseUrl + (MinVersion != null ? ", min version " + MinVersion : string.Empty));
		}

		/// <summary>Starts the server on 127.0.0.1; port 0 picks a free port.</summary>
		public static StandInServer Start(int port, string minVersion = null)
		{
			for (int attempt = 0; ; attempt++)
			{
				int p = port != 0 ? port : FreePort();
				var l = new HttpListener();
				l.Prefixes.Add("http://127.0.0.1:" + p + "/");
				try
				{
					l.Start();
				}
				catch (HttpListenerException) when (port == 0 && attempt < 5)
				{
					l.Close();
					continue;
				}
				return new StandInServer(l, p, minVersion);
			}
		}

		static int FreePort()
		{
			var tcp = new TcpListener(IPAddress.Loopback, 0);
			tcp.Start();
			int p = ((IPEndPoint)tcp.LocalEndpoint).Port;
			tcp.Stop();
			return p;
		}

		public int Port { get; private set; }

		/// <summary>"http://127.0.0.1:{port}", without a trailing slash.</summary>
		public string BaseUrl { get; private set; }

		/// <summary>LoginAccount with a version below this answers OLD_VERSION; null checks nothing.</summary>
		public string MinVersion { get; private set; }

		/// <summary>Length of the roulette cooldown started by getroulettereward (default 1800 s).</summary>
		public int RouletteCooldownSeconds { get; set; }

		/// <summary>A copy of the game commands received so far: command name and decoded parameter text.</summary>
		public IReadOnlyList<KeyValuePair<string, string>> Commands
		{
			get { lock (sync) return commands.ToArray(); }
		}

		/// <summary>A copy of the Sentry reports received so far: the X-Sentry-Auth header, a new line, the body.</summary>
		public IReadOnlyList<string> SentryReports
		{
			get { lock (sync) return sentryReports.ToArray(); }
		}

		public void Dispose()
		{
			lock (sync)
			{
				if (disposed)
					return;
				disposed = true;
			}
			try
			{
				listener.Stop();
				listener.Close();
			}
			catch (ObjectDisposedException)
			{
			}
			Log("stopped");
		}

		async Task Loop()
		{
			while (true)
			{
				HttpListenerContext ctx;
				try
				{
					ctx = await listener.GetContextAsync();
				}
				catch (Exception)
				{
					return;
				}
				_ = Task.Run(() => Serve(ctx));
			}
		}

		void Serve(HttpListenerContext ctx)
		{
			var req = ctx.Request;
			string path = req.Url.AbsolutePath;
			try
			{
				Match m;
				if (req.HttpMethod == "POST" && path == "/api/bow/auth")
					HandleAuth(ctx);
				else if (req.HttpMethod == "POST" && path == "/game")
					HandleGame(ctx);
				else if (req.HttpMethod == "POST" && (m = Regex.Match(path, "^/api/([^/]+)/store/?$")).Success)
					HandleSentry(ctx, m.Groups[1].Value);
				else if (req.HttpMethod == "GET" && (m = Regex.Match(path, "^/(.+)-(hd|sd)/([^/]+)-(hd|sd)\\.xml$")).Success && m.Groups[2].Value == m.Groups[4].Value)
					HandleUpdateXml(ctx, m.Groups[2].Value);
				else if (req.HttpMethod == "GET" && (m = Regex.Match(path, "^/(.+)-(hd|sd)/bundles-(hd|sd)\\.zip$")).Success && m.Groups[2].Value == m.Groups[3].Value)
					HandleUpdateZip(ctx, m.Groups[2].Value);
				else if (req.HttpMethod == "GET" && path == DiscountImagePath)
					Reply(ctx, 200, "image/png", DiscountImage);
				else
				{
					Log("404 " + req.HttpMethod + " " + req.Url.PathAndQuery);
					Reply(ctx, 404, "text/plain", "not found");
				}
			}
			catch (Exception ex)
			{
				Log("error serving " + req.HttpMethod + " " + path + ": " + ex);
				try
				{
					Reply(ctx, 500, "text/plain", "server error");
				}
				catch (Exception)
				{
				}
			}
		}

		static string ReadBody(HttpListenerRequest req)
		{
			using (var reader = new StreamReader(req.InputStream, Encoding.UTF8))
				return reader.ReadToEnd();
		}

		static void Reply(HttpListenerContext ctx, int status, string contentType, string text)
		{
			Reply(ctx, status, contentType, Encoding.UTF8.GetBytes(text));
		}

		static void Reply(HttpListenerContext ctx, int status, string contentType, byte[] body)
		{
			var resp = ctx.Response;
			resp.StatusCode = status;
			resp.ContentType = contentType;
			resp.ContentLength64 = body.Length;
			resp.OutputStream.Write(body, 0, body.Length);
			resp.OutputStream.Close();
		}

		static string ToJson(JsonNode node)
		{
			return node == null ? "null" : node.ToJsonString(JsonOptions);
		}

		static long Now()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}

		static string Short(string s)
		{
			return s.Length > 300 ? s.Substring(0, 300) + "…(" + s.Length + " chars)" : s;
		}

		static void Log(string msg)
		{
			Console.WriteLine("[GameServer] " + msg);
		}

		void HandleSentry(HttpListenerContext ctx, string project)
		{
			string auth = ctx.Request.Headers["X-Sentry-Auth"] ?? string.Empty;
			string body = ReadBody(ctx.Request);
			lock (sync)
				sentryReports.Add(auth + "\n" + body);
			Log("sentry report for project " + project + " (" + auth + "): " + body);
			var reply = new JsonObject { ["id"] = Guid.NewGuid().ToString("N") };
			Reply(ctx, 200, "application/json", ToJson(reply));
		}
	}
}
