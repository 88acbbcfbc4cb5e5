// Stand-in for Sce.PlayStation.HighLevel.JsonHelper (the PSM network-services JSON helper) and the scoreboard
// server behind it: a plain stand-in with no network. Each request is answered from the JSON store file
// scoreboard.json, copied next to the program as Services/scoreboard.json (read from AppContext.BaseDirectory).
// The environment variable SCOREBOARD_STORE=path names another store file instead.
// The store and every response have the same shape (a response adds "error", "" when fine):
//   { "error": "", "username": "<signed-in user>",
//     "scoreboard": { "<token>": { "<type>": [ { "user": "..", "score": "..", "metadata": ".." }, ... ] } } }
// type is "4" all time, "3" monthly, "2" weekly, "1" daily and "f" friends; rows are in rank order and score and
// metadata are strings. A Scoreboard request gets the asked tokens and types, at most limit rows each (0: all);
// a ScoreboardFriends request gets the "f" board of the asked tokens. BeginGetResponse answers like a server over
// the network: the callback runs on the game's main loop a few frames later (StandIn.MainLoop).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace Sce.PlayStation.HighLevel.JsonHelper
{
	public enum NetworkServiceType
	{
		Scoreboard,
		ScoreboardFriends,
	}

	// The values are the type keys of the response ("4" all time ... "1" daily).
	public enum NetworkScoreboardType
	{
		Daily = 1,
		Weekly = 2,
		Monthly = 3,
		AllTime = 4,
	}

	public class NetworkGetRequestData
	{
		public NetworkServiceType serviceType;
		public string[] scoreboardTokens;
		public NetworkScoreboardType[] scoreboardTypes;
		public int limit;
	}

	public class NetworkResponseData
	{
		public struct ScoreData
		{
			public string user;
			public string score;
			public string metadata;
		}

		public string error = "";
		public string username = "";
		public Dictionary<string, Dictionary<string, List<ScoreData>>> scoreboard = new Dictionary<string, Dictionary<string, List<ScoreData>>> ();
	}

	public static class JsonHelper
	{
		const string StoreVariable = "SCOREBOARD_STORE";

		static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

		// The application key is not checked.
		public static void Initialize (string applicationToken)
		{
		}

		public static NetworkRequest CreateRequest (NetworkGetRequestData data)
		{
			return new NetworkRequest (data);
		}

		public static NetworkResponseData Parse (string jsonResponse)
		{
			NetworkResponseData data;
			try {
				data = JsonSerializer.Deserialize<NetworkResponseData> (jsonResponse ?? "", options);
			} catch (JsonException e) {
				return new NetworkResponseData { error = "not JSON: " + e.Message };
			}
			if (data == null)
				return new NetworkResponseData { error = "empty response" };
			if (data.error == null)
				data.error = "";
			if (data.username == null)
				data.username = "";
			if (data.scoreboard == null)
				data.scoreboard = new Dictionary<string, Dictionary<string, List<NetworkResponseData.ScoreData>>> ();
			return data;
		}

		static string StorePath ()
		{
			string path = System.Environment.GetEnvironmentVariable (StoreVariable);
			if (!string.IsNullOrEmpty (path))
				return path;
			return Path.Combine (AppContext.BaseDirectory, "Services", "scoreboard.json");
		}

		// The server: the response text for one request, from the store file.
		internal static string Answer (NetworkGetRequestData request)
		{
			var response = new NetworkResponseData ();
			string path = StorePath ();
			if (!File.Exists (path)) {
				response.error = "scoreboard store not found: " + path;
				return JsonSerializer.Serialize (response, options);
			}
			NetworkResponseData store = Parse (File.ReadAllText (path));
			if (store.error.Length > 0) {
				response.error = "scoreboard store " + path + ": " + store.error;
				return JsonSerializer.Serialize (response, options);
			}
			response.username = store.username;

			string[] types;
			if (request.serviceType == NetworkServiceType.ScoreboardFriends)
				types = new string[] { "f" };
			else if (request.scoreboardTypes == null || request.scoreboardTypes.Length == 0)
				types = new string[] { "4", "3", "2", "1" };
			else
				types = request.scoreboardTypes.Select (t => ((int)t).ToString ()).ToArray ();

			foreach (string token in request.scoreboardTokens ?? new string[0]) {
				Dictionary<string, List<NetworkResponseData.ScoreData>> stored;
				if (token == null || !store.scoreboard.TryGetValue (token, out stored) || stored == null) {
					response.error = "no scoreboard " + token;
					continue;
				}
				var boards = new Dictionary<string, List<NetworkResponseData.ScoreData>> ();
				foreach (string type in types) {
					List<NetworkResponseData.ScoreData> rows;
					if (!stored.TryGetValue (type, out rows) || rows == null)
						continue;
					IEnumerable<NetworkResponseData.ScoreData> taken = rows;
					if (request.limit > 0)
						taken = rows.Take (request.limit);
					boards[type] = taken.Select (r => new NetworkResponseData.ScoreData {
						user = r.user ?? "", score = r.score ?? "", metadata = r.metadata ?? ""
					}).ToList ();
				}
				response.scoreboard[token] = boards;
			}
			return JsonSerializer.Serialize (response, options);
		}
	}

	public class NetworkRequest : IDisposable
	{
		readonly NetworkGetRequestData data;
		string answer;
		bool disposed;

		/// <summary>The answer reaches the game's main loop this many frames after the request.</summary>
		const int AnswerFrames = 10;

		internal NetworkRequest (NetworkGetRequestData data)
		{
			this.data = data ?? new NetworkGetRequestData ();
		}

		public IAsyncResult BeginGetResponse (AsyncCallback callback)
		{
			if (disposed)
				throw new ObjectDisposedException ("NetworkRequest");
			answer = JsonHelper.Answer (data);
			var result = new CompletedResult (this);
			if (callback != null)
				StandIn.MainLoop.Post (() => callback (result), AnswerFrames);
			return result;
		}

		public NetworkResponse EndGetResponse (IAsyncResult r)
		{
			if (answer == null)
				throw new InvalidOperationException ("EndGetResponse before BeginGetResponse");
			return new NetworkResponse (answer);
		}

		public void Dispose ()
		{
			disposed = true;
		}

		class CompletedResult : IAsyncResult
		{
			WaitHandle handle;

			public CompletedResult (object state)
			{
				AsyncState = state;
			}

			public object AsyncState { get; private set; }
			public bool CompletedSynchronously { get { return false; } }
			public bool IsCompleted { get { return true; } }

			public WaitHandle AsyncWaitHandle {
				get {
					if (handle == null)
						handle = new ManualResetEvent (true);
					return handle;
				}
			}
		}
	}

	public class NetworkResponse : IDisposable
	{
		readonly string text;

		internal NetworkResponse (string text)
		{
			this.text = text;
		}

		public StreamReader GetStreamReader ()
		{
			return new StreamReader (new MemoryStream (Encoding.UTF8.GetBytes (text)), Encoding.UTF8);
		}

		public void Dispose ()
		{
		}
	}
}
