// Stands in for Unity's WWW, WWWForm and Ping: real HTTP through HttpClient, optionally sent to one server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			m_fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString());
		}

		public byte[] data
		{
			get
			{
				var sb = new StringBuilder();
				foreach (var f in m_fields)
				{
					if (sb.Length > 0) sb.Append('&');
					sb.Append(Uri.EscapeDataString(f.Key)).Append('=').Append(Uri.EscapeDataString(f.Value));
				}
				return Encoding.UTF8.GetBytes(sb.ToString());
			}
		}
	}

	// The request starts in the constructor; isDone (and every result) waits for its answer, so a request
	// always completes by the frame that first looks at it and every run is repeatable.
	public class WWW : IDisposable
	{
		static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		readonly Task m_task;
		byte[] m_bytes;
		string m_error;

		public string url { get; private set; }

		public WWW(string url) : this(url, (WWWForm)null)
		{
		}

		public WWW(string url, WWWForm form)
		{
			this.url = url;
			m_task = Send(Address(url), form == null ? null : form.data);
		}

		// BRIDAFEN_SERVER, when set, receives every http(s) request, keeping path and query.
		static string Address(string url)
		{
			string server = Environment.GetEnvironmentVariable("BRIDAFEN_SERVER");
			if (string.IsNullOrEmpty(server) || !Uri.TryCreate(url, UriKind.Absolute, out Uri uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
			{
				return url;
			}
			return server.TrimEnd('/') + uri.PathAndQuery;
		}

		// A GET, or a POST of the form's data.
		async Task Send(string address, byte[] postData)
		{
			try
			{
				var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, address);
				if (postData != null)
				{
					request.Content = new ByteArrayContent(postData);
					request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
				}
				using (HttpResponseMessage response = await s_client.SendAsync(request).ConfigureAwait(false))
				{
					m_bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					if (!response.IsSuccessStatusCode)
					{
						m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
			}
			catch (Exception e)
			{
				m_error = e is TaskCanceledException ? "Request timeout" : e.Message;
				m_bytes = new byte[0];
			}
		}

		void Wait()
		{
			m_task.Wait();
		}

		public bool isDone
		{
			get { Wait(); return true; }
		}

		public float progress
		{
			get { return isDone ? 1f : 0f; }
		}

		public string error
		{
			get { Wait(); return m_error; }
		}

		public byte[] bytes
		{
			get { Wait(); return m_bytes; }
		}

		public string text
		{
			get { return Encoding.UTF8.GetString(bytes); }
		}

		public Texture2D texture
		{
			get
			{
				var tex = new Texture2D(2, 2);
				LoadImageIntoTexture(tex);
				return tex;
			}
		}

		public void LoadImageIntoTexture(Texture2D tex)
		{
			tex.LoadImage(bytes);
		}

		public void Dispose()
		{
			Wait();
			m_bytes = null;
		}
	}

	public sealed class Ping
	{
		readonly float m_start;

		public Ping(string address)
		{
			m_start = Time.time;
		}

		// Answers one frame after it was sent.
		public bool isDone
		{
			get { return Time.time > m_start; }
		}

		public int time
		{
			get { return isDone ? 1 : -1; }
		}
	}
}
