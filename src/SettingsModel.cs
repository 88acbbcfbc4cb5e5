/*
 * Holds the TweetSharp OAuth request and access tokens that Twitter_Settings serializes to XML.
 */
using TweetSharp;

namespace VelbeNix
{
	public class SettingsModel
	{
		public OAuthRequestToken RequestToken
		{ get; set; }

		public OAuthAccessToken AccessToken
		{ get; set; }
	}
}
