/*
 * Internal contract for platform-specific client setup: building a platform configuration and a
 * token client, and fetching player stats through a native pointer.
 */
using GooglePlayGames.Native.PInvoke;
using System;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames {
	internal delegate void ReportProgress(string id, double progress, Action<bool> callback);

    internal interface IClientImpl {

		PlatformConfiguration CreatePlatformConfiguration (PlayGamesClientConfiguration clientConfig);
		TokenClient CreateTokenClient (bool reset);

        void GetPlayerStats(IntPtr apiClientPtr, Action<CommonStatusCodes, PlayerStats> callback);
    }
}
