using UntamedTactics.Overworld.Domain.GameDesign.Quests;
using UntamedTactics.Overworld.Domain.GameDesign.Region;
using UntamedTactics.Overworld.Domain.GameDesign.WorldSetup;

namespace UntamedTactics.Overworld.Domain
{
    /// <summary>
    /// Generates the parts of a run that are filled in while it is played.
    /// </summary>
    public interface IWorldBuilder
    {
        /// <summary>
        /// A quest for the region, taken from the quest pool.
        /// </summary>
        Quest GeneratePGQuest(Region region);

        /// <summary>
        /// The battle that ends the run.
        /// </summary>
        BattleEncounter GenerateBossEncounter();

        /// <summary>
        /// Chooses a path for the region and creates one region encounter per path node.
        /// </summary>
        void PopulateRegion(Region region);

        /// <summary>
        /// Assigns the encounter of a region node, once.
        /// </summary>
        void PopulateRegionEncounter(Region region, RegionEncounter regionEncounter);
    }
}
