using System.Linq;
using Host;
using UntamedTactics;
using UntamedTactics.Domain.StatusEffect;
using UnityEngine;
using Xunit;

/// <summary>The battle's rules (issue 11) in the ruins (BattleRuins, an escape battle): Greycoat (1,2), Marlowe (1,3)
/// and Tamsin (1,4), Marlowe first; the Rammer (2,1) butts, pushes and stuns, the Bogling (5,3) spits poison; a powder
/// barrel at (2,3), a chest at (0,3), a fire flask to pick up at (0,4), the escape tile at (0,0).</summary>
public class BattleRulesTests : Fresh, System.IDisposable
{
    void System.IDisposable.Dispose()
    {
        Find<GameHost>()?.ActiveGame?.Stop();
        Dispose();
    }

    static SessionController Session => Content.Get<SessionController>("SessionController");
    MainGameFlow Flow => Find<GameHost>().ActiveGameFlow;
    MainGameFlow.BattleUnit Unit(string name) => Flow.Units.First(u => u.CardName == name);
    string Cell(MainGameFlow.BattleUnit unit) => $"{Flow.TileById(unit.TileId).X},{Flow.TileById(unit.TileId).Y}";
    static UntamedTactics.Overworld.Domain.GameDesign.DataObject Status(string name) => Content.Get<StatusEffectDataCard>(name).DataObject;

    [Fact]
    public void TheEnemyTurnPoisonsPushesAndStunsTheHeroesAndTheIconsShowIt()
    {
        StartFight("BattleRuins");
        for (int i = 0; i < 20 && Flow.Round < 2; i++) Send("click End Turn", "wait 3");
        // The client shows the enemies' turns after the engine has moved on; the next hero's End Turn comes after.
        for (int i = 0; i < 20 && !(Find("End Turn") && Find("End Turn").activeInHierarchy); i++) Send("wait 1");
        var greycoat = Unit("Greycoat");
        Assert.Equal("0,2", Cell(greycoat));
        Assert.True(MainGameFlow.IsStunned(greycoat));
        var poisoned = Flow.Units.First(u => MainGameFlow.StatusEffectsOf(u).Any(e => e.Name == "Poison"));
        string shown = Send("show");
        Assert.Contains("StatusTitle: \"Stunned \"", shown);
        Assert.Contains("StatusTitle: \"Poison ", shown);
        Assert.Contains("StatusDescription: \"Loses a health point per stack", Send($"hover Status Poison {poisoned.CardName}", "wait 1", "show"));
    }

    [Fact]
    public void AStruckBarrelBurstsHurtsItsNeighboursAndFreesItsTile()
    {
        StartFight("BattleRuins");
        Send("click End Turn", "wait 3");
        Assert.Contains("ObstacleHealth: \"3/3\"", Send("hover Obstacle PowderBarrel", "show"));
        Assert.DoesNotContain(Flow.TileAt(2, 3).Id, Flow.ReachableTiles(Unit("Greycoat")));
        int greycoat = Unit("Greycoat").Health, marlowe = Unit("Marlowe").Health;
        Send("click Card Strike", "click Tile 2,3", "wait 4");
        Assert.Empty(Flow.BoardObjects.Where(o => o.Object.Name == "Obstacle"));
        Assert.Null(Find("Obstacle PowderBarrel"));
        Assert.True(Unit("Greycoat").Health < greycoat && Unit("Marlowe").Health < marlowe);
        Assert.Contains(Flow.TileAt(2, 3).Id, Flow.ReachableTiles(Unit("Greycoat")));
    }

    [Fact]
    public void TheChestIsOpenedAndSalvagedAndThePickupIsTaken()
    {
        StartFight("BattleRuins");
        int gold = Session.API.GetGold();
        string chest = Send("click Chest RuinChest", "wait 3", "show");
        Assert.Contains("LootName: \"Healing Draught\"", chest);
        int price = Object.FindObjectOfType<ItemLootingUI>().NewItem.SellPrice.Amount;
        Send("click Salvage", "click ConfirmSalvage", "wait 3");
        Assert.Equal(gold + price, Session.API.GetGold());
        Assert.Null(Find("Chest RuinChest"));

        string pickup = Send("click Tile 0,4", "wait 3", "show");
        Assert.Contains("LootName: \"Fire Flask\"", pickup);
        Send("click Hero2Item1", "click ConfirmEquip", "wait 2");
        Assert.DoesNotContain(Flow.BoardObjects, o => o.Object.Name == "Pickup");
        var marlowe = Session.CurrentSession.Party.Heroes.First(h => h.Name == "Marlowe");
        Assert.Contains("ItemFireFlask", marlowe.Items.Select(i => i.Name));
    }

