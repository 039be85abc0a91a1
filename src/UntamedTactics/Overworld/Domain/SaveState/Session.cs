using System;
using System.Collections.Generic;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Quests;
using UntamedTactics.Overworld.Domain.GameDesign.WorldSetup;
using Camp = UntamedTactics.Overworld.Domain.GameDesign.Camp.Camp;

namespace UntamedTactics.Overworld.Domain.SaveState
{
    /// <summary>
    /// One run: the party, the world, the story and camp, and how far it has come.
    /// </summary>
    [Serializable]
    public class Session : DataObject
    {
        /// <summary>
        /// True for a campaign chapter, false for a generated adventure.
        /// </summary>
        public bool IsCampaign { get; set; }

        /// <summary>
        /// Set once the party is chosen.
        /// </summary>
        public bool HasStarted { get; set; }

        public bool IsComplete { get; set; }

        /// <summary>
        /// Seconds played in this run.
        /// </summary>
        public float TotalTime { get; set; }

        /// <summary>
        /// The difficulty chosen for the run (0-3, see Difficulty).
        /// </summary>
        public int StartingDifficulty { get; set; }

        public Party Party { get; set; }

        public World World { get; set; }

        public Story Story { get; set; }

        public Camp Camp { get; set; }

        public SessionSetup Setup { get; set; } = new SessionSetup();

        /// <summary>
        /// The encounter being played, or null.
        /// </summary>
        public Encounter CurrentEncounter { get; set; }

        /// <summary>
        /// The score of the finished run, one line per source.
        /// </summary>
        public List<Tuple<string, int>> ScoreBreakdown { get; set; } = new List<Tuple<string, int>>();

        public Session()
        {
        }

        /// <summary>
        /// Whether the finished run was won.
        /// </summary>
        public bool IsWon { get; set; }

        /// <summary>
        /// Ends the run, won or lost, and scores it.
        /// </summary>
        /// <remarks>
        /// The score: 10 a completed region, 5 a party level, 25 for a win.
        /// </remarks>
        public void CompleteSession(bool won)
        {
            IsComplete = true;
            IsWon = won;

            ScoreBreakdown = new List<Tuple<string, int>>();
            var regions = World?.Regions?.FindAll(r => r != null && r.IsComplete).Count ?? 0;
            ScoreBreakdown.Add(Tuple.Create("Regions completed", regions * 10));
            ScoreBreakdown.Add(Tuple.Create("Party level", (Party?.Level ?? 0) * 5));
            if (won)
            {
                ScoreBreakdown.Add(Tuple.Create("Victory", 25));
            }
        }

        public SessionReport GenerateSessionReport()
        {
            throw new NotImplementedException();
        }
    }
}
