// Stand-in for the engine's UnityEngine.WWW (legacy web request, yieldable from a coroutine).
// Real HTTP through HttpClient on a background task; the main thread sees completion through isDone.
// Hosts ending in ".example" are sent to the server replacement named by env AAC_SERVER (path and query
// kept); without AAC_SERVER they fail as a network error. "file://" URLs read the local file at once.

namespace UnityEngine
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Net.Http;
	using System.Net.Sockets;
	using System.Text;
	using System.Threading;
	using System.Threading.Tasks;

	public class WWW : CustomYieldInstruction, IDisposable
	{
		private static readonly HttpClient client = new HttpClient();

		private readonly string requestUrl;
		private readonly bool isFile;
		private readonly CancellationTokenSource cancel = new CancellationTokenSource();
		private volatile bool done;
		private bool disposed;
		private byte[] result;
		private string failure;
		private long status;
		private Dictionary<string, string> headersIn = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private long received;
		private long expected = -1;
		private volatile bool sent;

		public WWW(string url) : this(url, (byte[])null, null)
		{
		}

		public WWW(string url, WWWForm form) : this(url, form.data, form.headers)
		{
		}

		public WWW(string url, byte[] postData) : this(url, postData, null)
		{
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			requestUrl = url;
			if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
			{
				isFile = true;
				ReadFile(url.Substring("file://".Length));
				return;
			}
			Uri target;
			string err;
			if (!ServerRedirect.TryMap(url, out target, out err))
			{
				failure = err;
				sent = true;
				done = true;
				return;
			}
			Task.Run(() => Run(target, postData, headers, cancel.Token));
		}

		private void ReadFile(string path)
		{
			if (!File.Exists(path))
			{
				string unescaped = Uri.UnescapeDataString(path);
				if (File.Exists(unescaped))
					path = unescaped;
			}
			try
			{
				result = File.ReadAllBytes(path);
				received = expected = result.Length;
				status = 200;
			}
			catch (Exception)
			{
				failure = "Cannot connect to destination host";
			}
			sent = true;
			done = true;
		}

		private async Task Run(Uri target, byte[] postData, Dictionary<string, string> headers, CancellationToken token)
		{
			try
			{
				HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, target);
				if (postData != null)
					request.Content = new ByteArrayContent(postData);
				if (headers != null)
				{
					foreach (KeyValuePair<string, string> h in headers)
					{
						if (request.Content != null && h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
						{
							request.Content.Headers.Remove(h.Key);
							request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
						}
						else
						{
							request.Headers.TryAddWithoutValidation(h.Key, h.Value);
						}
					}
				}
				using (HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token))
				{
					sent = true;
					status = (long)response.StatusCode;
					Dictionary<string, string> h = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					foreach (KeyValuePair<string, IEnumerable<string>> kv in response.Headers)
						h[kv.Key] = string.Join(", ", kv.Value);
					foreach (KeyValuePair<string, IEnumerable<string>> kv in response.Content.Headers)
						h[kv.Key] = string.Join(", ", kv.Value);
					headersIn = h;
					if (response.Content.Headers.ContentLength.HasValue)
						Interlocked.Exchange(ref expected, response.Content.Headers.ContentLength.Value);
					MemoryStream ms = new MemoryStream();
					using (Stream s = await response.Content.ReadAsStreamAsync(token))
					{
						byte[] buffer = new byte[16384];
						int n;
						while ((n = await s.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
						{
							ms.Write(buffer, 0, n);
							Interlocked.Add(ref received, n);
						}
					}
					result = ms.ToArray();
					if (status >= 400)
						failure = status + " " + response.ReasonPhrase;
				}
			}
			catch (OperationCanceledException)
			{
				failure = token.IsCancellationRequested ? "Request aborted" : "Request timeout";
			}
			catch (HttpRequestException e)
			{
				SocketException se = e.InnerException as SocketException;
				if (se != null && (se.SocketErrorCode == SocketError.HostNotFound || se.SocketErrorCode == SocketError.NoData
					|| se.SocketErrorCode == SocketError.TryAgain))
					failure = "Cannot resolve destination host";
				else if (se != null)
					failure = "Cannot connect to destination host";
				else
					failure = e.Message;
			}
			catch (Exception e)
			{
				failure = e.Message;
			}
			finally
			{
				sent = true;
				done = true;
			}
		}

		public string url
		{
			get { return requestUrl; }
		}

		public override bool keepWaiting
		{
			// A disposed request never resumes the coroutine waiting on it (the engine drops it).
			get { return disposed || !done; }
		}

		public bool isDone
		{
			get { return done || disposed; }
		}

		public float progress
		{
			get
			{
				if (done)
					return 1f;
				long e = Interlocked.Read(ref expected);
				if (e <= 0)
					return 0f;
				return Mathf.Clamp01((float)Interlocked.Read(ref received) / e);
			}
		}

		public float uploadProgress
		{
			get { return sent ? 1f : 0f; }
		}

		public string error
		{
			get { return done ? failure : null; }
		}

		public Dictionary<string, string> responseHeaders
		{
			get { return done ? new Dictionary<string, string>(headersIn, StringComparer.OrdinalIgnoreCase) : new Dictionary<string, string>(); }
		}

		public byte[] bytes
		{
			get
			{
				if (!Ready())
					return new byte[0];
				return result ?? new byte[0];
			}
		}

		public string text
		{
			get
			{
				if (!Ready() || result == null)
					return string.Empty;
				int skip = result.Length >= 3 && result[0] == 0xEF && result[1] == 0xBB && result[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(result, skip, result.Length - skip);
			}
		}

		public Texture2D texture
		{
			get
			{
				Texture2D t = new Texture2D(2, 2);
				byte[] b = bytes;
				if (b.Length > 0)
					t.LoadImage(b);
				return t;
			}
		}

		/// <summary>A clip of the WAV file's length (channels, rate and sample count from its header); null when the
		/// download failed or the data is not a WAV file.</summary>
		public AudioClip GetAudioClip()
		{
			byte[] b = bytes;
			if (failure != null || b.Length < 12 || Encoding.ASCII.GetString(b, 0, 4) != "RIFF" || Encoding.ASCII.GetString(b, 8, 4) != "WAVE")
				return null;
			int channels = 0, frequency = 0, blockAlign = 0, dataSize = -1;
			int pos = 12;
			while (pos + 8 <= b.Length)
			{
				string id = Encoding.ASCII.GetString(b, pos, 4);
				int size = BitConverter.ToInt32(b, pos + 4);
				if (id == "fmt " && pos + 8 + 16 <= b.Length)
				{
					channels = BitConverter.ToUInt16(b, pos + 10);
					frequency = BitConverter.ToInt32(b, pos + 12);
					blockAlign = BitConverter.ToUInt16(b, pos + 20);
				}
				else if (id == "data")
				{
					dataSize = Math.Min(size, b.Length - pos - 8);
					break;
				}
				if (size < 0)
					break;
				pos += 8 + size + (size & 1);
			}
			if (channels <= 0 || frequency <= 0 || blockAlign <= 0 || dataSize < 0)
				return null;
			string name = Path.GetFileNameWithoutExtension(requestUrl);
			// The clip gets the WAV header's length, channel count and rate, but its samples are
			// never filled in; Unity's GetAudioClip decodes the audio data into the clip, and it
			// also accepts other audio formats besides WAV.
			return AudioClip.Create(name, Math.Max(1, dataSize / blockAlign), channels, frequency, false);
		}

		private bool Ready()
		{
			if (done)
				return true;
			Debug.LogError("You are trying to load data from a www stream which has not completed the download yet.\nYou need to yield the download or wait until isDone returns true.");
			return false;
		}

		public void Dispose()
		{
			if (disposed)
				return;
			disposed = true;
			if (!done)
				cancel.Cancel();
		}
	}

	/// <summary>The stand-in's server redirection: hosts ending in ".example" go to env AAC_SERVER.</summary>
	internal static class ServerRedirect
	{
		internal static bool TryMap(string url, out Uri target, out string error)
		{
			target = null;
			error = null;
			if (string.IsNullOrEmpty(url))
			{
				error = "Malformed URL";
				return false;
			}
			if (url.IndexOf("://", StringComparison.Ordinal) < 0)
				url = "http://" + url;
			Uri uri;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
			{
				error = "Malformed URL";
				return false;
			}
			if (uri.Host.EndsWith(".example", StringComparison.OrdinalIgnoreCase))
			{
				string server = Environment.GetEnvironmentVariable("AAC_SERVER");
				Uri baseUri;
				if (string.IsNullOrEmpty(server) || !Uri.TryCreate(server, UriKind.Absolute, out baseUri))
				{
					error = "Cannot resolve destination host";
					return false;
				}
				uri = new Uri(baseUri.GetLeftPart(UriPartial.Authority) + baseUri.AbsolutePath.TrimEnd('/') + uri.PathAndQuery);
			}
			target = uri;
			return true;
		}
	}
}
