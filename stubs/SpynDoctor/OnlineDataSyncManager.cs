// Stand-in for the SpynDoctor highscore library: the top-score lists are real logic;
// the online sync between consoles is a stand-in that syncs with nobody.
using System;

using Microsoft.Xna.Framework.GamerServices;

namespace SpynDoctor
{
    public delegate void AfterStopDelegate();

    /// <summary>
    /// Would share top scores with other consoles; this stand-in has no network and
    /// syncs with nobody, so starting and stopping only keep the calls working.
    /// </summary>
    public class OnlineDataSyncManager
    {
        public OnlineDataSyncManager()
        {
        }

        public void start(SignedInGamer gamer, TopScoreListContainer container)
        {
            // Nobody to sync with: nothing to remember.
        }

        public void stop(AfterStopDelegate afterStop, bool waitForStop)
        {
            // Nothing is running, so the stop is complete at once.
            if (afterStop != null)
                afterStop();
        }
    }
}
