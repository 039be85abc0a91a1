/*
 * Drives the game from the outside with text commands ("click", "wait", "press", "hover", "set",
 * "show", "quit") and checks two things: the screen dump that "show" returns, and the session and
 * account state read through SessionController. Most tests first reach the chapter map or the camp
 * through the ToTheMap and ToTheCamp helpers, then mix UI clicks with direct API calls such as
 * AwardArtefacts, AwardUpgrades or VisitCamp that set up currencies and visits. The mirror test
 * and the end-of-run test quit and call Restart to show that account progress survives a new
 * launch.
 */
using System.Collections.Generic;
using System.Linq;
using Host;
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using Xunit;

/// <summary>The camp and the account's meta progression: buildings, vendor, forge, mirror, gift track, end-of-run reward.</summary>
public class CampTests : Fresh
{
    /// <summary>
    /// Evaluated on every access rather than cached, so calls made after Restart get a fresh lookup
    /// instead of an object held from before.
    /// </summary>
    static SessionController Session => Content.Get<SessionController>("SessionController");

    /// <summary>Chapter II (the first chapter standing done) to its map, whose first quest is played at the camp.</summary>
    string ToTheMap()
    {
        Runner.Start();
        Send("wait 2");
        // Set directly on the account before the menu clicks, so that Chapter2 can be chosen on
        // the campaign screen.
        Session.Account.Progression.CampaignChaptersUnlocked = 1;
        Send("click Play", "wait 3", "click Campaign", "click Chapter2", "click StartCampaign", "wait 1",
            "click PortraitGreycoat", "click PortraitMarlowe", "click PortraitOrrick", "click Ready",
            "wait 3", "press <Keyboard>/space", "press <Keyboard>/space", "wait 3");
        // The map's tutorial is dismissed before the dump, so the returned text shows the map
        // itself.
        return Send("click TutorialNext", "wait 1", "show");
    }

    /// <summary>
    /// Builds on ToTheMap and then dismisses the camp's own tutorial, returning the camp grounds'
    /// dump.
    /// </summary>
    string ToTheCamp()
    {
        ToTheMap();
        Send("click GoToCamp", "wait 4");
        return Send("click TutorialNext", "wait 1", "show");
    }

    [Fact]
    public void TheCampIsReachedFromTheMapItsQuestGiverCompletesTheQuestAndThePartyLeaves()
    {
        string map = ToTheMap();
        Assert.Contains("QuestTitle: \"<color=#FFCE00FF>A word at the fire</color>\"", map);
        Assert.Contains("GoToCamp: \"Go to camp\" [button]", map);

        // The same steps as ToTheCamp, written inline because this test needs the map's dump from
        // ToTheMap first.
        string camp = Send("click GoToCamp", "wait 4", "click TutorialNext", "wait 1", "show");
        Assert.Equal(Level.Camp, SceneLoader.Instance.CurrentLevel);
        foreach (string building in new[] { "Tribute Chest", "Arcane Forge", "Wall of Wisdom", "Merchant Dorian" })
            Assert.Contains($"{building}: \"{building}\"", camp);
        // While it holds the chapter's quest, the cook's label carries ", quest", and no Leave
        // Camp marker is shown until that quest is done.
        Assert.Contains("Camp Cook: \"Camp Cook, quest\"", camp);
        Assert.DoesNotContain("Leave Camp marker text", camp);

        // "click 1" picks the first dialogue choice, which moves the quest on to the throne room.
        Assert.Contains("The toll keeper on the marsh road", Send("click Camp Cook", "wait 2", "show"));
        // The chapter's next quest is set in the throne room, with the merchant.
        string throne = Send("click 1", "wait 2", "show");
        Assert.Contains("ThroneRoomText: \"The throne room\"", throne);
        Assert.Contains("Merchant Dorian: \"Merchant Dorian, quest\"", throne);
        Assert.Contains("My blades will hold the camp", Send("click Merchant Dorian", "wait 1", "show"));
        // Finishing the merchant's part completes Quests[0]: the title moves to the next quest,
        // the cook loses his quest tag and the leave marker appears.
        string after = Send("click 1", "wait 2", "show");
        Assert.Contains("QuestTitle: \"<color=#FFCE00FF>The toll road</color>\"", after);
        Assert.Contains("Camp Cook: \"Camp Cook\"", after);
        Assert.Contains("Leave Camp marker text: \"The party can leave\"", after);
        Assert.True(Session.API.Campaign.ActiveChapter.Quests[0].IsComplete);

        // Leaving needs a confirmation click and returns the party to the world map.
        Send("click Leave Camp", "click ConfirmLeaveCamp", "wait 4");
        Assert.Equal(Level.WorldMap, SceneLoader.Instance.CurrentLevel);
        Assert.Contains("Hollow Marsh marker text: \"Can be entered\"", Send("show"));
        // The marsh holds both of the chapter's region quests, the boss last.
        string marsh = Send("click Hollow Marsh", "wait 3", "show");
        Assert.Contains("Tollgate: \"A toll keeper, quest, can be chosen\"", marsh);
        Assert.Contains("Court: \"The merchant king's hired warlord, quest", marsh);
        // Past the toll the stilt houses play the map's character event, Greycoat's.
        Send("click Tollgate", "wait 5", "click 1", "wait 3");
        Assert.Contains("I have slept in houses like these.", Send("click Stilts", "wait 5", "show"));
    }

