// Stand-in for Unity's WWW (UnityEngine); not the engine.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;

namespace UnityEngine
{
	/// <summary>
	/// Fetches a URL in the background (http/https, file://) with progress. MUSICTWIST_URL_MAP
	/// (`prefix=replacement;...`) rewrites URLs first, like a hosts file.
	/// </summary>
	public class WWW
	{
		static readonly HttpClient client = new HttpClient();

		readonly string address;
		volatile bool done;
		long received, total = -1;
		byte[] data;
		string failure;

		public WWW(string url)
		{
			address = mapUrl(url);
			// A local file is read at once; a download runs in the background.
			if (address.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) {
				fetch().Wait();
			} else {
				Task.Run(fetch);
			}
		}

		internal static string mapUrl(string url)
		{
			string map = Environment.GetEnvironmentVariable("MUSICTWIST_URL_MAP");
			if (string.IsNullOrEmpty(map)) return url;
			foreach (string rule in map.Split(';')) {
				int eq = rule.IndexOf('=');
				if (eq > 0 && url.StartsWith(rule.Substring(0, eq), StringComparison.Ordinal)) {
					return rule.Substring(eq + 1) + url.Substring(eq);
				}
			}
			return url;
		}

		async Task fetch()
		{
			try {
				if (address.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) {
					data = File.ReadAllBytes(new Uri(address).LocalPath);
					received = total = data.Length;
				} else {
					using (HttpResponseMessage response = await client.GetAsync(address, HttpCompletionOption.ResponseHeadersRead)) {
						total = response.Content.Headers.ContentLength ?? -1;
						MemoryStream body = new MemoryStream();
						using (Stream stream = await response.Content.ReadAsStreamAsync()) {
							byte[] buffer = new byte[16384];
							int n;
							while ((n = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0) {
								body.Write(buffer, 0, n);
								received += n;
							}
						}
						data = body.ToArray();
						if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
			} catch (Exception e) {
				failure = e.Message;
			}
			done = true;
		}

		public bool isDone => done;

		public float progress => done ? 1f : total > 0 ? Math.Min(1f, (float)received / total) : 0f;

		public byte[] bytes => done ? data ?? new byte[0] : new byte[0];

		/// <summary>Null when the fetch went well.</summary>
		public string error => done ? failure : null;

		/// <summary>The bytes as a clip named after the file.</summary>
		public AudioClip GetAudioClip()
		{
			string file = Path.GetFileNameWithoutExtension(new Uri(address, UriKind.RelativeOrAbsolute).IsAbsoluteUri ? new Uri(address).AbsolutePath : address);
			return new AudioClip { name = file };
		}

		/// <summary>Form-encodes s (spaces as '+').</summary>
		public static string EscapeURL(string s) => HttpUtility.UrlEncode(s);
	}
}
