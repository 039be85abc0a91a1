using System;
using System.Collections.Generic;
using System.Linq;

namespace UntamedTactics.Overworld.Domain.GameDesign
{
    /// <summary>
    /// One campaign chapter: its quests in order, and the names of the regions, paths and rewards
    /// it uses. (Inside this namespace "Quest" names the Quest namespace, hence Quests.Quest.)
    /// </summary>
    [Serializable]
    public class Chapter : DataObject
    {
        public List<Quests.Quest> Quests { get; set; } = new List<Quests.Quest>();

        /// <summary>
        /// Encounter played when the chapter opens, or null.
        /// </summary>
        public WorldSetup.Encounter IntroEncounter { get; set; }

        public List<string> AvailableRegions { get; set; } = new List<string>();
        public List<string> AvailablePaths { get; set; } = new List<string>();
        public List<string> Rewards { get; set; } = new List<string>();
        public int RegionsRequired { get; set; }
        public PartyLocation DefaultPartyLocation { get; set; }
        public bool DisableCampVisit { get; set; }
        public int ChapterNumber { get; set; }

        /// <summary>
        /// The quests already completed, in chapter order.
        /// </summary>
        public List<Quests.Quest> CompletedQuests
        {
            get { return (Quests ?? new List<Quests.Quest>()).Where(q => q != null && q.IsComplete).ToList(); }
        }

        /// <summary>
        /// The first quest not completed yet, or null when all are done.
        /// </summary>
        public Quests.Quest ActiveQuest
        {
            get { return Quests?.FirstOrDefault(q => q != null && !q.IsComplete); }
        }

        /// <summary>
        /// True when every quest of the chapter is completed.
        /// </summary>
        public bool IsComplete
        {
            get { return Quests != null && Quests.All(q => q == null || q.IsComplete); }
        }

        /// <summary>
        /// Marks every quest of the chapter completed.
        /// </summary>
        public void CompleteChapter()
        {
            Quests?.Where(q => q != null).ToList().ForEach(q => q.IsComplete = true);
        }

        /// <summary>
        /// Marks every quest but the last (the boss) completed and reopens the last one.
        /// </summary>
        public void CompleteChapterUntilLastBoss()
        {
            if (Quests == null || Quests.Count == 0) return;

            for (var i = 0; i < Quests.Count; i++)
            {
                if (Quests[i] == null) continue;
                Quests[i].IsComplete = i < Quests.Count - 1;
            }
        }

        /// <summary>
        /// Reopens every quest of the chapter.
        /// </summary>
        public void Reset()
        {
            Quests?.Where(q => q != null).ToList().ForEach(q => q.IsComplete = false);
        }
    }
}