    [Fact]
    public void TheCampKeepsItsAtmosphereAfterAQuestGiverIsDone()
    {
        ToTheCamp();
        // The reference is taken at the start so the same object can be checked again after both
        // quest steps.
        var atmosphere = Object.FindObjectOfType<CampController>().Atmospheres[0];
        Assert.True(atmosphere.activeSelf);
        // The throne room's quest hides it; once that quest is done the camp grounds show it again.
        Send("click Camp Cook", "wait 2", "click 1", "wait 2", "click Merchant Dorian", "wait 1", "click 1", "wait 2");
        Assert.Contains("Leave Camp marker text: \"The party can leave\"", Send("show"));
        Assert.True(atmosphere.activeSelf);
    }

    [Fact]
    public void APadsRightFromTheLastBuildingWrapsToTheFirst()
    {
        ToTheCamp();
        // The first press takes the pad and selects the leftmost building; four more reach the rightmost.
        string last = Send("press <Gamepad>/dpad/right", "press <Gamepad>/dpad/right", "press <Gamepad>/dpad/right",
            "press <Gamepad>/dpad/right", "press <Gamepad>/dpad/right", "wait 0.3", "show");
        Assert.Contains("Camp Cook name: ", last);
        // The sixth press wraps from index 4 back to 0, so the chest's entry appears and the
        // cook's disappears.
        string wrapped = Send("press <Gamepad>/dpad/right", "wait 0.3", "show");
        Assert.Contains("Tribute Chest name: ", wrapped);
        Assert.DoesNotContain("Camp Cook name: ", wrapped);
    }

    [Fact]
    public void TheTributeChestIsLootedOnceARun()
    {
        // Only the map is reached here, because Rewards must be set before the camp is entered,
        // which is when the chest is filled.
        ToTheMap();
        // The chapter's reward is the tribute; without one the chest draws from the whole loot pool.
        Session.API.Campaign.ActiveChapter.Rewards = new List<string> { "GemOfMight" };
        Send("click GoToCamp", "wait 4", "click TutorialNext", "wait 1");
        var chest = Session.API.Camp.TributeChest;
        Assert.Equal("GemOfMight", Assert.Single(chest).Name);
        string loot = Send("click Tribute Chest", "wait 1", "show");
        Assert.Contains($"LootName: \"{chest[0].DisplayName}\"", loot);
        Assert.DoesNotContain("Tribute Chest: ", loot);
        // Looting sets a flag on the party, and the revisit below relies on that flag.
        Assert.True(Session.API.ActiveParty.HasLootedTribute);

        // Back at the camp later in the run the chest stays empty; a new run fills it again.
        Session.API.Camp.TributeChest.Clear();
        Session.API.VisitMap();
        Session.API.VisitCamp();
        Assert.Empty(Session.API.Camp.TributeChest);
        // A new session clears the looted flag, so the next camp visit refills the chest with one
        // item.
        Session.StartNewSession(1);
        Session.API.VisitCamp();
        Assert.Single(Session.API.Camp.TributeChest);
    }

