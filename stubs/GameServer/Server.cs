// Stand-in for the game's PHP server: a small HTTP server on loopback answering each *.php by name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;

public class Request
{
	public string Path;
	public Dictionary<string, string> Fields = new Dictionary<string, string>();
	public string Body = string.Empty;

	public string Field(string name, string fallback = "")
	{
		string value;
		return Fields.TryGetValue(name, out value) ? value : fallback;
	}

	public int IntField(string name, int fallback = 0)
	{
		int value;
		return int.TryParse(Field(name), out value) ? value : fallback;
	}
}

public static class Server
{
	// How the game reads the server's times.
	public const string TimeFormat = "yyyy-MM-dd HH:mm:ss";

	static readonly Dictionary<string, Func<Request, object>> s_names = new Dictionary<string, Func<Request, object>>(StringComparer.OrdinalIgnoreCase);
	static readonly List<KeyValuePair<string, Func<Request, object>>> s_prefixes = new List<KeyValuePair<string, Func<Request, object>>>();

	// A name starting with '/' is a path prefix (longest first; a handler returning null passes the request on),
	// any other name is matched on the last path segment ("GetServerLoc.php").
	public static void Route(string phpName, Func<Request, object> handler)
	{
		if (!phpName.StartsWith("/"))
		{
			s_names[phpName] = handler;
			return;
		}
		s_prefixes.RemoveAll(p => p.Key == phpName);
		s_prefixes.Add(new KeyValuePair<string, Func<Request, object>>(phpName, handler));
		s_prefixes.Sort((a, b) => b.Key.Length.CompareTo(a.Key.Length));
	}

	// {"data":[{"status":1}, entries...]}
	public static object Ok(params object[] entries)
	{
		List<object> data = new List<object>();
		data.Add(new { status = 1 });
		data.AddRange(entries);
		return new { data = data };
	}

	public static object Fail(int status)
	{
		return new { data = new object[] { new { status = status } } };
	}

	public static void Register()
	{
		Route("GetServerLoc.php", r => Ok(new { server = GameServerHost.BaseAddress }));
	}

	internal static void Clear()
	{
		s_names.Clear();
		s_prefixes.Clear();
	}

	// The statuses the BRIDAFEN_SERVER_STATE setting answers every game script with (not the Mobage bank's).
	static readonly Dictionary<string, int> s_states = new Dictionary<string, int> { { "maintenance", -10 }, { "update", -104 }, { "oldclient", -102 } };

	// Returns the answer (string, byte[] or an object for JSON), or null for "not found".
	internal static object Answer(Request r)
	{
		string name = r.Path.Substring(r.Path.LastIndexOf('/') + 1);
		int state;
		if (s_states.TryGetValue((Environment.GetEnvironmentVariable("BRIDAFEN_SERVER_STATE") ?? string.Empty).Trim(), out state)
			&& name.EndsWith(".php", StringComparison.OrdinalIgnoreCase) && !r.Path.StartsWith("/bank/"))
		{
			// an old client is sent to the store's page of the game (RequiredVersion)
			return state != -102 ? Fail(state) : new { data = new object[] { new { status = state }, new { RequiredVersion = "https://store.example/bridafen" } } };
		}
		Func<Request, object> handler;
		if (s_names.TryGetValue(name, out handler))
		{
			return handler(r);
		}
		foreach (KeyValuePair<string, Func<Request, object>> p in s_prefixes)
		{
			if (r.Path.StartsWith(p.Key, StringComparison.OrdinalIgnoreCase))
			{
				object answer = p.Value(r);
				if (answer != null)
				{
					return answer;
				}
			}
		}
		if (name.EndsWith(".php", StringComparison.OrdinalIgnoreCase))
		{
			Console.WriteLine("[server] unknown " + name);
			return Fail(-1);
		}
		return null;
	}
}

public static class GameServerHost
{
	static readonly JsonSerializerOptions s_json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
	static HttpListener s_listener;
	static Thread s_thread;

	public static string BaseAddress { get; private set; }

	// The game's data folder: BRIDAFEN_DATA, else Data beside the program.
	public static string DataPath
	{
		get
		{
			string path = Environment.GetEnvironmentVariable("BRIDAFEN_DATA");
			return string.IsNullOrEmpty(path) ? Path.Combine(AppContext.BaseDirectory, "Data") : path;
		}
	}

	public static string Start(int port = 0)
	{
		Stop();
		if (port == 0)
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
		}
		BaseAddress = "http://127.0.0.1:" + port + "/";

