/*
 * Exercises the battle rules end to end. Each test starts a fight or a run and drives the client
 * with text commands passed to Send: clicks, hovers, key presses, waits in seconds, and show,
 * whose text output the assertions search. Alongside that output, the tests check the engine's
 * state through Flow, Unit, Cell, Find and Session. The enemies' turns appear in the client only
 * after the engine has played them, so several tests poll with bounded loops of End Turn or wait
 * commands rather than trusting one fixed wait. Two static helpers look up the SessionController
 * and a status effect's data object in Content by name.
 */
using System.Linq;
using Host;
using UntamedTactics;
using UntamedTactics.Domain.StatusEffect;
using UnityEngine;
using Xunit;

/// <summary>The battle's rules in the ruins (BattleRuins, an escape battle): Greycoat (1,2), Marlowe (1,3)
/// and Tamsin (1,4), Marlowe first; the Rammer (2,1) butts, pushes and stuns, the Bogling (5,3) spits poison; a powder
/// barrel at (2,3), a chest at (0,3) with a potion and a pouch of gold, a fire flask to pick up at (0,4), the escape tile
/// at (0,0). Parley, reactions, the start bonus and the crash screen in the glade (BattleGlade), sleepers in the den
/// (BattleDen).</summary>
public class BattleRulesTests : Fresh
{
    static SessionController Session => Content.Get<SessionController>("SessionController");
    static UntamedTactics.Overworld.Domain.GameDesign.DataObject Status(string name) => Content.Get<StatusEffectDataCard>(name).DataObject;

    [Fact]
    public void TheEnemyTurnPoisonsPushesAndStunsTheHeroesAndTheIconsShowIt()
    {
        StartFight("BattleRuins");
        // Ends turns, with three seconds after each, until Flow.Round reaches 2, so the first
        // round, including every enemy's turn in it, is over; the cap of 20 keeps a stuck fight
        // from looping for ever.
        for (int i = 0; i < 20 && Flow.Round < 2; i++) Send("click End Turn", "wait 3");
        // The client shows the enemies' turns after the engine has moved on; the next hero's End Turn comes after.
        for (int i = 0; i < 20 && !(Find("End Turn") && Find("End Turn").activeInHierarchy); i++) Send("wait 1");
        var greycoat = Unit("Greycoat");
        // Greycoat started at (1,2), so ending on (0,2) shows the Rammer's push moved it one tile.
        Assert.Equal("0,2", Cell(greycoat));
        Assert.True(MainGameFlow.IsStunned(greycoat));
        // The test does not fix whom the Bogling poisoned: the first unit carrying Poison is
        // taken, and its card name addresses its status icon in the hover below.
        var poisoned = Flow.Units.First(u => MainGameFlow.StatusEffectsOf(u).Any(e => e.Name == "Poison"));
        string shown = Send("show");
        // The Stunned title ends right after its space, while the Poison title is matched only by
        // its start, since a stack count follows it (as in "Poison  3" in the bog test).
        Assert.Contains("StatusTitle: \"Stunned \"", shown);
        Assert.Contains("StatusTitle: \"Poison ", shown);
        Assert.Contains("StatusDescription: \"Loses a health point per stack", Send($"hover Status Poison {poisoned.CardName}", "wait 1", "show"));
    }

    [Fact]
    public void AStruckBarrelBurstsHurtsItsNeighboursAndFreesItsTile()
    {
        StartFight("BattleRuins");
        // Marlowe acts first; one End Turn hands the turn to Greycoat, whose Strike is then played
        // on the barrel.
        Send("click End Turn", "wait 3");
        Assert.Contains("ObstacleHealth: \"3/3\"", Send("hover Obstacle PowderBarrel", "show"));
        // While the barrel stands, its tile (2,3) is blocked and missing from Greycoat's reachable
        // tiles; the last check sees it freed.
        Assert.DoesNotContain(Flow.TileAt(2, 3).Id, Flow.ReachableTiles(Unit("Greycoat")));
        // Health of the two heroes next to the barrel at (2,3): Greycoat at (1,2) and Marlowe at
        // (1,3).
        int greycoat = Unit("Greycoat").Health, marlowe = Unit("Marlowe").Health;
        // A single Strike is enough to burst the 3/3 barrel; four seconds let the burst play out.
        Send("click Card Strike", "click Tile 2,3", "wait 4");
        Assert.Empty(Flow.BoardObjects.Where(o => o.Object.Name == "Obstacle"));
        Assert.Null(Find("Obstacle PowderBarrel"));
        Assert.True(Unit("Greycoat").Health < greycoat && Unit("Marlowe").Health < marlowe);
        Assert.Contains(Flow.TileAt(2, 3).Id, Flow.ReachableTiles(Unit("Greycoat")));
    }

