/*
 * Tests the world map through the player's path. Each test builds a run with StartRun, drives it
 * with typed commands through Send, and checks both the printed `show` output and the session's
 * API state. Nodes open in a fixed order: the Lookout event must be finished before the Crossroads
 * traveller can be chosen, the vendor must be closed before the End node opens, and the End node
 * must be finished before the Boss appears.
 */
using System.Linq;
using Host;
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using Xunit;

/// <summary>The world map: from a new campaign run through the ridge's event, traveller, end node and boss.</summary>
public class WorldMapTests : Fresh
{
    /// <summary>
    /// Each access asks the content for the controller again, so every test reads the session held
    /// by its own freshly reset engine.
    /// </summary>
    static SessionController Session => Content.Get<SessionController>("SessionController");

    /// <summary>
    /// Plays the Lookout event by taking its first choice and returns what `show` prints
    /// afterwards; later tests call it first because Crossroads only becomes choosable once Lookout
    /// is done.
    /// </summary>
    string PlayLookout() => Send("click Lookout", "wait 3", "click 1", "wait 3", "show");

    [Fact]
    public void TheMapOpensInTheFirstRegionWithItsNodesAndTheQuestLog()
    {
        string map = StartRun();
        Assert.Equal(Level.WorldMap, SceneLoader.Instance.CurrentLevel);
        Assert.Contains("RegionTitleText: \"Stranglevine Ridge\"", map);
        Assert.Contains("QuestTitle: \"<color=#FFCE00FF>Arrival</color>\"", map);
        Assert.Contains("Lookout: \"A voice on the ridge, quest, can be chosen\" [button]", map);
        Assert.Contains("Crossroads: \"Traveler\" [button]", map);
        Assert.Contains("Gold: \"120\"", map);
        Assert.Equal(5, Session.API.CurrentRegion.RegionEncounters.Count);
    }

    [Fact]
    public void AnEventPlaysItsDialogueAndCompletesAdvancingTheQuest()
    {
        StartRun();
        string talk = Send("click Lookout", "wait 3", "show");
        Assert.Contains("You made it up the ridge.", talk);

        string after = Send("click 1", "wait 3", "show");
        Assert.Contains("Lookout: \"A voice on the ridge, quest, done\"", after);
        Assert.Equal(10, Session.CurrentSession.Party.Experience);
        Assert.Contains("QuestTitle: \"<color=#FFCE00FF>The last stand</color>\"", after);
        Assert.Contains("Crossroads: \"Traveler, can be chosen\"", after);
        Assert.Contains("Bridge: \"Battle, reward 1", after);
    }

    [Fact]
    public void ATravellersVendorSellsAnItemAndClosingCompletesTheEncounter()
    {
        StartRun();
        PlayLookout();
        string shop = Send("click Crossroads", "wait 3", "show");
        Assert.Contains("VendorName: \"Runesmith Salazar\"", shop);
        Assert.Contains("Ware ArtefactShard: \"Artefact\" [button]", shop);

        var ware = Find("Ware ArtefactShard").GetComponent<ShopItemVisual>();
        int price = ware.CurrentItem.BuyPrice.Amount;
        // The ware's price varies between runs, so only its range is checked; the gold check below
        // uses the actual price, for example a price of 24 leaves Gold at 96.
        Assert.InRange(price, 20, 28);
        string bought = Send("click Ware ArtefactShard", "wait 1", "click RewardContinue", "wait 1", "show");
        Assert.Contains($"Gold: \"{120 - price}\"", bought);
        Assert.Contains("Artefacts: \"1\"", bought);
        Assert.DoesNotContain("Ware ArtefactShard", bought);

        string closed = Send("click CloseVendor", "wait 3", "show");
        Assert.DoesNotContain("VendorName", closed);
        Assert.Contains("Crossroads: \"A wandering peddler, done\"", closed);
        Assert.Contains("End: \"Event, can be chosen\"", closed);
    }

    [Fact]
    public void GoldShownTwiceBeforeItIsTakenIsPaidOnceByAPadPress()
    {
        // The variable lives in the process, so the finally block clears it to keep it from
        // reaching the tests that run after this one.
        System.Environment.SetEnvironmentVariable("GAME_DEBUG_BUILD", "1"); // for the debug menu's loot
        try
        {
            StartRun();
            // The same gold loot is opened twice before it is taken; a single pad press must pay
            // it once, so gold becomes 120 plus the amount, not 120 plus twice the amount.
            Send("key Menu Toggle", "click Gold - A pouch of gold", "click Gold - A pouch of gold");
            int amount = ((GoldLoot)Find<QuestRewardUI>().RewardLoot).Amount;
            Assert.Contains($"Gold: \"{120 + amount}\"", Send("press <Gamepad>/buttonSouth", "wait 1", "show"));
        }
        finally { System.Environment.SetEnvironmentVariable("GAME_DEBUG_BUILD", null); }
    }

    [Fact]
    public void TheEndNodePaysTheRegionRewardAndTheBossStartsItsBattle()
    {
        StartRun();
        PlayLookout();
        Send("click Crossroads", "wait 3", "click CloseVendor", "wait 3");
        Assert.False(Session.API.CanFightBoss());
        Assert.DoesNotContain(Engine.SceneObjects, g => g.name == "Boss" && g.activeInHierarchy);

        string end = Send("click End", "wait 3", "click 1", "wait 3", "show");
        // The run starts with 120 gold and nothing is bought at the vendor in this test, so 150
        // means the end node paid 30.
        Assert.Contains("Gold: \"150\"", end);
        Assert.Contains("Boss: \"The boss\" [button]", end);
        Assert.Contains("RewardTitle:", end);
        Assert.True(Session.API.Regions.Single().IsComplete);
        Assert.Null(Session.API.CurrentRegion);

        int upgrades = Session.API.GetUpgrades();
        string granted = Send("click RewardContinue", "wait 1", "show");
        Assert.True(upgrades == 0 && Session.API.GetUpgrades() >= 2);
        Assert.Contains($"Upgrades: \"{Session.API.GetUpgrades()}\"", granted);
        // The reward panel closes after its first Continue, so a second click finds nothing and
        // the runner reports it.
        Assert.Contains("nothing active is named 'RewardContinue'", Send("click RewardContinue"));

        Send("click Boss", "wait 4");
        Assert.Equal(Level.Battle, SceneLoader.Instance.CurrentLevel);
        Assert.Equal("RidgeWarlord", Session.CurrentEncounter.Name);
    }

    [Fact]
    public void OnlyTheNodesLinkedToTheCurrentOneCanBeChosenAndARegionPopulatesOnce()
    {
        StartRun();
        var region = Session.API.CurrentRegion;
        var nodes = region.RegionEncounters.ToList();
        // Bridge is not linked to Start, so the click is refused and the current node is still
        // Start, whose only link is Lookout.
        Send("click Bridge", "wait 3");
        Assert.Equal("Start", Session.API.CurrentRegionEncounter.Name);
        Assert.Equal(new[] { "Lookout" }, region.GetConnections(Session.API.CurrentRegionEncounter).Select(n => n.Name));

        // Visiting the region again must not rebuild its nodes, and visiting the same point twice
        // must keep the same encounter instance.
        Session.API.VisitRegion(region.Name);
        Assert.Equal(nodes, Session.API.CurrentRegion.RegionEncounters);
        Session.API.VisitRegionPoint("End");
        var endEncounter = Session.API.CurrentEncounter;
        Session.API.VisitRegionPoint("End");
        Assert.Same(endEncounter, Session.API.CurrentEncounter);
    }
}
