// Stand-in of UnityEngine.WWW and WWWForm: real HTTP requests through HttpClient.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		static readonly HttpClient sClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		internal static int sPending;
		readonly Task mTask;
		byte[] mBytes = new byte[0];
		string mError;
		Dictionary<string, string> mResponseHeaders = new Dictionary<string, string>();

		public WWW(string url) : this(url, (byte[])null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
		public WWW(string url, byte[] postData) : this(url, postData, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			HttpRequestMessage request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url);
			if (postData != null) request.Content = new ByteArrayContent(postData);
			if (headers != null)
				foreach (KeyValuePair<string, string> h in headers)
					if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
					{
						request.Content.Headers.Remove(h.Key);
						request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
			if (request.Content != null && request.Content.Headers.ContentType == null)
				request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
			System.Threading.Interlocked.Increment(ref sPending);
			mTask = Send(request);
		}

		async Task Send(HttpRequestMessage request)
		{
			try
			{
				using (HttpResponseMessage response = await sClient.SendAsync(request))
				{
					mBytes = await response.Content.ReadAsByteArrayAsync();
					Dictionary<string, string> headers = new Dictionary<string, string>();
					foreach (var h in response.Headers) headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					foreach (var h in response.Content.Headers) headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					headers["STATUS"] = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
					mResponseHeaders = headers;
					if (!response.IsSuccessStatusCode) mError = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e) { mError = e.InnerException != null ? e.InnerException.Message : e.Message; }
			finally { System.Threading.Interlocked.Decrement(ref sPending); }
		}

		public string url { get; private set; }
		public bool isDone { get { return mTask.IsCompleted; } }
		/// <summary>
		/// Progress jumps from 0 straight to 1 when the request task completes. Unity's WWW instead
		/// reports fractional progress while it downloads.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
		public string error { get { return isDone ? mError : null; } }
		public byte[] bytes { get { return isDone ? mBytes : new byte[0]; } }
		public int bytesDownloaded { get { return bytes.Length; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public Dictionary<string, string> responseHeaders { get { return isDone ? mResponseHeaders : new Dictionary<string, string>(); } }
		/// <summary>
		/// Dispose does nothing in this stub, so a running request carries on and still decrements
		/// sPending when it ends. Unity's WWW aborts the request and releases it on Dispose.
		/// </summary>
		public void Dispose() { }
	}

	public class WWWForm
	{
		StringBuilder mData = new StringBuilder();

		public void AddField(string fieldName, string value)
		{
			if (mData.Length > 0) mData.Append('&');
			mData.Append(Uri.EscapeDataString(fieldName)).Append('=').Append(Uri.EscapeDataString(value ?? ""));
		}
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
		public byte[] data { get { return Encoding.UTF8.GetBytes(mData.ToString()); } }
		public Dictionary<string, string> headers
		{
			get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
		}
	}
}
