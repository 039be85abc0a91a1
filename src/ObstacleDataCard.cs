/*
 * Designer-editable asset that builds a fresh Obstacle domain object each time Instance is read,
 * copying its flags and names and seeding its health attributes.
 */
using UnityEngine;
using Nest.Core.Domain.Data;
using UntamedTactics.Domain.Unit;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;

[CreateAssetMenu(menuName = "Design/Obstacle")]
public class ObstacleDataCard : DataCard
{
    [Range(1, 999)]
    public int Health = 5;
    public GameObject[] VisualPrefabs;
    public AudioClip[] OnDestroySounds;
    public AbilityDataCard AbilityOnDestroy;
    public bool IsUntargetable;
    public bool Destructible;
    public bool Movable;
    public bool DisablesTile;

    protected override DataObject Instance
    {
        get
        {
            var obstacle = new Obstacle
            {
                IsUntargetable = IsUntargetable,
                Destructible = Destructible,
                Movable = Movable,
                DisablesTile = DisablesTile,
                DisplayName = DisplayName,
                Name = Name,
                Health = Health,
            };
            // Health is written as both current and maximum health. For example, Health 5 gives
            // Health 5 and MaxHealth 5, so the obstacle starts at full health.
            obstacle.UpdateValue(UnitAttr.Health.ToString(), Health);
            obstacle.UpdateValue(UnitAttr.MaxHealth.ToString(), Health);
            // With no AbilityOnDestroy assigned, the attribute is stored as an empty string rather
            // than null.
            obstacle.UpdateValue(UnitAttr.AbilityOnDestroy.ToString(), AbilityOnDestroy?.Name ?? "");
            return obstacle;
        }
    }
}
