/*
 * Describes one hero kit. Instance builds a new HeroKit from the rune, ability and reaction cards,
 * while the visual fields stay on the asset and are not copied.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;

[CreateAssetMenu(menuName = "Design/Hero Kit")]
public class HeroKitDataCard : DataCard
{
    public List<AbilityDataCard> Abilities;
    public RuneDataCard Rune;
    public AbilityDataCard Reaction;
    
    [Header("Visual")]
    public GameObject VisualPrefab;
    public Sprite Portrait;
    public Sprite PortraitCircle;
    public GameObject UIVisualPrefab;
    /// <summary>
    /// Null ability slots are skipped, and an unset Rune or Reaction leaves that HeroKit member
    /// null.
    /// </summary>
    protected override DataObject Instance => new HeroKit()
    {
        Rune = Rune?.DataObject as Rune,
        Abilities = Abilities.Where(a => a!=null).Select(a => a.DataObject as AbilityData).ToList(),
        Reaction = Reaction?.DataObject as AbilityData,
    };
}
