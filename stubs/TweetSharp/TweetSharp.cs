// Stand-in for TweetSharp (the Twitter client library): a plain stand-in for the sign-in service with no network.
// Request and access tokens are made up locally from a counter and random hex. GetAccessToken gives a token
// with UserId > 0 for a non-empty PIN and null for an empty one (the game then shows "Submission Failed").
// SendTweet prints "tweet: <text>" on standard output, and only after AuthenticateWith was given a non-empty
// token and secret. The token types are plain classes with public get/set properties, so XmlSerializer
// round-trips them (SettingsModel in /Documents/setting.xml).
using System;
using System.Threading;

namespace TweetSharp
{
	public class OAuthRequestToken
	{
		public string Token { get; set; }
		public string TokenSecret { get; set; }
	}

	public class OAuthAccessToken
	{
		public string Token { get; set; }
		public string TokenSecret { get; set; }
		public int UserId { get; set; }
	}

	public class SendTweetOptions
	{
		public string Status { get; set; }
	}

	public class TwitterStatus
	{
	}

	public class TwitterService
	{
		static int counter;

		string token;
		string tokenSecret;

		// The consumer key and secret are not checked.
		public TwitterService (string consumerKey, string consumerSecret)
		{
		}

		public void AuthenticateWith (string token, string tokenSecret)
		{
			this.token = token;
			this.tokenSecret = tokenSecret;
		}

		public OAuthRequestToken GetRequestToken ()
		{
			return new OAuthRequestToken { Token = MakeToken ("request"), TokenSecret = MakeToken ("secret") };
		}

		public Uri GetAuthorizationUri (OAuthRequestToken oauth)
		{
			return new Uri ("https://api.twitter.example/oauth/authorize?oauth_token=" + Uri.EscapeDataString (oauth.Token ?? ""));
		}

		public OAuthAccessToken GetAccessToken (OAuthRequestToken requestToken, string verifier)
		{
			if (requestToken == null || string.IsNullOrWhiteSpace (verifier))
				return null;
			int n = Interlocked.Increment (ref counter);
			return new OAuthAccessToken { Token = MakeToken ("access"), TokenSecret = MakeToken ("secret"), UserId = 100000 + n };
		}

		public TwitterStatus SendTweet (SendTweetOptions options)
		{
			if (string.IsNullOrEmpty (token) || string.IsNullOrEmpty (tokenSecret))
				return null;
			if (options == null || string.IsNullOrEmpty (options.Status))
				return null;
			Console.WriteLine ("tweet: " + options.Status);
			return new TwitterStatus ();
		}

		static string MakeToken (string kind)
		{
			return kind + "-" + Interlocked.Increment (ref counter) + "-" + Guid.NewGuid ().ToString ("N").Substring (0, 16);
		}
	}
}
