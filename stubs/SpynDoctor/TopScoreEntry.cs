// Stand-in for the SpynDoctor highscore library: the top-score lists are real logic;
// the online sync between consoles is a stand-in that syncs with nobody.
using System;

namespace SpynDoctor
{
    /// <summary>
    /// One score in a top-score list: who made it, how much, and in which round.
    /// </summary>
    public class TopScoreEntry
    {
        private string gamertag;
        private int score;
        private int round;

        public TopScoreEntry(string gamertag, int score, int round)
        {
            this.gamertag = gamertag;
            this.score = score;
            this.round = round;
        }

        public string Gamertag
        {
            get { return gamertag; }
        }

        public int Score
        {
            get { return score; }
        }

        public int Round
        {
            get { return round; }
        }

        /// <summary>
        /// The 1-based rank this entry had the last time a page was filled with it.
        /// </summary>
        public int RankAtLastPageFill
        {
            get;
            internal set;
        }
    }
}
