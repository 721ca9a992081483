// Stand-in for UnityEngine.WWW: a real HTTP request (a form is POSTed) made in the background; a
// coroutine that yields it waits until it is done. The setting REPORT_HOST (for example
// "http://127.0.0.1:5080") points every request at that host instead of the one in its URL, so
// that the game's reports reach the replacement report server on this machine.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
	}

	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		readonly Task<string> request;
		string failure;

		public WWW(string url, WWWForm form)
		{
			this.url = Redirect(url);
			request = Send(this.url, form);
		}

		/// <summary>The URL with its scheme, host and port replaced by REPORT_HOST, when that is set.</summary>
		static string Redirect(string url)
		{
			string host = Environment.GetEnvironmentVariable("REPORT_HOST");
			if (string.IsNullOrEmpty(host)) return url;
			Uri u = new Uri(url);
			return host.TrimEnd('/') + u.PathAndQuery;
		}

		async Task<string> Send(string target, WWWForm form)
		{
			try
			{
				HttpResponseMessage response = form == null
					? await client.GetAsync(target)
					: await client.PostAsync(target, new FormUrlEncodedContent(form.fields));
				string body = await response.Content.ReadAsStringAsync();
				if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
				return body;
			}
			catch (Exception e)
			{
				failure = e.Message;
				return "";
			}
		}

		public string url { get; private set; }
		public bool isDone { get { return request.IsCompleted; } }
		public override bool keepWaiting { get { return !request.IsCompleted; } }

		/// <summary>Null on success.</summary>
		public string error { get { return isDone ? failure : null; } }
		public string text { get { return isDone ? request.Result : ""; } }

		public void Dispose() { }
	}
}
