// Stands in for the Facebook SDK for Unity (namespace Facebook.Unity): log-in, log-out and Graph API calls, answered at
// once on this machine. A log-in always succeeds with a local user; the Graph API answers what a test put in
// GraphAnswers for the query, else an empty "data" list. Log-in and log-out are recorded ("fb login", "fb logout").
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod { GET }

	public interface IResult
	{
		string Error { get; }
		IDictionary<string, object> ResultDictionary { get; }
	}

	public interface ILoginResult : IResult { }

	public interface IGraphResult : IResult { }

	public static class FB
	{
		/// <summary>What the Graph API answers, by query (set by tests).</summary>
		public static readonly Dictionary<string, IDictionary<string, object>> GraphAnswers = new Dictionary<string, IDictionary<string, object>>();

		public static bool IsLoggedIn { get; private set; }

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			IsLoggedIn = true;
			Host.Record("fb login");
			callback(new Result(new Dictionary<string, object>() { { "user_id", "local" } }));
		}

		public static void LogOut()
		{
			IsLoggedIn = false;
			Host.Record("fb logout");
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
		{
			IDictionary<string, object> answer;
			if (!GraphAnswers.TryGetValue(query, out answer))
				answer = new Dictionary<string, object>() { { "data", new List<object>() } };
			callback(new Result(answer));
		}

		private class Result : ILoginResult, IGraphResult
		{
			public Result(IDictionary<string, object> dictionary) { ResultDictionary = dictionary; }
			public string Error { get { return null; } }
			public IDictionary<string, object> ResultDictionary { get; private set; }
		}
	}
}