    [Fact]
    public void TheChestsPotionIsSalvagedItsGoldTakenAndThePickupIsTaken()
    {
        StartFight("BattleRuins");
        int gold = Session.API.GetGold();
        string chest = Send("click Chest RuinChest", "wait 3", "show");
        Assert.Contains("LootName: \"Healing Draught\"", chest);
        // The potion's sell price is read from the looting screen, so the expected gold below does
        // not depend on a fixed price.
        int price = Object.FindObjectOfType<ItemLootingUI>().NewItem.SellPrice.Amount;
        // Salvaging pays the price at once. The pouch of gold is then shown on a reward screen and
        // is only paid after RewardContinue, so at this point only the price is added.
        string pouch = Send("click Salvage", "click ConfirmSalvage", "wait 3", "show");
        Assert.Equal(gold + price, Session.API.GetGold());
        Assert.Contains($"GoldpopupAmount: \"+{price}\"", pouch);
        // The gold amount is read from the loot on the reward screen; the title shows it in a
        // colour tag.
        int amount = (Find<QuestRewardUI>().RewardLoot as UntamedTactics.Overworld.Domain.GameDesign.Loot.GoldLoot).Amount;
        Assert.Contains($"RewardTitle: \"<color=#D79A29FF>{amount} Gold</color>\"", pouch);
        Send("click RewardContinue", "wait 3");
        Assert.Equal(gold + price + amount, Session.API.GetGold());
        Assert.Null(Find("Chest RuinChest"));

        // Clicking tile (0,4) moves the hero who is acting onto the fire flask and opens its
        // looting screen.
        string pickup = Send("click Tile 0,4", "wait 3", "show");
        Assert.Contains("LootName: \"Fire Flask\"", pickup);
        // Equipping through the slot named Hero2Item1 gives the flask to Marlowe, as the last
        // check confirms.
        Send("click Hero2Item1", "click ConfirmEquip", "wait 2");
        Assert.DoesNotContain(Flow.BoardObjects, o => o.Object.Name == "Pickup");
        var marlowe = Session.CurrentSession.Party.Heroes.First(h => h.Name == "Marlowe");
        Assert.Contains("ItemFireFlask", marlowe.Items.Select(i => i.Name));
    }

    [Fact]
    public void AHeroOnTheEscapeTileEscapesAndLeavesTheBoard()
    {
        StartFight("BattleRuins");
        // One End Turn passes the turn from Marlowe to Greycoat, the hero who then escapes.
        Send("click End Turn", "wait 3");
        Assert.Contains("EscapeMarkerText: \"Escape\"", Send("show"));
        // The Escape card is offered only once the hero stands on the escape tile.
        string onTile = Send("click Tile 0,0", "wait 3", "show");
        Assert.Contains("Card Escape: \"Escape\"", onTile);
        string after = Send("click Card Escape", "click Tile 0,0", "wait 4", "show");
        // Exactly one hero is counted as escaped, and Greycoat's object is gone from the board.
        Assert.Equal(1, Flow.EscapedHeroes);
        Assert.Null(Find("Hero Greycoat"));
        // Tamsin's hand follows, without Greycoat's cards.
        Assert.Contains("Card Mend", after);
        Assert.DoesNotContain("Card Preparation", after);
    }

