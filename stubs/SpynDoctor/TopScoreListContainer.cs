// Stand-in for the SpynDoctor highscore library: the top-score lists are real logic;
// the online sync between consoles is a stand-in that syncs with nobody.
using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework.GamerServices;

namespace SpynDoctor
{
    /// <summary>
    /// A set of top-score lists, each sorted best first with one entry per gamertag.
    /// </summary>
    public class TopScoreListContainer
    {
        private List<TopScoreEntry>[] lists;
        private int maxEntries;

        public TopScoreListContainer(int numberOfLists, int maxEntriesPerList)
        {
            maxEntries = maxEntriesPerList;
            lists = new List<TopScoreEntry>[numberOfLists];
            for (int i = 0; i < numberOfLists; i++)
                lists[i] = new List<TopScoreEntry>();
        }

        /// <summary>
        /// Reads the container back from what save wrote.
        /// </summary>
        public TopScoreListContainer(BinaryReader reader)
        {
            int numberOfLists = reader.ReadInt32();
            maxEntries = reader.ReadInt32();

            lists = new List<TopScoreEntry>[numberOfLists];
            for (int i = 0; i < numberOfLists; i++)
            {
                int count = reader.ReadInt32();

                lists[i] = new List<TopScoreEntry>(count);
                for (int j = 0; j < count; j++)
                {
                    string gamertag = reader.ReadString();
                    int score = reader.ReadInt32();
                    int round = reader.ReadInt32();
                    lists[i].Add(new TopScoreEntry(gamertag, score, round));
                }
            }
        }

        /// <summary>
        /// Writes the list count, the max entries, then each list's entries
        /// (count, then gamertag, score and round of each).
        /// </summary>
        public void save(BinaryWriter writer)
        {
            writer.Write(lists.Length);
            writer.Write(maxEntries);
            foreach (List<TopScoreEntry> list in lists)
            {
                writer.Write(list.Count);
                foreach (TopScoreEntry entry in list)
                {
                    writer.Write(entry.Gamertag);
                    writer.Write(entry.Score);
                    writer.Write(entry.Round);
                }
            }
        }

        public void addEntry(int listIndex, TopScoreEntry entry, OnlineDataSyncManager syncManager)
        {
            List<TopScoreEntry> list = lists[listIndex];
            int existing = indexOfGamertag(list, entry.Gamertag);
            if (existing >= 0)
            {
                if (entry.Score <= list[existing].Score)
                    return;
                list.RemoveAt(existing);
            }

            // Insert after every entry with an equal or better score, so earlier ties stay ahead.
            int position = 0;
            while (position < list.Count && list[position].Score >= entry.Score)
                position++;
            list.Insert(position, entry);

            if (list.Count > maxEntries)
                list.RemoveRange(maxEntries, list.Count - maxEntries);
        }

        public bool containsEntryForGamertag(int listIndex, string gamertag)
        {
            return indexOfGamertag(lists[listIndex], gamertag) >= 0;
        }

        public int currentScoreForGamertag(int listIndex, string gamertag)
        {
            List<TopScoreEntry> list = lists[listIndex];
            int index = indexOfGamertag(list, gamertag);
            return index < 0 ? -1 : list[index].Score;
        }

        /// <summary>
        /// The score to beat next: the entry just above the gamertag's, its own when first,
        /// the lowest in the list when it has no entry, -1 on an empty list.
        /// </summary>
        public int targetScoreForGamertag(int listIndex, string gamertag)
        {
            List<TopScoreEntry> list = lists[listIndex];
            if (list.Count == 0)
                return -1;

            int index = indexOfGamertag(list, gamertag);
            if (index < 0)
                return list[list.Count - 1].Score;
            return list[index == 0 ? 0 : index - 1].Score;
        }

        public int getFullListSize(int listIndex)
        {
            return lists[listIndex].Count;
        }

        public int getFilteredListSize(int listIndex, SignedInGamer gamer)
        {
            return getFilteredList(listIndex, gamer).Count;
        }

        public void fillPageFromFullList(int listIndex, int pageIndex, TopScoreEntry[] page)
        {
            fillPage(lists[listIndex], pageIndex, page);
        }

        public void fillPageFromFilteredList(int listIndex, int pageIndex, TopScoreEntry[] page, SignedInGamer gamer)
        {
            fillPage(getFilteredList(listIndex, gamer), pageIndex, page);
        }

        public int fillPageThatContainsGamertagFromFullList(int listIndex, TopScoreEntry[] page, string gamertag)
        {
            return fillPageThatContains(lists[listIndex], page, gamertag);
        }

        public int fillPageThatContainsGamertagFromFilteredList(int listIndex, TopScoreEntry[] page, SignedInGamer gamer)
        {
            return fillPageThatContains(getFilteredList(listIndex, gamer), page, gamer == null ? null : gamer.Gamertag);
        }

        /// <summary>
        /// The gamer's entries and those of the gamer's friends; the stand-in profile
        /// has no friends, so only the gamer's own entry.
        /// </summary>
        private List<TopScoreEntry> getFilteredList(int listIndex, SignedInGamer gamer)
        {
            List<TopScoreEntry> filtered = new List<TopScoreEntry>();
            if (gamer == null)
                return filtered;

            foreach (TopScoreEntry entry in lists[listIndex])
            {
                if (entry.Gamertag == gamer.Gamertag)
                    filtered.Add(entry);
            }
            return filtered;
        }

        private static int indexOfGamertag(List<TopScoreEntry> list, string gamertag)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Gamertag == gamertag)
                    return i;
            }
            return -1;
        }

        private static int fillPageThatContains(List<TopScoreEntry> source, TopScoreEntry[] page, string gamertag)
        {
            int index = indexOfGamertag(source, gamertag);
            int pageIndex = index < 0 ? 0 : index / page.Length;
            fillPage(source, pageIndex, page);
            return pageIndex;
        }

        /// <summary>
        /// Fills page pageIndex from source; slots past the end become null, and each
        /// entry placed gets its 1-based position in source as its rank.
        /// </summary>
        private static void fillPage(List<TopScoreEntry> source, int pageIndex, TopScoreEntry[] page)
        {
            for (int i = 0; i < page.Length; i++)
            {
                int position = pageIndex * page.Length + i;
                if (position < source.Count)
                {
                    page[i] = source[position];
                    page[i].RankAtLastPageFill = position + 1;
                }
                else
                {
                    page[i] = null;
                }
            }
        }
    }
}
