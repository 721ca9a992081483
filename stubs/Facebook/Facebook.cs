// Stand-in for the Facebook SDK: initialisation, read-permission log-in and log-out, the profile
// (a first name and a blank picture) and posting complete at once through their callbacks, as the
// service would, and are printed; nothing leaves the machine.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod { GET, POST, DELETE }

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
		string RawResult { get; }
		IDictionary<string, object> ResultDictionary { get; }
	}

	public interface ILoginResult : IResult { }
	public interface IGraphResult : IResult { Texture2D Texture { get; } }

	class Result : ILoginResult, IGraphResult
	{
		public string Error { get; set; }
		public bool Cancelled { get; set; }
		public string RawResult { get; set; } = "";
		public IDictionary<string, object> ResultDictionary { get; set; } = new Dictionary<string, object>();
		public Texture2D Texture { get; set; }
	}

	public static class FB
	{
		static bool initialized, loggedIn;

		static FB()
		{
			Engine.Resetting += () => { initialized = false; loggedIn = false; };
		}

		public static bool IsInitialized { get { return initialized; } }
		public static bool IsLoggedIn { get { return loggedIn; } }

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			initialized = true;
			Debug.output("Facebook: initialized");
			onInitComplete?.Invoke();
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			loggedIn = true;
			Debug.output("Facebook: logged in");
			callback?.Invoke(new Result { RawResult = "{\"access_token\":\"local\"}" });
		}

		public static void LogOut()
		{
			loggedIn = false;
			Debug.output("Facebook: logged out");
		}

		/// <summary>"/me?fields=first_name" answers the first name; "/me/picture..." a blank picture; a POST is printed.</summary>
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, WWWForm formData = null)
		{
			Result r = new Result();
			if (!loggedIn) r.Error = "Not logged in";
			else if (method == HttpMethod.POST) { Debug.output("Facebook: posted to " + query); r.ResultDictionary["id"] = "local-post"; }
			else if (query.StartsWith("/me/picture")) r.Texture = new Texture2D(128, 128);
			else { r.ResultDictionary["first_name"] = "Player"; r.ResultDictionary["id"] = "local-user"; }
			callback?.Invoke(r);
		}
	}
}
