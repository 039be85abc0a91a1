/*
 * Lists the game events a TriggerData can name, from battle and round flow through unit turns,
 * movement, damage outcomes and status effects to player rewards.
 */
namespace Nest.Core.Domain.Messages
{
    /// <summary>
    /// The names of the game events (TriggerData.TriggerType is the member's name).
    /// </summary>
    public enum TriggerType
    {
        /// <summary>
        /// Members take implicit values counting up from zero, so inserting or reordering one
        /// renumbers those after it, and any value stored as a number would change meaning.
        /// </summary>
        BattleStart,
        BattleEnd,
        FightEnd,
        RoundEnd,
        LootingStart,
        LootingEnd,
        OnUnitTurn,
        OnUnitTurnStart,
        OnUnitTurnEnd,
        OnUnitStartMove,
        OnUnitEndMove,
        OnUnitUseAbility,
        OnAbilityResolve,
        OnUnitHealthUpdate,
        OnUnitDodged,
        OnUnitImmune,
        OnUnitResisted,
        OnUnitNoDamage,
        OnUnitTakeZeroDamage,
        OnUnitDeath,
        OnUnitSleeping,
        OnUnitWakeUp,
        OnUnitReaction,
        OnUnitSummoned,
        OnUnitTeleport,
        OnUnitPush,
        OnUnitPushStart,
        OnUnitPullStart,
        OnUnitPushPullEnd,
        OnEntityMove,
        OnEntityCollided,
        OnTileEffectApply,
        OnObstacleDestroyed,
        OnInteract,
        OnUnitApplyStatusEffect,
        OnUnitClearStatusEffect,
        OnUnitStatusEffectsUpdate,
        UpdateParleyMeter,
        OnPlayerReceiveGold,
        OnPlayerReceiveUpgrades,
        OnPlayerReceiveArtefacts
    }
}
