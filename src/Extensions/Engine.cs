using Microsoft.Xna.Framework.Graphics;
using EasyStorage;
using SpynDoctor;

namespace Extensions
{
    /// <summary>
    /// Game-wide state shared by the screens: the graphics device, the profile and storage
    /// choices made on the press-start screen, and the highscore lists with their sync.
    /// </summary>
    public static class Engine
    {
        public static GraphicsDevice GraphicsDevice;

        /// <summary>
        /// Set when the player chose to play without signing in.
        /// </summary>
        public static bool NoProfile = false;
        public static SaveDevice SaveDevice;

        public static bool highscoresEnabled = false;
        public static TopScoreListContainer mScores;
        public static OnlineDataSyncManager mSyncManager;

        public static string containerName = "AvatarFind";
        public static string storage_highscores = "highscores.dat";
        public static string storage_stats = "stats.txt";
        public static string storage_options = "options.txt";

        public static bool attemptedFullGameSetup = false;
        public static bool settingUpFullGame = false;
        public static bool wasTrialMode = false;
        public static bool wantsToBuyGame = false;
    }
}