    [Fact]
    public void TwoStrikesFillTheMeterAndAParleyWithTheRightCardBefriendsTheFawnling()
    {
        StartFight("BattleGlade"); // Greycoat (1,2) next to the Fawnling (2,3), a fearful animal; Marlowe (0,3), Tamsin (0,4)
        // Charge lands the first blow on the Fawnling at (2,3). After End Turn, the Strike below
        // lands the second blow, which brings the parley meter to its cap of 15.
        Send("click Card Charge", "click Tile 2,3", "wait 3", "click End Turn", "wait 3");
        string ready = Send("click Card Strike", "click Tile 2,3", "wait 4", "show");
        // The meter reaching its cap is announced: the full charge and the ready popup.
        Assert.Contains("ParleyCharge: \"15/15\"", ready);
        Assert.Contains("ParleyReadyPopupText: \"Parley Ready!\"", ready);
        Assert.Contains("Card Parley", ready);
        // Playing Parley on the Fawnling lists the parley cards as buttons.
        string cards = Send("click Card Parley", "click Tile 2,3", "wait 2", "show");
        Assert.Contains("ParleyCard ParleyGentleWords: \"Gentle words\" [button]", cards);
        // Gentle words, the right card for this fearful animal, opens a dialogue whose reply is
        // clicked by its text.
        string talk = Send("click ParleyCard ParleyGentleWords", "wait 2", "click Offer it a berry.", "wait 2", "show");
        Assert.Contains("You Befriended the enemy!", talk);
        // The flow is held in a local before [continue], so the checks below read this fight's
        // state after the battle ends.
        var flow = Flow;
        Send("click [continue]", "wait 4");
        // Befriended, the Fawnling now has the heroes' owner, and the meter is back at 0.
        Assert.Equal(flow.Units.First(u => u.IsHero).OwnerId, flow.Units.First(u => u.CardName == "Fawnling").OwnerId);
        Assert.Equal(0, flow.ParleyMeter);
        Assert.True(flow.Ended && flow.Victory); // the only enemy was won over
    }

    /// <summary>Waits a quarter second at a time, up to 20 seconds, until a popup reads the text: the client shows
    /// the enemies' turns after the engine, whose AI takes real time, has played them.</summary>
    void WaitForPopup(string text)
    {
        // Eighty tries of a quarter second make up the 20 seconds. FindObjectsOfType with true
        // also finds inactive popups, and p.Text is tested first because a popup may have no text.
        // The loop does not fail on timeout; the caller's assertion does.
        for (int i = 0; i < 80 && !Object.FindObjectsOfType<DamagePopup>(true).Any(p => p.Text && p.Text.text == text); i++) Send("wait 0.25");
    }

    [Fact]
    public void TheFawnlingsBiteIsAnsweredByTheBittenHerosRiposte()
    {
        StartFight("BattleGlade");
        var greycoat = Unit("Greycoat"); // the one in reach
        greycoat.Object.UpdateValue("Dodge", 0); // its 5% dodge would leave it unbitten
        var used = new System.Collections.Generic.List<UntamedTactics.Domain.AbilityData>();
        // Records every ability used, taken from OnUnitUseAbility game events, whose second
        // parameter is the ability's data.
        Events.Instance.Subscribe<NestVisualizer.OnGameEvent>(d => { if (d.TriggerType == "OnUnitUseAbility") used.Add((UntamedTactics.Domain.AbilityData)d.Parameters[1]); });
        // The heroes' turns are ended so the Fawnling gets its turn; no wait follows the last End
        // Turn because WaitForPopup polls.
        Send("click End Turn", "wait 3", "click End Turn", "wait 3", "click End Turn");
        // The riposte's popup, read before its DestroySelfTimer removes it.
        WaitForPopup("Reaction triggered");
        Assert.Contains(Object.FindObjectsOfType<DamagePopup>(true), p => p.Text && p.Text.text == "Reaction triggered");
        Send("wait 2");
        // The bite landed on Greycoat.
        Assert.True(greycoat.Health < greycoat.MaxHealth);
        // Told as a use of the reaction too, which the battle tutorial's Reactions step waits for by its tag.
        Assert.Contains(used, a => a.AbilityId == "ReactionRiposte" && a.ValueOf<System.Collections.Generic.List<string>>("Tags").Contains("Reaction"));
        // The riposte is the reaction Greycoat holds, and using it spent its one reaction:
        // REACTIONS drops from 1 to 0, while the dodged-bite test sees it stay at 1.
        Assert.Equal("ReactionRiposte", greycoat.Object.ValueOf<string>("REACTION_ID"));
        Assert.Equal(0, greycoat.Object.ValueOf<int>("REACTIONS"));
        // The Fawnling starts at 60 health, so any lower value shows the riposte hit it.
        Assert.True(Unit("Fawnling").Health < 60);
    }

