using System;

namespace UntamedTactics.Overworld.Domain.GameDesign.Quests
{
    using Campaign = UntamedTactics.Overworld.Domain.GameDesign.Campaign.Campaign;

    /// <summary>
    /// The story of a run: the campaign it follows and, for generated runs, the quest generated
    /// for it (the regional quest or the boss quest).
    /// </summary>
    [Serializable]
    public class Story : DataObject
    {
        public Campaign Campaign { get; set; }
        public Quest PGQuest { get; set; }
    }
}
