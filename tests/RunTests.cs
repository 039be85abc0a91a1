using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.UI;
using UntamedTactics.Overworld.Domain.GameDesign;
using Xunit;

/// <summary>The Run scene: the run hub, campaign chapters, the generated run and the party selection, through the host.</summary>
public class RunTests : Fresh
{
    static SessionController Session => Content.Get<SessionController>("SessionController");

    static string[] PickParty => new[] { "click PortraitGreycoat", "click PortraitTamsin", "click PortraitMarlowe" };

    string OpenHub() => Send("wait 2", "click Play", "wait 3", "show");

    static bool Active(string name) => Find(name) != null && Find(name).activeInHierarchy;

    [Fact]
    public void TheHubStartsARunAtOnceAndKeepsTheDifficultyOnTheAccount()
    {
        Runner.Start();
        string hub = OpenHub();
        string chosen = Send("click ChangeDifficulty", "click Expert", "show");

        Assert.Contains("Campaign: \"Campaign\" [button]", hub);
        Assert.Contains("AdventureLocked", hub);
        Assert.True(Session.HasSession());
        Assert.False(Session.CurrentSession.HasStarted);
        Assert.Contains("CurrentDifficulty: \"Current: Expert\"", chosen);

        Restart();
        Assert.Equal(2, Session.Account.Progression.DifficultyMode);
    }

    [Fact]
    public void StartingTheFirstChapterPlacesThePartyOnStranglevineRidgeAndSavesTheRun()
    {
        Runner.Start();
        OpenHub();
        string confirm = Send("click Campaign", "show");
        Send("click StartCampaign", "wait 1");

        Assert.Contains("Chapter I: A Strange Land", confirm);
        Assert.DoesNotContain("Chapter1:", confirm);
        var run = Session.CurrentSession;
        Assert.True(run.IsCampaign);
        Assert.Equal(0, Session.API.Campaign.CurrentChapterIndex);
        Assert.Equal(PartyLocation.Region, run.Party.Location);
        Assert.Equal("Stranglevine Ridge", Session.API.CurrentRegion.DisplayName);
        Assert.Equal("Start", Session.API.CurrentRegionEncounter.Name);
        Assert.True(Active("CharacterSelection"));
        Assert.False(Active("RunCanvas"));

        Restart();
        Assert.Equal("RidgeRegion", Session.CurrentSession.Party.RegionName);
    }

    [Fact]
    public void TheAdventureButtonBuildsAGeneratedRunFromTheAdventureCard()
    {
        // The adventure opens in the Nightmare edition once every chapter is unlocked.
        Runner.Start(() => Session.GameVersion = GameVersion.Nightmare);
        Send("wait 2");
        Session.Account.Progression.CampaignChaptersUnlocked = 2;
        Assert.Contains("StartAdventure: \"Adventure\" [button]", Send("click Play", "wait 3", "show"));
        Send("click StartAdventure", "wait 1");

        var run = Session.CurrentSession;
        var adventure = Session.PGDataCard.Adventure;
        Assert.False(run.IsCampaign);
        Assert.Equal(150, run.Party.Gold);
        Assert.Equal(adventure.RequiredRegions, run.Setup.RegionsRequired);
        Assert.Equal(adventure.Regions.Select(r => r.Name).OrderBy(n => n), run.World.Regions.Select(r => r.Name).OrderBy(n => n));
        Assert.Equal(PartyLocation.Overworld, run.Party.Location);
        Assert.True(Active("CharacterSelection"));
    }

