/*
 * Extension helpers on PlayerIndex that each look up the gamer signed in on that controller; a
 * null entry means nobody is signed in, and the helpers then fall back to false or "Guest".
 */
namespace Extensions {
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.GamerServices;

    public static class PlayerIndexExtensions {
        public static bool CanBuyGame(this PlayerIndex player)
        {
            var signedInGamer = Gamer.SignedInGamers[player];
            return signedInGamer != null && signedInGamer.Privileges.AllowPurchaseContent;
        }

        public static bool OnlineEnabledAndNotGuest(this PlayerIndex player)
        {
            var signedInGamer = Gamer.SignedInGamers[player];
            // All four checks must pass: a signed-in, non-guest profile, on Live, allowed online
            // sessions.
            return signedInGamer != null && !signedInGamer.IsGuest && signedInGamer.Privileges.AllowOnlineSessions && signedInGamer.IsSignedInToLive;
        }

        public static string Gamertag(this PlayerIndex player)
        {
            var signedInGamer = Gamer.SignedInGamers[player];
            return signedInGamer != null ? signedInGamer.Gamertag : "Guest";
        }
    }
}
