/*
 * Turns a hero asset into a runtime Hero. The Hero property builds a new object on every read. It
 * copies identity and level fields, converts the referenced kit, item and class cards through
 * their DataObject, and writes stat values under UnitAttr names. Instance returns that same build.
 * ParleyCards, Background and CharacterSelectionNarration are not read when the Hero is built.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UntamedTactics.Domain.Unit;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;

[CreateAssetMenu(menuName = "Design/Hero")]
public class HeroDataCard : UnitDataCard
{
    public Sprite Background;
    public List<ItemDataCard> Items = new List<ItemDataCard>();
    public List<ClassDataCard> Classes = new List<ClassDataCard>();
    public List<HeroKitDataCard> HeroKits = new List<HeroKitDataCard>();
    public List<ParleyCardDataCard> ParleyCards = new List<ParleyCardDataCard>();
    public AudioClip CharacterSelectionNarration;

    public Hero Hero
    {
        get
        {
            Hero hero = new Hero();
            hero.Class = Class;
            hero.Level = Level;
            hero.Name = Name;
            hero.DisplayName = DisplayName;
            // An `as` cast gives a null entry when a card's DataObject is not of the expected
            // type, and the list keeps that null.
            hero.Kits = HeroKits.Select(k => k.DataObject as HeroKit).ToList();
            hero.Items = Items.Select(i => i.DataObject as Item).ToList();
            hero.AttributeGainsOnLevelup = AttributeGainsOnLevelup;
            hero.Classes = Classes.Select(c => c.DataObject as HeroClass).ToList();

            hero.UpdateValue(UnitAttr.Dodge.ToString(), Dodge.Value);
            hero.UpdateValue(UnitAttr.CriticalDamageBonus.ToString(), CriticalBaseDamage.Value);
            hero.UpdateValue(UnitAttr.CriticalChance.ToString(), CriticalBaseChance.Value);
            hero.UpdateValue(UnitAttr.Speed.ToString(), Speed.Value);
            hero.UpdateValue(UnitAttr.Move.ToString(), Move.Value);
            hero.UpdateValue(UnitAttr.MaxHealth.ToString(), Health.Value);
            // MaxHealth and Health both take Health.Value, so the hero starts at full health; both
            // rechargeable-point attributes likewise start at Reactions.Value.
            hero.UpdateValue(UnitAttr.Health.ToString(), Health.Value);
            hero.UpdateValue(UnitAttr.Attack.ToString(), Attack.Value);
            hero.UpdateValue(UnitAttr.Defense.ToString(), Defense.Value);
            hero.UpdateValue(UnitAttr.RechargablePoints.ToString(), Reactions.Value);
            hero.UpdateValue(UnitAttr.NextTurnRechargablePoints.ToString(), Reactions.Value);
            hero.UpdateValue(UnitAttr.BaseBattleLevel.ToString(), BaseLevel.Value);
            // Action points are a fixed 10, whatever the card's fields hold.
            hero.UpdateValue(UnitAttr.ActionPoints.ToString(), 10);
            
            // HeroKits must hold at least one entry, because First throws on an empty list. The
            // first kit acts as the starting kit and is applied after all stats are set.
            hero.ApplyKit(HeroKits.First().Name);
            return hero;
        }
    }

    protected override DataObject Instance => Hero;
}