    [Fact]
    public void ReadyGivesThePartyTheChosenHeroesAndKitsAndARestartOffersContinue()
    {
        Runner.Start();
        OpenHub();
        Send("click Campaign", "click StartCampaign", "wait 1");
        Send(PickParty);
        string filled = Send("click Slot1Class2", "show");

        Assert.Contains("Slot1Hero: \"<u>Greycoat</u>\\nClass: Ranger\"", filled);
        Assert.Contains("KitDropdown: [dropdown Warden | *Ranger | Seer | Wayfarer]", filled);
        Assert.False(Find("Slot1Class3").GetComponent<Button>().interactable);
        Assert.False(Active("Slot1Class4"));

        Send("click Ready", "wait 1");
        var party = Session.CurrentSession.Party.Heroes;
        Assert.Equal(new[] { "Greycoat", "Tamsin", "Marlowe" }, party.Select(h => h.Name));
        Assert.Equal(new[] { "GreycoatRanger", "TamsinHealer", "MarloweDuelist" }, party.Select(h => h.HeroKit));
        Assert.Equal("AbilityArrowShot", party[0].Abilities[0].Name);
        Assert.True(Session.CurrentSession.HasStarted);
        Assert.Equal(Level.WorldMap, SceneLoader.Instance.CurrentLevel);
        Send("quit");

        Restart();
        Assert.Contains("Continue: \"Continue\" [button]", Send("wait 2", "show"));
        Assert.Equal("GreycoatRanger", Session.CurrentSession.Party.Heroes[0].HeroKit);
    }

    [Fact]
    public void SelectableHeroesFollowTheChaptersRequiredHeroesInTheCampaignAndTheUnlocksOtherwise()
    {
        Runner.Start();
        OpenHub();
        Session.Account.Progression.CampaignChaptersUnlocked = 1;
        Send("click Campaign", "click Chapter2", "click StartCampaign", "wait 1");
        // The second chapter asks for Greycoat, Marlowe and the locked Orrick.
        Assert.Equal("Greycoat Marlowe Orrick", Selectable());

        // Outside the campaign: the unlocked heroes, and the first locked one once a chapter is done.
        Session.isCampaign = false;
        Send("click BackToHub");
        Find("CharacterSelectionCanvas").SetActive(true);
        Assert.Equal("Greycoat Marlowe Tamsin Orrick", Selectable());

        Session.Account.Progression.CampaignChaptersUnlocked = 0;
        Send("click BackToHub");
        Find("CharacterSelectionCanvas").SetActive(true);
        Assert.Equal("Greycoat Marlowe Tamsin", Selectable());
        Assert.Contains("Locked: \"Locked\"", Send("show"));
    }

    static string Selectable() => string.Join(" ", Find<CharacterSelection>().SelectionPortraits.Where(p => !p.IsLocked).Select(p => p.Hero.Name));

    [Fact]
    public void AFinishedChapterUnlocksTheNextShowsItsScreenAndStartsAFreshRun()
    {
        Runner.Start();
        Send("wait 2");
        Session.isCampaign = true;
        Session.StartNewSession(0);
        Session.Account.Campaign.Chapters[0].CompleteChapter();
        Session.CurrentSession.HasStarted = true;
        Session.CurrentSession.IsComplete = true;
        Session.SaveAccount();
        Session.SaveSession();

        Restart();
        string shown = OpenHub();
        string confirm = Send("click CloseChapterComplete", "click Campaign", "show");

        Assert.Equal(1, Session.Account.Progression.CampaignChaptersUnlocked);
        Assert.Contains("ChapterCompleteText: \"You've completed Chapter 1!\\nContinue Greycoat's quest in Chapter II: The Merchant King!\"", shown);
        Assert.True(SessionController.AchievementsController.GetAchievement("CampaignChapter1").IsComplete);
        Assert.False(SessionController.AchievementsController.GetAchievement("CampaignComplete").IsComplete);
        Assert.False(Session.CurrentSession.IsComplete);
        Assert.Equal(1, Session.API.Campaign.CurrentChapterIndex);
        Assert.Contains("Chapter II: The Merchant King", confirm);
        Assert.Contains("Chapter1: \"Chapter I: A Strange Land\" [button]", confirm);
        Assert.Contains("Chapter2: \"Chapter II: The Merchant King\" [button]", confirm);
    }
}
