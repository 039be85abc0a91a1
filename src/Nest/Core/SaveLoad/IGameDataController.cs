using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using UntamedTactics.Overworld.Domain.GameDesign.Quests;
using GameDesignData = UntamedTactics.Overworld.Domain.GameDesign.GameDesign;
using Unit = UntamedTactics.Overworld.Domain.GameDesign.Unit;

namespace Nest.Core.SaveLoad
{
    /// <summary>
    /// Gives the design data by id: each lookup returns a new runtime object built from the design
    /// card with that name or display name, or null when there is none of the asked type.
    /// </summary>
    public interface IGameDataController
    {
        GameDesignData GameDesign { get; }

        bool HasData(string staticId);

        AbilityData GetDefaultAbility(string staticId);

        Quest GetDefaultQuest(string staticId);

        LootItem GetDefaultLoot(string staticId);

        DataObject GetDefaultBuff(string staticId);

        Unit GetDefaultUnit(string staticId);

        Obstacle GetDefaultObstacle(string staticId);

        DataObject GetDefaultObject(string staticId);

        DataObject GetDefaultObjectEncounter(string staticId);
    }
}