    [Fact]
    public void ADodgedBiteDrawsNoRiposte()
    {
        StartFight("BattleGlade");
        var greycoat = Unit("Greycoat");
        greycoat.Object.UpdateValue("Dodge", 100); // the Fawnling's bite always misses
        Send("click End Turn", "wait 3", "click End Turn", "wait 3", "click End Turn");
        WaitForPopup("Miss");
        Assert.Contains(Object.FindObjectsOfType<DamagePopup>(true), p => p.Text && p.Text.text == "Miss");
        Send("wait 2");
        // No riposte was spent, because a missed bite draws none.
        Assert.Equal(1, greycoat.Object.ValueOf<int>("REACTIONS"));
        Assert.Equal(60, Unit("Fawnling").Health);
    }

    [Fact]
    public void ASleeperIsOutOfTheTurnOrderUntilAHeroComesWithinItsNoiseRadius()
    {
        StartFight("BattleDen"); // Marlowe (0,3) first; a Thornling asleep at (4,1) with a noise radius of 3
        var thornling = Unit("Thornling");
        string asleep = Send("show");
        Assert.Contains("SleepingText: \"Zz\"", asleep);
        // While asleep, the Thornling has no portrait in the turn order shown.
        Assert.DoesNotContain("Portrait Thornling", asleep);
        // Called here directly to show that, with no hero within the noise radius, the Thornling
        // stays asleep and out of the turn order.
        Flow.WakeSleepers();
        Assert.DoesNotContain(thornling, Flow.TurnOrder());
        // Marlowe moves from (0,3) to (2,2). The Thornling at (4,1) was 4 columns and 2 rows away,
        // outside a radius of 3; now it is 2 columns and 1 row away, within 3 whether distance is
        // counted diagonally or not.
        string awake = Send("click Tile 2,2", "wait 3", "show");
        Assert.False(MainGameFlow.IsAsleep(thornling));
        Assert.DoesNotContain("SleepingText", awake);
        Assert.Contains("Portrait Thornling", awake);
        Assert.Contains(thornling, Flow.TurnOrder());
    }

    [Fact]
    public void ChaosRaisedOnTheWorldMapWeakensTheHeroesBlowsInTheNextBattle()
    {
        StartRun();
        Session.API.ChangeThreatLevel(60); // as the world map's encounters raise it
        Assert.Contains("AlignmentPopup: \"+60 Chaos\"", Send("wait 1", "show"));
        // Selects the glade encounter and loads the battle scene directly, skipping the world map.
        Session.SelectEncounter((Session.GetDataCard("BattleGlade") as BattleEncounterDataCard).Encounter);
        SceneLoader.Instance.LoadLevel(Level.Battle);
        Send("wait 3");
        // The raised Chaos gives the DamageDown start bonus.
        Assert.Equal(UntamedTactics.Domain.BattleStartBonus.DamageDown, Flow.StartBonus);
        // Under DamageDown a blow of 12 comes to 9, a quarter less.
        Assert.Equal(9, Flow.WithStartBonus(12));
    }

    [Fact]
    public void WhenTheEngineStopsMidFightTheCrashScreenOffersARetry()
    {
        StartFight("BattleGlade");
        var crashed = Find<GameHost>();
        crashed.ActiveGame.Stop(); // the engine's thread ends before the fight did
        Assert.Contains("Retry: \"Retry\" [button]", Send("wait 2", "show"));
        // Retry starts the fight again under a new GameHost, and the End Turn button is back.
        Assert.Contains("End Turn: \"End Turn\" [button]", Send("click Retry", "wait 4", "show"));
        Assert.NotSame(crashed, Find<GameHost>());
        // The restarted fight has not ended.
        Assert.False(Flow.Ended);
    }