    [Fact]
    public void APurchaseOffersNoSalvageAndALaterLootNoWayBackToTheVendor()
    {
        ToTheCamp();
        // A purchase opens the looting screen without a Salvage choice.
        Assert.DoesNotContain("Salvage:", Send("click Merchant Dorian", "wait 1", "click Ware ItemHealingDraught", "wait 1", "show"));
        Send("click BackToVendor", "wait 1", "click Ware GemOfMight", "wait 1", "click BackToVendor", "wait 1", "click CloseVendor", "wait 1");
        var gem = Content.Get<LootItemDataCard>("GemOfMight").DataObject as LootItem;
        // Starting Loot directly, after the vendor is closed, shows a plain looting screen:
        // Salvage is offered and nothing leads back to the vendor.
        CharacterUI.Instance.StartCoroutine(CharacterUI.Instance.Loot(new List<LootItem> { gem }));
        string loot = Send("wait 1", "show");
        Assert.Contains("Salvage:", loot);
        Assert.DoesNotContain("BackToVendor", loot);
    }

    [Fact]
    public void TheMerchantSellsIntoTheLootingScreens()
    {
        ToTheCamp();
        string shop = Send("click Merchant Dorian", "wait 1", "show");
        Assert.Contains("VendorName: \"Merchant Dorian\"", shop);
        Assert.Contains("Ware GemOfMight: \"Gem of Might\" [button]", shop);
        Assert.Contains("Ware ItemHealingDraught: \"Red Potion\" [button]", shop);

        // The price is read from the ware's visual before buying, since the sale removes the item
        // from the vendor.
        int price = Find("Ware ItemHealingDraught").GetComponent<ShopItemVisual>().CurrentItem.BuyPrice.Amount;
        string looting = Send("click Ware ItemHealingDraught", "wait 1", "show");
        Assert.Contains("LootName: \"Healing Draught\"", looting);
        // The potion is put into a hero's item slot and confirmed; only then are the gold and the
        // item checked.
        Send("click Hero1Item2", "wait 1", "click ConfirmEquip", "wait 1");
        // The run is expected to start with 120 gold, so a price of 30 would leave 90.
        Assert.Equal(120 - price, Session.API.GetGold());
        Assert.Contains(Session.CurrentSession.Party.Heroes[0].Items, i => i.Name == "ItemHealingDraught");
        Assert.DoesNotContain("ItemHealingDraught", Session.API.AllBuildings.Single(b => b.HasVendor).Vendor.Items);
    }

    [Fact]
    public void TheMerchantOpensAgainOnceHisWaresAreSoldOut()
    {
        ToTheCamp();
        // Both wares are bought, the potion into an item slot and the gem into Hero1's Strike, and
        // the vendor is then closed.
        Send("click Merchant Dorian", "wait 1", "click Ware ItemHealingDraught", "wait 1", "click Hero1Item2", "wait 1", "click ConfirmEquip", "wait 1",
            "click Ware GemOfMight", "wait 1", "click Hero1 Strike", "wait 1", "click ConfirmEquip", "wait 1", "click CloseVendor", "wait 1");
        Assert.Empty(Session.API.AllBuildings.Single(b => b.HasVendor).Vendor.Items);
        string shop = Send("click Merchant Dorian", "wait 1", "show");
        Assert.Contains("VendorName: \"Merchant Dorian\"", shop);
        // With no stock left the shop still opens with its name but lists no wares.
        Assert.DoesNotContain("Ware ", shop);
    }

