// Stand-in for Sce.PlayStation.Core.Services.Network (PSN sign-in): a plain stand-in with no network.
// The state starts at NotSignedIn; AuthGetTicket signs in at once and State becomes NP_ONLINE.
// The two login-failure states exist for the game's checks (Web.CheckPSNFailed) and are never entered.
using System;

namespace Sce.PlayStation.Core.Services
{
	public enum NetworkState
	{
		NotSignedIn,
		NP_ONLINE,
		LoginFailure,
		LoginInternalFailure,
	}

	public static class Network
	{
		public static NetworkState State { get; private set; }

		public static void AuthGetTicket ()
		{
			State = NetworkState.NP_ONLINE;
		}
	}
}
