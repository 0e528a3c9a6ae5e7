// Stand-in for UnityEngine.WWW and WWWForm. An http(s) request is made for real through
// HttpClient; the coroutine that yields it waits on the frame loop until it is done. The
// asset-bundle server can't be had: LoadFromCacheOrDownload completes at once, with no error,
// and its AssetBundle gives blank placeholder assets. The announcement service can't be had
// either: requests for its address go to the ANNOUNCEMENTS_URL setting, by default the game
// server stand-in (GAME_SERVER_URL, else http://127.0.0.1:5080/), which answers them.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		const string ANNOUNCEMENTS = "https://graph.announcements.example/";
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		volatile bool done;

		public string url { get; private set; }
		public string error { get; private set; }
		public byte[] bytes { get; private set; } = new byte[0];
		public Dictionary<string, string> responseHeaders { get; private set; } = new Dictionary<string, string>();

		public string text { get { return bytes == null ? string.Empty : Encoding.UTF8.GetString(bytes); } }

		public bool isDone { get { return done; } }

		public override bool keepWaiting { get { return !done; } }

		WWW() { }

		public WWW(string url) : this(url, (WWWForm)null) { }

		public WWW(string url, WWWForm form)
		{
			this.url = url;
			HttpRequestMessage request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, Redirected(url));
			if (form != null) request.Content = form.ToContent();
			Task.Run(() => Send(request));
		}

		static string Redirected(string url)
		{
			if (!url.StartsWith(ANNOUNCEMENTS)) return url;
			string to = Environment.GetEnvironmentVariable("ANNOUNCEMENTS_URL");
			if (string.IsNullOrEmpty(to)) to = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
			if (string.IsNullOrEmpty(to)) to = "http://127.0.0.1:5080/";
			return to.TrimEnd('/') + "/" + url.Substring(ANNOUNCEMENTS.Length);
		}

		async Task Send(HttpRequestMessage request)
		{
			try {
				using HttpResponseMessage response = await client.SendAsync(request);
				bytes = await response.Content.ReadAsByteArrayAsync();
				Dictionary<string, string> headers = new Dictionary<string, string>();
				headers["STATUS"] = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
				foreach (var h in response.Headers) headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
				foreach (var h in response.Content.Headers) headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
				responseHeaders = headers;
				if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
			} catch (Exception e) {
				error = e is TaskCanceledException ? "Request timeout" : "Cannot connect to destination host";
				Debug.Log("WWW " + url + ": " + e.Message);
			} finally {
				done = true;
			}
		}

		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			return new WWW { url = url, done = true, assetBundle = new AssetBundle() };
		}

		/// <summary>The bundle a LoadFromCacheOrDownload gave; null for a plain request.</summary>
		public AssetBundle assetBundle { get; private set; }

		public void Dispose() { }
	}

	/// <summary>A downloaded bundle: its assets are blank placeholders named as asked.</summary>
	public class AssetBundle : Object
	{
		public Object LoadAsset(string name, Type type)
		{
			return EngineRuntime.BlankAsset(type, name);
		}

	}

	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		readonly List<Tuple<string, byte[], string>> files = new List<Tuple<string, byte[], string>>();

		public void AddField(string fieldName, string value)
		{
			fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty));
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString());
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName)
		{
			files.Add(Tuple.Create(fieldName, contents, fileName));
		}

		internal HttpContent ToContent()
		{
			if (files.Count == 0) return new FormUrlEncodedContent(fields);
			MultipartFormDataContent multipart = new MultipartFormDataContent();
			foreach (KeyValuePair<string, string> f in fields) multipart.Add(new StringContent(f.Value), f.Key);
			foreach (Tuple<string, byte[], string> f in files) multipart.Add(new ByteArrayContent(f.Item2), f.Item1, f.Item3);
			return multipart;
		}
	}
}