    [Fact]
    public void TheForgeSpendsArtefactsOnARecipeAndOpensItsLootingScreen()
    {
        ToTheCamp();
        // Four artefacts against a recipe cost of 3 leave 1 after crafting, which the "Remaining"
        // text and GetArtefacts both show.
        Session.API.AwardArtefacts(4);
        string gems = Send("click Arcane Forge", "wait 1", "click GemRecipes", "wait 1", "show");
        Assert.Contains("ForgeArtefacts: \"Artefacts Remaining: 4\"", gems);
        Assert.Contains("CraftCost: \"3\"", gems);
        Assert.Contains("Gem of Mending</color> <color=grey>[Healing]</color>", gems);

        string crafted = Send("click Craft GemOfMending", "click ConfirmCraft", "wait 1", "show");
        Assert.Equal(1, Session.API.GetArtefacts());
        Assert.Contains("LootName: \"Gem of Mending\"", crafted);
        Assert.Contains("ForgeArtefacts: \"Artefacts Remaining: 1\"", crafted);
    }

    [Fact]
    public void RecipesCostByRarityAndOneMoreForRunes()
    {
        // The component is added to a bare GameObject, so the cost rule is tested without loading
        // any scene.
        var forge = new GameObject("Forge").AddComponent<AltarOfMysteries>();
        Assert.Equal(2, forge.GetRarityCost(new Gem { Rarity = Rarity.Normal }));
        // Runes cost one more than gems of the same rarity: a Rare rune at 4 implies a Rare gem at
        // 3, and an Epic rune at 5 an Epic gem at 4, the same cost as a Legendary gem.
        Assert.Equal(4, forge.GetRarityCost(new Rune { Rarity = Rarity.Rare }));
        Assert.Equal(4, forge.GetRarityCost(new Gem { Rarity = Rarity.Legendary }));
        Assert.Equal(5, forge.GetRarityCost(new Rune { Rarity = Rarity.Epic }));
    }

    [Fact]
    public void AMirrorNodeIsBoughtOnlyNextToAnUnlockedOneAndWhenAffordable()
    {
        ToTheCamp();
        Session.API.AwardUpgrades(1);
        string mirror = Send("click Wall of Wisdom", "wait 1", "show");
        Assert.Contains("MirrorRoot: \"First memory: unlocked\"", mirror);
        Assert.Contains("MirrorReroll: \"Second thoughts: needs 2 wisdom\"", mirror);
        // With 1 upgrade against a cost of 2, the click buys nothing and the count stays at 1.
        Send("hover MirrorReroll", "click MirrorReroll");
        Assert.Equal(1, Session.API.GetUpgrades());

        Session.API.AwardUpgrades(5);
        // With 6 upgrades, enough for the cost of 5, the rune slot is still refused, because it
        // does not yet border an unlocked node.
        Send("hover MirrorRuneSlot", "click MirrorRuneSlot");
        Assert.Equal(6, Session.API.GetUpgrades());
        // The ability slot costs 3 (6 down to 3), and once it is unlocked the rune slot next to it
        // shows its price.
        string bought = Send("hover MirrorAbilitySlot", "click MirrorAbilitySlot", "wait 1", "show");
        Assert.Contains("MirrorAbilitySlot: \"Practised hands: unlocked\"", bought);
        Assert.Contains("MirrorRuneSlot: \"Carved sigils: needs 5 wisdom\"", bought);
        Assert.Equal(3, Session.API.GetUpgrades());
        // The unlock shows up both as an account bonus and in the content pool's unlocked
        // upgrades.
        Assert.Equal(1, Session.Account.Progression.AbilitySlotBonus);
        Assert.Contains("MirrorAbilitySlot", Session.ContentPool.UnlockedUpgrades);

        // The unlock is kept by the account across a restart.
        Send("quit");
        // After the restart both the unlock and the remaining 3 upgrades are read back from the
        // saved account.
        Restart();
        Send("wait 2");
        Assert.Contains("MirrorAbilitySlot", Session.ContentPool.UnlockedUpgrades);
        Assert.Equal(3, Session.API.GetUpgrades());
    }

