/*
 * Tests the loot screens, the level-up and the party screen on a run that Fresh's StartRun starts
 * from the title. Each test drives the screens with typed commands and reads what `show` prints.
 * Loot opens a loot card's item through CharacterUI's Loot coroutine, the same entry point the
 * rewards, dialogue and chest use. SavedHero calls Restart, so its result comes from the test's
 * save folder and not from the run in memory. After that call, Hero reads the reloaded party as
 * well.
 */
using System.Collections.Generic;
using System.Linq;
using Host;
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using Xunit;

/// <summary>The looting screens, the level-up and the party screen, on a run started from the title.</summary>
public class LootTests : Fresh
{
    /// <summary>
    /// This is a property, not a stored field, so it is looked up again on every use, including
    /// after a Restart.
    /// </summary>
    static SessionController Session => Content.Get<SessionController>("SessionController");
    /// <summary>
    /// Index 0 is the hero the screens print as Hero1 and Party1, as the tests pair Hero1Item1 with
    /// SavedHero(0).
    /// </summary>
    static UntamedTactics.Overworld.Domain.GameDesign.Battle.Hero Hero(int i) => Session.CurrentSession.Party.Heroes[i];
    /// <summary>
    /// Uses activeInHierarchy, so an object that still exists under an inactive parent counts as
    /// not shown.
    /// </summary>
    static bool Active(string name) => Engine.SceneObjects.Any(g => g.name == name && g.activeInHierarchy);

    /// <summary>Opens the loot as the game's callers (rewards, dialogue, chest) do.</summary>
    string Loot(string card)
    {
        // The card's DataObject is cast to LootItem and wrapped in a one-item list, which is the
        // shape CharacterUI.Loot takes.
        var loot = Content.Get<LootItemDataCard>(card).DataObject as LootItem;
        CharacterUI.Instance.StartCoroutine(CharacterUI.Instance.Loot(new List<LootItem> { loot }));
        // The wait gives the coroutine time to open the screen before `show` prints it.
        return Send("wait 1", "show");
    }

    /// <summary>What the next start loads from the save.</summary>
    UntamedTactics.Overworld.Domain.GameDesign.Battle.Hero SavedHero(int i)
    {
        // Restart resets the engine and clears static state before starting from the title, so the
        // hero can only come from what was saved.
        Restart();
        Send("wait 2");
        return Hero(i);
    }

    [Fact]
    public void ItemLootingEquipsIntoAnEmptySlotReplacesAFullOneAndSavesTheRun()
    {
        StartRun();
        string screen = Loot("ItemHealingDraught");
        Assert.Contains("LootName: \"Healing Draught\"", screen);
        Assert.Contains("Salvage: \"Salvage for", screen);
        Assert.Contains("EquipPromptText: \"Do you want to equip Red Potion in this slot?\"", Send("click Hero1Item1", "show"));
        Send("click ConfirmEquip", "wait 1");
        Assert.False(Active("LootName"));
        Loot("ItemFireFlask");
        Assert.Contains("Hero1Item1: \"Healing Draught\"", Send("show"));
        Assert.Contains("Do you want to replace Red Potion with Flask of Fire?", Send("click Hero1Item1", "show"));
        Send("click ConfirmEquip", "wait 1");
        // Replacing leaves only the Flask of Fire in the slot, and this is checked on the hero
        // loaded from the save.
        Assert.Equal(new[] { "ItemFireFlask" }, SavedHero(0).Items.Select(i => i.Name));
    }

    [Fact]
    public void GemLootingGreysAbilitiesThatCannotTakeItAndSocketsItIntoOne()
    {
        StartRun();
        string screen = Loot("GemOfMight");
                Assert.Contains("Hero1 Strike: \"Strike\" [button]", screen);
        Assert.Contains("GemFit: \"greyed out: cannot take this gem\"", screen);
        // Mend cannot take the gem, so clicking it must not open the equip prompt.
        Send("click Hero2 Mend");
        Assert.False(Active("EquipPrompt"));
        Assert.Contains("Do you want to assign Gem of Might to Strike?", Send("click Hero1 Strike", "show"));
        Send("click ConfirmEquip", "wait 1");
        // The gem is looked up by the ability's card name AbilityStrike, not by its shown name
        // Strike, on the reloaded hero.
        Assert.Equal("GemOfMight", SavedHero(0).Abilities.Single(a => a.Name == "AbilityStrike").Gem);
    }