    [Fact]
    public void TheBattleTutorialFollowsTheGameEventsAndIsDoneOnceTheFirstBattleEnds()
    {
        System.Environment.SetEnvironmentVariable("GAME_DEBUG_BUILD", "1"); // for the pause menu's WinBattle
        // The finally clears the variable again, so the debug menu does not carry over into other
        // tests.
        try
        {
            StartRun();
            // World map clicks lead into the first battle, where the tutorial opens with its
            // movement step.
            Assert.Contains("TutorialTitle: \"Moving your heroes\"", Send("click Lookout", "wait 3", "click 1", "wait 3", "click Bridge", "wait 4", "show"));
            Assert.Contains("TutorialTitle: \"Power abilities\"", Send("click TutorialNext", "wait 2", "click End Turn", "wait 3", "show"));
            // WinBattle from the pause menu ends the first battle; eight seconds let the result be
            // recorded.
            Send("key Menu Toggle", "wait 1", "click WinBattle", "wait 8");
            Assert.True(Session.Account.Progression.CompletedTutorial);
            // A later debug battle shows no tutorial, since it was completed.
            Assert.DoesNotContain("TutorialTitle", Send("key Menu Toggle", "wait 1", "click DebugBattle A sleeper in the den", "wait 4", "show"));
        }
        finally { System.Environment.SetEnvironmentVariable("GAME_DEBUG_BUILD", null); }
    }

    [Fact]
    public void ADefenseBuffThatRunsOutNoLongerColoursTheDetails()
    {
        StartFight("BattleDen");
        var greycoat = Unit("Greycoat");
        string cell = Cell(greycoat);
        // Ends turns, up to six times, until Preparation is among the cards shown.
        for (int i = 0; i < 6 && !Send("show").Contains("Card Preparation:"); i++) Send("click End Turn", "wait 3");
        // Preparation played on Greycoat's own tile buffs its defense; hovering the tile and
        // pressing tab opens the details, where the raised Defense is green.
        string buffed = Send("click Card Preparation", $"click Tile {cell}", "wait 3", $"hover Tile {cell}", "press <Keyboard>/tab", "wait 1", "show");
        Assert.Contains("DetailsDefense: \"<color=green>", buffed);
        // Tab again closes the details.
        Send("press <Keyboard>/tab", "wait 1");
        // Ends turns, up to twelve times, until the buff has run out.
        for (int i = 0; i < 12 && MainGameFlow.StatusEffectsOf(greycoat).Any(); i++) Send("click End Turn", "wait 3");
        Assert.Empty(MainGameFlow.StatusEffectsOf(greycoat));
        // The cell is read anew rather than reused, so the hover finds Greycoat wherever it now
        // stands.
        Assert.Contains("DetailsDefense: \"<color=white>", Send("wait 3", $"hover Tile {Cell(greycoat)}", "press <Keyboard>/tab", "wait 1", "show"));
    }

    [Fact]
    public void ABogTilePoisonsWhoStopsOnItTheDetailsShowItAndMendWashesItOff()
    {
        StartFight("BattleDen"); // a bog at (1,3)
        Assert.Contains("TileTypeTitle: \"Bog Tile\"", Send("hover Tile 1,3", "wait 1", "show"));
        // The unit first in the turn order is the one that steps onto the bog.
        var first = Flow.TurnOrder().First();
        // Hovering away to (1,2) and back to (1,3) before tab opens the details of the unit now
        // standing on the bog.
        string details = Send("click Tile 1,3", "wait 3", "hover Tile 1,2", "hover Tile 1,3", "press <Keyboard>/tab", "wait 1", "show");
        Assert.Contains($"DetailsName: \"{first.CardName}\"", details);
        // Stopping on the bog gave 3 stacks of Poison.
        Assert.Contains("StatusTitle: \"Poison  3\"", details);
        Assert.Contains("Poison", MainGameFlow.StatusEffectsOf(first).Select(e => e.Name));
        // Ends turns, up to five times, until Mend is in hand; Mend played on the bog tile removes
        // the poison.
        for (int i = 0; i < 5 && !Find("Card Mend"); i++) Send("click End Turn", "wait 3");
        Send("click Card Mend", "click Tile 1,3", "wait 3");
        Assert.Empty(MainGameFlow.StatusEffectsOf(first));
    }

