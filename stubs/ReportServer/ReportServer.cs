// Replacement for the drawing report server: an HTTP server on this machine that keeps each posted
// form and answers "ok". The example starts one when REPORT_HOST names this machine, and the WWW
// stand-in sends the game's reports there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace ReportServer
{
	public class ReportServer : IDisposable
	{
		readonly HttpListener listener = new HttpListener();
		readonly List<Dictionary<string, string>> reports = new List<Dictionary<string, string>>();

		/// <summary>Listens at the given address, such as "http://127.0.0.1:5080".</summary>
		public ReportServer(string host)
		{
			listener.Prefixes.Add(host.TrimEnd('/') + "/");
			listener.Start();
			listener.BeginGetContext(Answer, null);
		}

		/// <summary>The forms posted so far, in order.</summary>
		public List<Dictionary<string, string>> Reports { get { lock (reports) return new List<Dictionary<string, string>>(reports); } }

		void Answer(IAsyncResult result)
		{
			HttpListenerContext context;
			try { context = listener.EndGetContext(result); }
			catch (Exception) { return; }
			listener.BeginGetContext(Answer, null);
			string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
			Dictionary<string, string> form = new Dictionary<string, string>();
			foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				string[] kv = pair.Split('=', 2);
				form[WebUtility.UrlDecode(kv[0])] = kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : "";
			}
			lock (reports) reports.Add(form);
			byte[] ok = Encoding.UTF8.GetBytes("ok");
			context.Response.OutputStream.Write(ok, 0, ok.Length);
			context.Response.Close();
		}

		public void Dispose() { listener.Close(); }
	}
}