		Server.Clear();
		foreach (Type t in typeof(Server).Assembly.GetTypes())
		{
			MethodInfo register = t.IsAbstract && t.IsSealed ? t.GetMethod("Register", BindingFlags.Public | BindingFlags.Static, Type.EmptyTypes) : null;
			if (register != null && register.ReturnType == typeof(void))
			{
				register.Invoke(null, null);
			}
		}

		HttpListener listener = new HttpListener();
		listener.Prefixes.Add(BaseAddress);
		listener.Start();
		s_listener = listener;
		s_thread = new Thread(() => Serve(listener)) { IsBackground = true, Name = "GameServer" };
		s_thread.Start();
		return BaseAddress;
	}

	public static void Stop()
	{
		Relay.Stop();
		if (s_listener == null)
		{
			return;
		}
		s_listener.Close();
		s_thread.Join(2000);
		s_listener = null;
		s_thread = null;
	}

	// One request at a time, so handlers share the accounts without locks.
	static void Serve(HttpListener listener)
	{
		while (listener.IsListening)
		{
			HttpListenerContext context;
			try
			{
				context = listener.GetContext();
			}
			catch (Exception)
			{
				return;
			}
			try
			{
				Handle(context);
			}
			catch (Exception e)
			{
				Console.WriteLine("[server] " + context.Request.Url.AbsolutePath + ": " + e);
				try
				{
					context.Response.StatusCode = 500;
					context.Response.Close();
				}
				catch (Exception)
				{
				}
			}
		}
	}

	static void Handle(HttpListenerContext context)
	{
		HttpListenerRequest hr = context.Request;
		Request r = new Request();
		r.Path = hr.Url.AbsolutePath;
		using (StreamReader reader = new StreamReader(hr.InputStream, Encoding.UTF8))
		{
			r.Body = reader.ReadToEnd();
		}
		foreach (string key in hr.QueryString.AllKeys)
		{
			if (key != null)
			{
				r.Fields[key] = hr.QueryString[key];
			}
		}
		ReadForm(hr.ContentType ?? string.Empty, r);

		object answer = Server.Answer(r);
		HttpListenerResponse response = context.Response;
		byte[] bytes;
		if (answer == null)
		{
			response.StatusCode = 404;
			bytes = Encoding.UTF8.GetBytes("not found");
		}
		else if (answer is byte[])
		{
			response.ContentType = "image/png";
			bytes = (byte[])answer;
		}
		else
		{
			string text = answer as string ?? JsonSerializer.Serialize(answer, answer.GetType(), s_json);
			response.ContentType = answer is string ? "text/plain" : "application/json";
			bytes = Encoding.UTF8.GetBytes(text);
		}
		response.ContentLength64 = bytes.Length;
		response.OutputStream.Write(bytes, 0, bytes.Length);
		response.Close();
	}

	static void ReadForm(string contentType, Request r)
	{
		if (contentType.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
		{
			foreach (string pair in r.Body.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				string key = eq < 0 ? pair : pair.Substring(0, eq);
				string value = eq < 0 ? string.Empty : pair.Substring(eq + 1);
				r.Fields[WebUtility.UrlDecode(key)] = WebUtility.UrlDecode(value);
			}
		}
		else if (contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
		{
			int b = contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
			if (b < 0)
			{
				return;
			}
			string boundary = "--" + contentType.Substring(b + 9).Split(';')[0].Trim('"');
			foreach (string part in r.Body.Split(boundary))
			{
				int headEnd = part.IndexOf("\r\n\r\n");
				int nameAt = part.IndexOf("name=\"");
				if (headEnd < 0 || nameAt < 0 || nameAt > headEnd)
				{
					continue;
				}
				nameAt += 6;
				string name = part.Substring(nameAt, part.IndexOf('"', nameAt) - nameAt);
				string value = part.Substring(headEnd + 4);
				r.Fields[name] = value.EndsWith("\r\n") ? value.Substring(0, value.Length - 2) : value;
			}
		}
	}
}

static class Program
{
	static void Main(string[] args)
	{
		int port;
		string arg = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("BRIDAFEN_PORT");
		int.TryParse(arg, out port);
		Console.WriteLine("Game server at " + GameServerHost.Start(port));
		ManualResetEvent stop = new ManualResetEvent(false);
		Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
		AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
		stop.WaitOne();
		GameServerHost.Stop();
	}
}