    [Fact]
    public void TheWarlordCallsOneThornlingAndTheBossAndTheEliteHaveTheirBars()
    {
        StartFight("RidgeWarlord"); // the Warlord (a boss) and an elite Thornling
        string shown = Send("show");
        Assert.Contains("BossName: \"Warlord of the Ridge\"", shown);
        Assert.Contains("BossName2: \"Thornling\"", shown);
        // Plays out rounds 1 and 2, each by ending turns until the round number moves on, with at
        // most 20 End Turns per round.
        for (int round = 1; round <= 2; round++)
            for (int i = 0; i < 20 && Flow.Round == round; i++) Send("click End Turn", "wait 3");
        // The elite Thornling plus the single one the Warlord called make 2; the Warlord calls no
        // more, as its one charge is spent.
        Assert.Equal(2, Flow.Units.Count(u => u.CardName == "Thornling")); // its one charge is spent
        // The called Thornling also gets its own portrait.
        Assert.Equal(2, Object.FindObjectsOfType<PortraitVisualizer>().Count(p => p.name == "Portrait Thornling"));
    }

    // ---- rules ----

    [Fact]
    public void StatusEffectsStackTickExpireAndStunBlocksEveryCard()
    {
        StartFight("BattleRuins");
        var marlowe = Unit("Marlowe");
        Flow.ApplyStatusEffect(marlowe, Status("Poison"), 2);
        // One effect results, holding 6 stacks after an application of 2.
        Assert.Equal(6, MainGameFlow.StatusEffectsOf(marlowe).Single().ValueOf<int>(StatusAttr.Stacks.ToString()));
        int defense = marlowe.Object.ValueOf<int>("Defense");
        Flow.ApplyStatusEffect(marlowe, Status("Defense"), 1);
        // A Defense effect applied with 1 raises Defense by 2.
        Assert.Equal(defense + 2, marlowe.Object.ValueOf<int>("Defense"));
        Flow.ApplyStatusEffect(marlowe, Status("Stunned"), 1);
        Assert.True(MainGameFlow.IsStunned(marlowe));
        // While stunned, Move is the only ability action left; every card ability is gone.
        Assert.DoesNotContain(Flow.ActionsOf(marlowe), a => a.ActionType == "ActivateAbility" && a.ValueOf<UntamedTactics.Domain.AbilityData>("abilitydata").AbilityId != "Move");
        // Cleanse with both flags removes every effect and undoes the Defense bonus.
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
        // Pushed 3 tiles from (1,2), Greycoat stops after one at (0,2), against the board's edge,
        // and takes collision damage once.
        Flow.PushUnit(Unit("Rammer"), greycoat, 3, true);
        Assert.Equal("0,2", Cell(greycoat));
        // The expected loss is computed with the game's own damage formula from
        // MainGameFlow.CollisionDamage, so it tracks that constant.
        Assert.Equal(health - GameAPI.CalculateDamage(1, MainGameFlow.CollisionDamage, 0), greycoat.Health);
        greycoat.Object.UpdateValue("movable", false);
        // Once movable is false, a push leaves the unit where it is.
        Flow.PushUnit(Unit("Bogling"), greycoat, 2, false);
        Assert.Equal("0,2", Cell(greycoat));
    }

    [Fact]
    public void LootHandedToThePlayerByTheDebugCommandIsOfferedOnItsLootingScreen()
    {
        StartFight("BattleRuins");
        // Loot handed to the player mid-fight opens the looting screen for it.
        Find<GameHost>().GameAPI.AddLootToPlayer(Content.Get<LootItemDataCard>("TomeOfInsight").DataObject as UntamedTactics.Overworld.Domain.GameDesign.Loot.LootItem);
        Assert.Contains("LootName: \"Tome of Insight\"", Send("wait 2", "show"));
        int gold = Session.API.GetGold();
        Send("click Salvage", "click ConfirmSalvage", "wait 2");
        Assert.True(Session.API.GetGold() > gold);
        // With the looting screen closed, the turn's End Turn button is back.
        Assert.Contains("End Turn: \"End Turn\" [button]", Send("wait 1", "show"));
    }
}
