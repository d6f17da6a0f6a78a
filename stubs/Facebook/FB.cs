// Stand-in for the Facebook Unity SDK (Facebook.Unity): init succeeds; a login signs in one local account, whose id, name and friends
// are the settings FACEBOOK_USER_ID (default "1"), FACEBOOK_USER_NAME (default "Player"), FACEBOOK_FRIENDS and FACEBOOK_INVITABLE_FRIENDS
// ("id:name,id:name", default none); the graph paths the game asks are answered from them. Without a session every call answers "not logged in".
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

	// The session token of the signed-in account; null when nobody is signed in.
	public class AccessToken
	{
		internal AccessToken(string userId)
		{
			UserId = userId;
		}

		public static AccessToken CurrentAccessToken { get; internal set; }

		public string UserId { get; private set; }
	}

	public static class FB
	{
		const string NOT_LOGGED_IN = "not logged in";

		// The last request or post id given out.
		static int s_nLastId;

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

		// The user signs in with the local account at once; the session lasts until LogOut.
		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			AccessToken.CurrentAccessToken = new AccessToken(Setting("FACEBOOK_USER_ID", "1"));
			Answer(callback, () => new Dictionary<string, object> { { "user_id", AccessToken.CurrentAccessToken.UserId } });
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
		}

		// The link is posted to the account's feed.
		public static void FeedShare(string toId, Uri link, string linkName, string linkCaption, string linkDescription, Uri picture, string mediaSource, FacebookDelegate<IShareResult> callback)
		{
			Answer(callback, () => new Dictionary<string, object> { { "postId", AccessToken.CurrentAccessToken.UserId + "_" + ++s_nLastId } });
		}

		// The request goes to the recipients it was given.
		public static void AppRequest(string message, IEnumerable<string> to, IEnumerable<object> filters, IEnumerable<string> excludeIds, int? maxRecipients, string data, string title, FacebookDelegate<IAppRequestResult> callback)
		{
			Answer(callback, () => new Dictionary<string, object> { { "request", (++s_nLastId).ToString() }, { "to", new List<object>(to) } });
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
		{
			Answer(callback, () => Graph(query, method));
		}

		// App events go nowhere.
		public static void LogAppEvent(string logEvent, float? valueToSum, Dictionary<string, object> parameters)
		{
		}

		// The graph paths the game asks: the account's profile, its friends who play, its friends to invite, the requests
		// it received (none: nobody else plays here) and the deletion of one; null for any other.
		static Dictionary<string, object> Graph(string query, HttpMethod method)
		{
			if (method == HttpMethod.DELETE)
			{
				return new Dictionary<string, object> { { "success", true } };
			}
			switch (query)
			{
				case "/me/?fields=name,email":
					return new Dictionary<string, object> { { "id", AccessToken.CurrentAccessToken.UserId }, { "name", Setting("FACEBOOK_USER_NAME", "Player") } };
				case "/me/friends":
					return Friends(Setting("FACEBOOK_FRIENDS", ""));
				case "/me/invitable_friends":
					return Friends(Setting("FACEBOOK_INVITABLE_FRIENDS", ""));
				case "/me/apprequests":
					return Friends("");
			}
			return null;
		}

		// "id:name,id:name" as the graph's { data: [ { id, name } ] }.
		static Dictionary<string, object> Friends(string list)
		{
			List<object> data = new List<object>();
			foreach (string friend in list.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] idName = friend.Split(new[] { ':' }, 2);
				data.Add(new Dictionary<string, object> { { "id", idName[0] }, { "name", (idName.Length > 1) ? idName[1] : string.Empty } });
			}
			return new Dictionary<string, object> { { "data", data } };
		}

		static string Setting(string name, string defaultValue)
		{
			string value = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(value) ? defaultValue : value;
		}

		// Without a session the answer is "not logged in"; a path the graph does not know answers an error.
		static void Answer<T>(FacebookDelegate<T> callback, Func<Dictionary<string, object>> result) where T : IResult
		{
			Dictionary<string, object> dic = IsLoggedIn ? result() : null;
			if (callback != null)
			{
				callback((T)(IResult)new Result(!IsLoggedIn ? NOT_LOGGED_IN : (dic == null) ? "unknown path" : null, dic));
			}
		}

		// No dialog is ever shown, so nothing is cancelled.
		sealed class Result : ILoginResult, IShareResult, IAppRequestResult, IGraphResult
		{
			public Result(string error, Dictionary<string, object> result)
			{
				Error = error;
				ResultDictionary = result;
			}

			public string Error { get; private set; }

			public IDictionary<string, object> ResultDictionary { get; private set; }

			public bool Cancelled { get { return false; } }
		}
	}
}