    [Fact]
    public void AGiftIsClaimableOnceOnceItsLevelIsReached()
    {
        ToTheCamp();
        // Two gift levels are set directly on the account, so gifts 1 and 2 can be claimed and
        // gift 3 stays locked.
        Session.Account.Progression.GiftTrackLevels = 2;
        string track = Send("click Gifts", "wait 1", "show");
        Assert.Contains("GiftLevel: \"Level 2\"", track);
        Assert.Contains("Gift1: \"Upgrades: can be claimed\" [button]", track);
        Assert.Contains("Gift3: \"Upgrades: locked\" [button, disabled]", track);

        // The track's wisdom is paid as upgrades, not announced as loot to be found.
        string claimed = Send("click Gift1", "wait 1", "show");
        Assert.Contains("GiftPopupText: \"<color=green>2x Upgrades!</color>\"", claimed);
        // After both claims the count is 2, all of it paid by the first gift's "2x Upgrades".
        Send("click Gift2", "wait 1");
        Assert.Equal(2, Session.API.GetUpgrades());
        Assert.Contains("Orrick", Session.Account.Progression.UnlockedContent);
        // Claimed gifts are recorded by number, in the order they were claimed.
        Assert.Equal(new[] { 1, 2 }, Session.Account.Progression.UnlockedGifts);
        // The dump taken after the first claim already shows Gift1 as claimed and disabled.
        Assert.Contains("Gift1: \"Upgrades: claimed\" [button, disabled]", claimed);

        // Clicking Gift1 again, even after leaving and reopening the track, pays nothing more: the
        // count stays at 2.
        Send("click Gift1", "click GiftTrackExit", "click Gifts", "wait 1", "click Gift1");
        Assert.Equal(2, Session.API.GetUpgrades());
    }

    [Fact]
    public void AFinishedRunCountsItsScoreFillsTheGiftTrackAndContinueSavesTheAccount()
    {
        // This run starts from the default chapter with a party that includes Tamsin, not through
        // ToTheMap.
        Runner.Start();
        Send("wait 2", "click Play", "wait 3", "click Campaign", "click StartCampaign", "wait 1",
            "click PortraitGreycoat", "click PortraitTamsin", "click PortraitMarlowe", "click Ready", "wait 3");
        // The boss falls: its encounter completes the run, which goes back to the run hub.
        Session.API.CompleteAllRegions();
        Session.SelectEncounter(Session.API.GenerateBossEncounter());
        Session.CompleteCurrentEncounter();
        Assert.True(Session.CurrentSession.IsComplete);
        SceneLoader.Instance.LoadLevel(Level.Run);

        Assert.Contains("RunCompleteText: \"The run is over.\"", Send("wait 3", "show"));
        string scores = Send("click RunCompleteContinue", "wait 8", "show");
        Assert.Contains("ScoreTitle: \"Regions completed\"", scores);
        Assert.Contains("ScoreTitle: \"Victory\"", scores);
        Assert.Contains("ScoreValue: \"25\"", scores);
        Assert.Contains("AcceptReward: \"Continue\" [button]", scores);
        // 40 experience on an empty track: the bar stops at 40%.
        Assert.Equal(0.4f, Object.FindObjectOfType<Assets.Scripts.Nightmare.RewardUI>().MementoFill.fillAmount, 3);
        // The total is rebuilt from the levels and the leftover progress, so it holds even if a
        // level was gained: here it is 0 levels and 40 progress.
        int total = Session.Account.Progression.GiftTrackXpProgress + 100 * Session.Account.Progression.GiftTrackLevels;
        Assert.Equal(10 + 5 + 25, total); // the region, the party's level 1, the win
        // The score screen's total is double the track experience, 80 for these 40.
        Assert.Contains($"TotalValue: \"{total * 2}\"", scores);

        string mirror = Send("click AcceptReward", "wait 1", "show");
        Assert.Contains("MirrorRoot: \"First memory: unlocked\"", mirror);
        Send("click CloseMirror", "quit");
        Restart();
        Send("wait 2");
        // After the restart the saved progress is 40 % 100 = 40, which shows that the account was
        // written when the reward was accepted.
        Assert.Equal(total % 100, Session.Account.Progression.GiftTrackXpProgress);
    }
}
