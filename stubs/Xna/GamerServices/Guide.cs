// Stand-in for XNA 3.1 Microsoft.Xna.Framework.GamerServices.Guide and GamerServicesComponent: always a trial, no dialogs, one storage device.
using System;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        // The licence check stays in force: nothing here clears it (only a test may, by reflection).
        static volatile bool _isTrialMode = true;
        static readonly StorageDevice _storageDevice = new StorageDevice();

        public static bool IsTrialMode => _isTrialMode;

        // No sign-in dialog: the one gamer stays signed in and off LIVE.
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
        }

        // No marketplace: nothing can be bought, so trial mode stays on.
        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        // The selector completes at once: the callback runs on the calling thread before this returns.
        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            return AsyncResults.Done(_storageDevice, callback, state);
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result) => AsyncResults.End<StorageDevice>(result);
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game)
        {
        }
    }
}