    [Fact]
    public void AHeroOnTheEscapeTileEscapesAndLeavesTheBoard()
    {
        StartFight("BattleRuins");
        Send("click End Turn", "wait 3");
        Assert.Contains("EscapeMarkerText: \"Escape\"", Send("show"));
        string onTile = Send("click Tile 0,0", "wait 3", "show");
        Assert.Contains("Card Escape: \"Escape\"", onTile);
        string after = Send("click Card Escape", "click Tile 0,0", "wait 4", "show");
        Assert.Equal(1, Flow.EscapedHeroes);
        Assert.Null(Find("Hero Greycoat"));
        // Tamsin's hand follows, without Greycoat's cards.
        Assert.Contains("Card Mend", after);
        Assert.DoesNotContain("Card Shield Wall", after);
    }

    // ---- rules ----

    [Fact]
    public void StatusEffectsStackTickExpireAndStunBlocksEveryCard()
    {
        StartFight("BattleRuins");
        var marlowe = Unit("Marlowe");
        Flow.ApplyStatusEffect(marlowe, Status("Poison"), 2);
        Assert.Equal(6, MainGameFlow.StatusEffectsOf(marlowe).Single().ValueOf<int>(StatusAttr.Stacks.ToString()));
        int defense = marlowe.Object.ValueOf<int>("Defense");
        Flow.ApplyStatusEffect(marlowe, Status("Defense"), 1);
        Assert.Equal(defense + 2, marlowe.Object.ValueOf<int>("Defense"));
        Flow.ApplyStatusEffect(marlowe, Status("Stunned"), 1);
        Assert.True(MainGameFlow.IsStunned(marlowe));
        Assert.DoesNotContain(Flow.ActionsOf(marlowe), a => a.ActionType == "ActivateAbility" && a.ValueOf<UntamedTactics.Domain.AbilityData>("abilitydata").AbilityId != "Move");
        Flow.Cleanse(marlowe, true, true);
        Assert.Empty(MainGameFlow.StatusEffectsOf(marlowe));
        Assert.Equal(defense, marlowe.Object.ValueOf<int>("Defense"));
        Assert.False(MainGameFlow.IsStunned(marlowe));
    }

    [Fact]
    public void APushStopsAtTheWallWithCollisionDamageAndTheImmovableStay()
    {
        StartFight("BattleRuins");
        var greycoat = Unit("Greycoat");
        int health = greycoat.Health;
        Flow.PushUnit(Unit("Rammer"), greycoat, 3, true);
        Assert.Equal("0,2", Cell(greycoat));
        Assert.Equal(health - GameAPI.CalculateDamage(1, MainGameFlow.CollisionDamage, 0), greycoat.Health);
        greycoat.Object.UpdateValue("movable", false);
        Flow.PushUnit(Unit("Bogling"), greycoat, 2, false);
        Assert.Equal("0,2", Cell(greycoat));
    }

    [Fact]
    public void TheEscapeBattleIsWonOnceEveryHeroHasLeft()
    {
        StartFight("BattleRuins");
        Flow.Escape(Unit("Greycoat"));
        Flow.Escape(Unit("Marlowe"));
        Assert.Null(Flow.CheckEnd());
        Flow.Escape(Unit("Tamsin"));
        Assert.True(Flow.CheckEnd());
    }

    [Fact]
    public void LootHandedToThePlayerByTheDebugCommandIsOfferedOnItsLootingScreen()
    {
        StartFight("BattleRuins");
        Find<GameHost>().GameAPI.AddLootToPlayer(Content.Get<LootItemDataCard>("TomeOfInsight").DataObject as UntamedTactics.Overworld.Domain.GameDesign.Loot.LootItem);
        Assert.Contains("LootName: \"Tome of Insight\"", Send("wait 2", "show"));
        int gold = Session.API.GetGold();
        Send("click Salvage", "click ConfirmSalvage", "wait 2");
        Assert.True(Session.API.GetGold() > gold);
        Assert.Contains("End Turn: \"End Turn\" [button]", Send("wait 1", "show"));
    }

    [Fact]
    public void TheStackRules()
    {
        Assert.Equal(new[] { 3, 6, 12, 24 }, new[] { 1, 2, 3, 4 }.Select(c => GameAPI.CalculateDoTStacks(c, 3)));
        Assert.Equal(new[] { 2, 3, -3, 0 }, new[] { GameAPI.CalculateBuffStacks(1, 2), GameAPI.CalculateBuffStacks(2, 2), GameAPI.CalculateBuffStacks(2, -2), GameAPI.CalculateBuffStacks(3, 0) });
    }
}
