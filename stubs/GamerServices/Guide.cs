// Stand-in for the console's Guide: sign-in, trial and marketplace. The copy is unpaid, so
// IsTrialMode answers true unless a test's own call sets SimulateTrialMode to false; the
// marketplace buys nothing.
using System;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        static Guide()
        {
            SimulateTrialMode = true;
        }

        public static bool SimulateTrialMode { get; set; }

        public static bool IsTrialMode
        {
            get { return SimulateTrialMode; }
        }

        /// <summary>
        /// The stand-in opens no overlay, so the Guide is never in the way.
        /// </summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>
        /// Signs the user's local profile in on the first free controller.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            for (PlayerIndex index = PlayerIndex.One; index <= PlayerIndex.Four; index++)
            {
                if (Gamer.SignedInGamers[index] == null)
                {
                    SignedInGamer.OnSignedIn(new SignedInGamer(Environment.UserName, index));
                    return;
                }
            }
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
        }
    }
}