    [Fact]
    public void RuneLootingEquipsIntoAFreeSlotSwapsAnEquippedOneAndUnlocksItsRecipe()
    {
        StartRun();
        string screen = Loot("RuneOfStone");
                Assert.Contains("RecipeUnlocked: \"New recipe unlocked!\"", screen);
        Assert.Contains("Hero1Rune2: \"Click to assign Rune\" [button]", screen);
        // The second rune slot is free, so one ConfirmEquip places the rune without a replace
        // question.
        Send("click Hero1Rune2", "click ConfirmEquip", "wait 1");
        Loot("RuneOfThorns");
        // Slot one already holds Rune of Vigor at the start, so taking it asks for a replacement.
        Assert.Contains("Do you want to replace Rune of Vigor with Rune of Thorns?", Send("click Hero1Rune1", "show"));
        Send("click ConfirmEquip", "wait 1");
        // The recipe unlock is kept on the account's progression, not on the run.
        Assert.Contains("RuneOfStone", Session.Account.Progression.UnlockedContent);
        // The order follows the slots: Thorns replaced Vigor in slot one, and Stone sits in slot
        // two.
        Assert.Equal(new[] { "RuneOfThorns", "RuneOfStone" }, SavedHero(0).Runes.Select(r => r.Name));
    }

    [Fact]
    public void TomeLootingRaisesTheChosenHerosStats()
    {
        StartRun();
        // The stats are read before the tome is used, so the expected values are relative to
        // whatever the second hero (printed as Hero2) starts with.
        int attack = Hero(1).ValueOf<int>("Attack"), health = Hero(1).ValueOf<int>("MaxHealth");
        string screen = Loot("TomeOfStrength");
        Assert.Contains($"Hero2Attack: \"{attack}\"", screen);
        Send("click Hero2Tome", "click ConfirmEquip");
        Assert.Contains($"Hero2Attack: \"{attack + 2}\"", Send("show"));
        Send("wait 2");
        // SavedHero reloads the game, so the MaxHealth check on Hero(1) on the next line also
        // reads the saved value, which should be 5 higher.
        Assert.Equal(attack + 2, SavedHero(1).ValueOf<int>("Attack"));
        Assert.Equal(health + 5, Hero(1).ValueOf<int>("MaxHealth"));
    }

    [Fact]
    public void ExperienceOpensTheLevelUpAndTheChosenRuneAndAbilityStay()
    {
        StartRun();
        // 100 experience levels all three heroes. The screen takes them one at a time, one rune
        // choice each, and closes after the third.
        Session.API.GainExperience(100);
        string first = Send("wait 3", "show");
        Assert.Contains("LevelTitle: \"Greycoat has grown stronger!\"", first);
        Assert.Contains("MaxHealthGain: \"<color=green>+3</color>\"", first);
        Send("click RuneChoice1", "wait 1", "click RuneChoice1", "wait 1", "click RuneChoice1", "wait 1");
        Assert.False(Active("LevelUpPanel"));
        Assert.All(Enumerable.Range(0, 3), i => Assert.Equal(2, Hero(i).Runes.Count));

        Session.API.GainExperience(100);
        string abilities = Send("wait 3", "show");
        Assert.Contains("AbilityChoice3: ", abilities);
        // The chosen ability's shown name is the text between the first pair of quotes on the
        // AbilityChoice1 line.
        string chosen = abilities.Split('\n').First(l => l.StartsWith("AbilityChoice1:")).Split('"')[1];
        // Only the first hero picks an ability and the other two skip, so hero 0 ends with three
        // abilities and hero 1 stays at two.
        Send("click AbilityChoice1", "wait 1", "click Skip", "wait 1", "click Skip", "wait 1");
        Assert.Contains($"Party1Ability3: \"{chosen}\"", Send("click Party", "show"));
        Assert.Equal(3, SavedHero(0).Abilities.Count);
        Assert.Equal(chosen, Hero(0).Abilities[2].DisplayName);
        Assert.Equal(2, Hero(1).Abilities.Count);
    }

    /// <summary>The pad's Skip (pressed here in the Lookout's dialogue) after a three-hero level-up ends no hero's
    /// turn of the next level-up.</summary>
    [Fact]
    public void APadSkipAfterALevelUpDoesNotSkipTheNextLevelUpsFirstHero()
    {
        StartRun();
        Session.API.GainExperience(100);
        Send("wait 3", "click RuneChoice1", "wait 1", "click RuneChoice1", "wait 1", "click RuneChoice1", "wait 1");
        // Skip Button is pressed while the Lookout's dialogue is open, after the first level-up
        // has closed.
        Send("click Stranglevine Ridge", "wait 3", "click Lookout", "wait 6", "key Skip Button");
        Send("key Dialogue Option Down", "key Select_Dialogue", "wait 3");
        Session.API.GainExperience(100);
        // The next level-up still opens on Greycoat, the first hero, so the earlier Skip did not
        // end that hero's turn.
        Assert.Contains("LevelTitle: \"Greycoat has grown stronger!\"", Send("wait 3", "show"));
    }

