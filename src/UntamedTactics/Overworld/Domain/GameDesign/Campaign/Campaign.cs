using System;
using System.Collections.Generic;
using System.Linq;

namespace UntamedTactics.Overworld.Domain.GameDesign.Campaign
{
    using UntamedTactics.Overworld.Domain.GameDesign.Quests;

    /// <summary>
    /// The story campaign kept on the account: its chapters, the chapter being played, and the
    /// choices the player made in dialogue.
    /// </summary>
    [Serializable]
    public class Campaign : DataObject
    {
        public List<Chapter> Chapters { get; set; } = new List<Chapter>();

        /// <summary>
        /// Index into Chapters of the chapter being played. It may equal Chapters.Count once every
        /// chapter is done; there is then no active chapter.
        /// </summary>
        public int CurrentChapterIndex { get; set; }

        /// <summary>
        /// Choices made in dialogue: choice id to the map id given with it (0 when none).
        /// </summary>
        public Dictionary<string, int> Choices { get; set; } = new Dictionary<string, int>();

        /// <summary>
        /// The chapter at CurrentChapterIndex, or null when the index is outside the list.
        /// </summary>
        public Chapter ActiveChapter
        {
            get
            {
                if (Chapters == null || CurrentChapterIndex < 0 || CurrentChapterIndex >= Chapters.Count)
                    return null;
                return Chapters[CurrentChapterIndex];
            }
        }

        /// <summary>
        /// The first open quest of the active chapter, or null.
        /// </summary>
        public Quest ActiveQuest
        {
            get { return ActiveChapter?.ActiveQuest; }
        }

        /// <summary>
        /// True when every chapter is complete.
        /// </summary>
        public bool IsComplete
        {
            get { return Chapters != null && Chapters.Count > 0 && Chapters.All(c => c == null || c.IsComplete); }
        }

        public void AddChoice(string choice)
        {
            AddChoice(choice, 0);
        }

        /// <summary>
        /// Records a choice with its map id; a repeated choice keeps the latest map id.
        /// </summary>
        public void AddChoice(string choice, int mapId)
        {
            if (string.IsNullOrEmpty(choice)) return;
            if (Choices == null) Choices = new Dictionary<string, int>();
            Choices[choice] = mapId;
        }

        /// <summary>
        /// True when the choice unlockId was made and, if a choice value is given, it was made with
        /// that map id (compared as text).
        /// </summary>
        public bool IsChoiceUnlocked(string unlockId, string choice)
        {
            if (Choices == null || string.IsNullOrEmpty(unlockId) || !Choices.ContainsKey(unlockId))
                return false;
            if (string.IsNullOrEmpty(choice))
                return true;
            return Choices[unlockId].ToString() == choice.Trim();
        }

        /// <summary>
        /// Reopens every chapter, clears the choices and goes back to the first chapter.
        /// </summary>
        public void Reset()
        {
            Chapters?.Where(c => c != null).ToList().ForEach(c => c.Reset());
            ResetChoices();
            CurrentChapterIndex = 0;
        }

        public void ResetChoices()
        {
            if (Choices == null) Choices = new Dictionary<string, int>();
            Choices.Clear();
        }

        /// <summary>
        /// Reopens the quests of the active chapter.
        /// </summary>
        public void ResetCurrentChapter()
        {
            ActiveChapter?.Reset();
        }

        /// <summary>
        /// Moves to the first chapter that is not complete (Chapters.Count when all are).
        /// </summary>
        public void LoadFirstIncompleteChapter()
        {
            if (Chapters == null)
            {
                CurrentChapterIndex = 0;
                return;
            }

            var index = Chapters.FindIndex(c => c != null && !c.IsComplete);
            CurrentChapterIndex = index >= 0 ? index : Chapters.Count;
        }

        /// <summary>
        /// Selects the chapter a run starts in: 999 means the first chapter not completed yet,
        /// another value that chapter's index.
        /// </summary>
        public void SetStartingChapterTo(int chapter)
        {
            if (chapter == 999)
            {
                LoadFirstIncompleteChapter();
                return;
            }

            CurrentChapterIndex = chapter;
        }

        /// <summary>
        /// Whether the campaign built from the design card differs from this saved one in its
        /// design (chapters, their regions, paths and rewards, their quests and the quests'
        /// encounters, places and flags). Progress (completed quests, chapter index, choices) is
        /// not compared. False for null.
        /// </summary>
        public bool HasUpdateFrom(Campaign campaign)
        {
            if (campaign == null) return false;
            return DesignSignature(this) != DesignSignature(campaign);
        }

        /// <summary>
        /// Takes the design card's chapters and quests while keeping progress: a quest stays
        /// completed when the chapter of the same name has a quest of the same name that was
        /// completed here. The chapter index (kept within the new chapters) and the choices stay.
        /// </summary>
        public void Update(Campaign campaign)
        {
            if (campaign == null) return;

            var completed = new HashSet<string>();
            foreach (var chapter in Chapters ?? new List<Chapter>())
            {
                if (chapter?.Quests == null) continue;
                foreach (var quest in chapter.Quests)
                {
                    if (quest != null && quest.IsComplete)
                        completed.Add(chapter.Name + "\n" + quest.Name);
                }
            }

            Name = campaign.Name;
            DisplayName = campaign.DisplayName;
            Chapters = campaign.Chapters ?? new List<Chapter>();

            foreach (var chapter in Chapters)
            {
                if (chapter?.Quests == null) continue;
                foreach (var quest in chapter.Quests)
                {
                    if (quest != null)
                        quest.IsComplete = completed.Contains(chapter.Name + "\n" + quest.Name);
                }
            }

            if (CurrentChapterIndex > Chapters.Count) CurrentChapterIndex = Chapters.Count;
            if (CurrentChapterIndex < 0) CurrentChapterIndex = 0;
            if (Choices == null) Choices = new Dictionary<string, int>();
        }

        private static string DesignSignature(Campaign campaign)
        {
            var parts = new List<string>();
            foreach (var c in campaign.Chapters ?? new List<Chapter>())
            {
                if (c == null)
                {
                    parts.Add("-");
                    continue;
                }

                parts.Add(string.Join("|", "C", c.Name, c.DisplayName, c.RegionsRequired, c.DefaultPartyLocation,
                    c.DisableCampVisit, c.ChapterNumber, c.IntroEncounter?.Name,
                    Join(c.AvailableRegions), Join(c.AvailablePaths), Join(c.Rewards)));

                foreach (var q in c.Quests ?? new List<Quest>())
                {
                    if (q == null)
                    {
                        parts.Add("-");
                        continue;
                    }

                    parts.Add(string.Join("|", "Q", q.Name, q.DisplayName, q.EncounterName, q.RegionName, q.BuildingName,
                        Join(q.RequiredCharacters), q.FinishesRegion, q.FinishesRun, q.IsLastBoss, q.ChoiceUnlock));
                }
            }

            return string.Join("\n", parts);
        }

        private static string Join(List<string> values)
        {
            return values == null ? "" : string.Join(",", values);
        }
    }
}
