// Stand-in for the Facebook Unity SDK (Facebook.Unity): init succeeds, nobody is signed in; a login is cancelled and every call that needs a session answers "not logged in".
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void HideUnityDelegate(bool isUnityShown);

	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod
	{
		GET,
		DELETE,
	}

	public interface IResult
	{
		string Error { get; }

		IDictionary<string, object> ResultDictionary { get; }

		bool Cancelled { get; }
	}

	public interface ILoginResult : IResult
	{
	}

	public interface IShareResult : IResult
	{
	}

	public interface IAppRequestResult : IResult
	{
	}

	public interface IGraphResult : IResult
	{
	}

	// The session token; there is none, since no login ever succeeds.
	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; private set; }

		public string UserId { get; private set; }
	}

	public static class FB
	{
		const string NOT_LOGGED_IN = "not logged in";

		public static bool IsLoggedIn
		{
			get { return AccessToken.CurrentAccessToken != null; }
		}

		// Nothing to set up: init is done at once and reported; no overlay is ever shown, so onHideUnity is not called.
		public static void Init(string appId, bool cookie, bool logging, bool status, bool xfbml, bool frictionlessRequests, string authResponse, string javascriptSDKLocale, HideUnityDelegate onHideUnity, InitDelegate onInitComplete)
		{
			if (onInitComplete != null)
			{
				onInitComplete();
			}
		}

		// The user does not sign in: the login is answered as cancelled.
		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			if (callback != null)
			{
				callback(new Result(null, true));
			}
		}

		// There is no session to end.
		public static void LogOut()
		{
		}

		public static void FeedShare(string toId, Uri link, string linkName, string linkCaption, string linkDescription, Uri picture, string mediaSource, FacebookDelegate<IShareResult> callback)
		{
			if (callback != null)
			{
				callback(new Result(NOT_LOGGED_IN, false));
			}
		}

		public static void AppRequest(string message, IEnumerable<string> to, IEnumerable<object> filters, IEnumerable<string> excludeIds, int? maxRecipients, string data, string title, FacebookDelegate<IAppRequestResult> callback)
		{
			if (callback != null)
			{
				callback(new Result(NOT_LOGGED_IN, false));
			}
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
		{
			if (callback != null)
			{
				callback(new Result(NOT_LOGGED_IN, false));
			}
		}

		// App events go nowhere.
		public static void LogAppEvent(string logEvent, float? valueToSum, Dictionary<string, object> parameters)
		{
		}

		sealed class Result : ILoginResult, IShareResult, IAppRequestResult, IGraphResult
		{
			public Result(string error, bool cancelled)
			{
				Error = error;
				Cancelled = cancelled;
			}

			public string Error { get; private set; }

			public IDictionary<string, object> ResultDictionary { get { return null; } }

			public bool Cancelled { get; private set; }
		}
	}
}