    [Fact]
    public void ThePartyScreenShowsEachHerosStatsAbilitiesRunesItemsAndReaction()
    {
        StartRun();
        Loot("ItemHealingDraught");
        // The draught goes on the third hero so that Party3Item1 has an item to print.
        Send("click Hero3Item1", "click ConfirmEquip", "wait 1");
        string party = Send("click Party", "show");
        Assert.Contains("Party1Name: \"<link=Character>Greycoat</link>\"", party);
        Assert.Contains("Party1Attack: \"<color=white>6</color>\"", party);
        Assert.Contains("Party1CriticalChance: \"<color=white>5</color>\"", party);
        Assert.Contains("Party2Ability1: \"Mend\"", party);
        Assert.Contains("Party1Ability1Description: \"Hit an adjacent foe for <color=#F5911DFF>4-6  <sprite=2 tint => </color> damage.", party);
        Assert.Contains("Party1Rune1: \"<color=#FFFFFFFF>Rune of Vigor</color>\"", party);
        Assert.Contains("Party1Reaction: \"Riposte\"", party);
        Assert.Contains("Party3Item1: \"Healing Draught\"", party);
        Assert.Contains("Party1Ability5: \"<color=#C04040FF>Locked</color>\"", party);
        // The parley cards take the pad's Cancel while they show, so it closes them and not the screen.
        Assert.Contains("Party1ParleyCard1: \"Gentle words\"", Send("click Party1Parley", "wait 0.5", "show"));
        Send("key Cancel", "wait 0.5");
        Assert.False(Active("Party1ParleyCards"));
        Assert.True(Active("PartyScreen"));
        // With the parley cards closed, the toggle key closes the party screen itself.
        Send("key Character Screen Toggle");
        Assert.False(Active("PartyScreen"));
    }

    // ---- rules ----

    [Fact]
    public void SalvagePaysTheSellPriceOnce()
    {
        StartRun();
        int gold = Session.API.GetGold();
        Loot("TomeOfInsight");
        // The price is read from the open tome screen before salvaging, so the test holds for any
        // sell price.
        int price = Object.FindObjectOfType<TomeLootingUI>().NewItem.SellPrice.Amount;
        // ConfirmSalvage is clicked a second time after a wait, yet the gold must grow by the
        // price only once.
        Send("click Salvage", "click ConfirmSalvage", "wait 2", "click ConfirmSalvage");
        // A positive price makes sure the gold check below sees a real change.
        Assert.True(price > 0);
        Assert.Equal(gold + price, Session.API.GetGold());
        Assert.False(Active("LootName"));
    }

    [Fact]
    public void AFullRuneSlotAsksForAReplacement()
    {
        StartRun();
        // Rune of Stone fills the second slot first, so both slots are full when the level-up
        // offers a rune.
        Loot("RuneOfStone");
        Send("click Hero1Rune2", "click ConfirmEquip", "wait 1");
        Session.API.GainExperience(100);
        Send("wait 3", "click RuneChoice1");
        Assert.True(Active("RuneReplacement"));
        // The offered rune is read from the leveling screen before it is placed.
        Rune offered = Object.FindObjectOfType<LevelingUI>().SelectedRune;
        Send("click CurrentRune2", "wait 1");
        // Clicking the second current rune puts the offered rune there, and RuneVigor in slot one
        // stays.
        Assert.Equal(new[] { "RuneVigor", offered.Name }, Hero(0).Runes.Select(r => r.Name));
    }

    [Fact]
    public void ALevelUpRaisesOnlyTheListedStatsAndTheChoiceFollowsTheHeroLevel()
    {
        StartRun();
        var api = Session.API;
        var hero = Hero(2);
        var before = hero.Attributes.ToDictionary(p => p.Key, p => p.Value);
        // LevelUpHeroSequence returns only the stats it raised, with their gains. Every attribute
        // missing from that result must be unchanged from the snapshot.
        var raised = api.LevelUpHeroSequence(hero.Id);
        Assert.Equal(new Dictionary<string, int> { ["MaxHealth"] = 3, ["Attack"] = 1 }, raised);
        foreach (var pair in before.Where(p => !raised.ContainsKey(p.Key))) Assert.Equal(pair.Value, hero.Attributes[pair.Key]);
        Assert.Equal(2, hero.Level);
        Assert.Equal(3, api.GetHeroRuneChoices(hero.Id).Select(r => r.Name).Distinct().Count());
        // The rune choices never repeat a rune the hero already holds, and the ability choices
        // never repeat one of its abilities.
        Assert.DoesNotContain(api.GetHeroRuneChoices(hero.Id), r => hero.Runes.Any(w => w.Name == r.Name));
        Assert.DoesNotContain(api.GetHeroAbilityChoices(hero.Id, 3), a => hero.Abilities.Any(h => h.Name == a.Name));
        var reactions = api.GetHeroReactionChoices(hero.Id);
        Assert.Equal(3, reactions.Count);
        api.MakeReactionSelectionOnHero(hero.Id, reactions[2].Id);
        // Selecting by Id sets the very same reaction object on the hero.
        Assert.Same(reactions[2], hero.ReactAbility);
    }
}
