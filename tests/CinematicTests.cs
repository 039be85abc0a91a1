/*
 * Starts the game through Runner and checks the flows outside battle. These are chapter-intro
 * films with subtitles and ambient music, leaving a cinematic by key, the choice
 * LoadCinematicOrLevel makes, narration chance, and achievements kept across a restart and
 * mirrored into SteamUserStats. The debug menu and the map tutorial are checked too. Tests either
 * drive the screens with Send commands or set session and account state directly before calling
 * the code under test, then read the screen text returned by show. StartChapterTwo and ToMap are
 * the shared paths from the title to a chapter or the map.
 */
using System;
using System.Collections.Generic;
using Host;
using Steamworks;
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.Sound;
using Xunit;
using AchievementType = UntamedTactics.Overworld.Domain.Other.Achievement.AchievementType;

/// <summary>Cinematics, narration, achievements, the online connect and the debug menu, through the host.</summary>
public class CinematicTests : Fresh
{
    /// <summary>
    /// Read from Content on every access.
    /// </summary>
    static SessionController Session => Content.Get<SessionController>("SessionController");

    void StartChapterTwo()
    {
        Send("wait 2");
        // The account is given one unlocked chapter before the clicks reach Chapter2.
        Session.Account.Progression.CampaignChaptersUnlocked = 1;
        Send("click Play", "wait 3", "click Campaign", "click Chapter2", "click StartCampaign", "wait 1",
            "click PortraitGreycoat", "click PortraitMarlowe", "click PortraitOrrick", "click Ready");
    }

    [Fact]
    public void TheChapterIntroPlaysItsFilmsWithNarrationAndThenGoesToTheMap()
    {
        Runner.Start();
        StartChapterTwo();
        // Two shows three seconds apart catch the first and second films with their subtitles.
        string first = Send("wait 3", "show");
        string second = Send("wait 3", "show");

        Assert.Contains("SubtitleText: \"The marsh roads belong to one man, and he counts every coin.\"", first);
        Assert.Contains("VideoScreen: \"[film: MarshArrivalFilm]\"", first);
        Assert.Contains("VideoScreen: \"[film: MerchantCourtFilm]\"", second);
        Assert.Contains("His court sits on stilts", second);
        Assert.Equal("MarshTheme", SoundController.Instance.AudioSourceAmbient.clip.name);
        // Six more seconds let the intro end and the world map load.
        Send("wait 6");
        Assert.Equal(Level.WorldMap, SceneLoader.Instance.CurrentLevel);
    }

    [Fact]
    public void AKeyShowsThePromptAndASecondLeavesTheCinematic()
    {
        Runner.Start();
        StartChapterTwo();
        // The first space only brings up the continue prompt; the second leaves at once, with no
        // wait before the level check.
        Send("wait 3", "press <Keyboard>/space");
        Assert.Contains("PressToContinue: \"Press any key to continue\"", Send("show"));
        Send("press <Keyboard>/space");
        Assert.Equal(Level.WorldMap, SceneLoader.Instance.CurrentLevel);
    }

    [Fact]
    public void TheDueCinematicFollowsTheChapterAndTheBossFlag()
    {
        Runner.Start();
        Send("wait 2");
        // A campaign session is started and marked as started by hand, skipping the menus, so
        // LoadCinematicOrLevel decides from chapter state alone.
        Session.isCampaign = true;
        Session.StartNewSession(1);
        Session.CurrentSession.HasStarted = true;
        var chapter = Session.API.Campaign.ActiveChapter;
        var card = Content.Get<ChapterDataCard>("ChapterTwo");

        // A quest already done and the chapter open: no cinematic, the map at once.
        chapter.Quests[0].IsComplete = true;
        SceneLoader.Instance.LoadCinematicOrLevel();
        // The level is checked right after the call, with no wait between.
        Assert.Equal(Level.WorldMap, SceneLoader.Instance.CurrentLevel);

        // The chapter complete: its outro.
        Send("wait 3");
        chapter.CompleteChapter();
        // CompleteChapter is followed by clearing the session's IsComplete flag, so the next call
        // sees a completed chapter in an unfinished session.
        Session.CurrentSession.IsComplete = false;
        SceneLoader.Instance.LoadCinematicOrLevel();
        Send("wait 2");
        Assert.Equal(Level.Cinematic, SceneLoader.Instance.CurrentLevel);
        Assert.Contains("MarshVictoryFilm", Send("show"));

        // The last boss fell: the outro of the boss's chapter, once.
        Send("wait 6");
        SceneLoader.Instance.lastBossChapter = card;
        // Setting lastBossChapter to the ChapterTwo card and passing true selects the boss outro.
        // The loader clears lastBossChapter, which the null check confirms.
        SceneLoader.Instance.LoadCinematicOrLevel(true);
        Send("wait 2");
        Assert.Null(SceneLoader.Instance.lastBossChapter);
        Assert.Contains("MarshVictoryFilm", Send("show"));
    }

    [Fact]
    public void NarrationChanceRisesAfterAMissAndIsCappedPerScreen()
    {
        Runner.Start();
        Send("wait 2");
        NarrationController narration = SoundController.Instance.NarrationController;
        narration.narrationChanceBase = 0f;
        narration.narrationChanceIncrease = 1f;
        narration.NarrationAmountPerScreenMax = 1;
        // A base of 0 and an increase of 1 make every roll certain: the first roll misses, the
        // miss lifts the chance to 1, and a cap of one per screen then blocks the next.
        narration.ResetNarrationChance();

        // Starts the narration coroutine and captures the screen half a second in. It then waits
        // three seconds so one roll's subtitle is gone before the next.
        string Roll(float modifier)
        {
            narration.StartCoroutine(narration.PlayNarration(VoiceOverCategory.Events_General_Stranglevine, modifier));
            string shown = Send("wait 0.5", "show");
            Send("wait 3");
            return shown;
        }

        Assert.DoesNotContain("The vines remember", Roll(0f));   // chance 0: a miss
        Assert.Contains("The vines remember", Roll(0f));         // risen to 1: a hit
        Assert.DoesNotContain("The vines remember", Roll(0.9f)); // the screen's one narration is used
        Assert.Contains("The vines remember", Roll(1f));         // a certain one still plays
        // This resets only the per-screen count, freeing the cap.
        narration.ResetNarrationAmount();
        Assert.DoesNotContain("The vines remember", Roll(0f));   // back to the base chance after the hit
    }

    [Fact]
    public void AnAchievementStaysCompleteAfterARestart()
    {
        Runner.Start();
        Send("wait 2");
        // A progress of 1 completes it; after quit and Restart the new run reads it back as
        // complete.
        SessionController.AchievementsController.ProgressAchievement(AchievementType.MerchantDorian, 1);
        Send("quit");
        Restart();
        Assert.True(SessionController.AchievementsController.GetAchievement("MerchantDorian").IsComplete);
    }

    [Fact]
    public void AnAchievementCompletesExactlyAtItsMaximumInTheStore()
    {
        // With the MetMerchant card's MaxProgress set to 3 before the start, two steps of 1 give 2
        // and not done. A step of 5 then leaves the stored stat at 3, not 7, and marks it done.
        Runner.Start(() => Content.Get<AchievementDataCard>("MetMerchant").MaxProgress = 3);
        Send("wait 2");
        var achievements = SessionController.AchievementsController;

        achievements.ProgressAchievement(AchievementType.MerchantDorian, 1);
        achievements.ProgressAchievement(AchievementType.MerchantDorian, 1);
        SteamUserStats.GetStat("MerchantDorian", out int progress);
        SteamUserStats.GetAchievement("MerchantDorian", out bool done);
        Assert.Equal(2, progress);
        Assert.False(done);

        achievements.ProgressAchievement(AchievementType.MerchantDorian, 5);
        SteamUserStats.GetStat("MerchantDorian", out progress);
        SteamUserStats.GetAchievement("MerchantDorian", out done);
        Assert.Equal(3, progress);
        Assert.True(done);
        Assert.True(achievements.GetAchievement("MerchantDorian").IsComplete);
    }

    [Fact]
    public void TheDebugMenuUnlocksTheSecondChapterAndConnectsOnline()
    {
        // Set before Runner.Start and cleared in finally, so later tests in the process do not see
        // it.
        Environment.SetEnvironmentVariable("GAME_DEBUG_BUILD", "1");
        try
        {
            Runner.Start();
            string menu = Send("wait 2", "click Settings", "show");
            Assert.Contains("DebugCompleteUntilChapter2", menu);
            Send("click DebugCompleteUntilChapter2", "click DebugConnectOnline", "wait 1");
            Assert.Equal(1, Session.Account.Progression.CampaignChaptersUnlocked);
            // The connection is a task on another thread, which a fast run of frames can outpace.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => Content.Get<MultiplayerHandler>("Multiplayer").RoomHandler.IsConnectedToMaster, 2000));
            // DebugSetDemo switches the session to the Demo version.
            Send("click DebugSetDemo");
            Assert.Equal(GameVersion.Demo, Session.GameVersion);
        }
        finally { Environment.SetEnvironmentVariable("GAME_DEBUG_BUILD", null); }
    }

    /// <summary>
    /// Title to map as one string split on '|': three heroes picked and no chapter chosen.
    /// </summary>
    const string ToMap = "wait 2|click Play|wait 3|click Campaign|click StartCampaign|wait 1|click PortraitGreycoat|click PortraitTamsin|click PortraitMarlowe|click Ready|wait 2";

    [Fact]
    public void TheMapTutorialRunsThroughEveryClipAndTheMenuReplaysOne()
    {
        Runner.Start();
        Send(ToMap.Split('|'));
        // The tutorial opens on the first of three clips. Two Next clicks reach Loot, and a third
        // closes the panel and records the tutorial as completed.
        Assert.Contains("[1 out of 3. Click anywhere to continue]", Send("show"));
        Send("click TutorialNext", "click TutorialNext");
        Assert.Contains("TutorialTitle: \"Loot\"", Send("show"));
        Send("click TutorialNext", "wait 1");
        Assert.False(Find("TutorialPanel").activeSelf);
        Assert.True(Session.Account.Progression.CompletedTutorialMap);

        // The menu's Tutorials list replays clip 2 on its own, and closing it hides the panel
        // again.
        string replay = Send("key Menu Toggle", "click Tutorials", "click TutorialReplay 2", "show");
        Assert.Contains("TutorialText: \"Pick a hero, then a card, then a target.\"", replay);
        Send("click TutorialReplayClose");
        Assert.False(Find("TutorialPanel").activeSelf);
    }

    /// <summary>Back on the title (which initializes the session again), a won easy run's achievement still raises the
    /// pop-up: the pop-up and the code that progresses achievements share one controller.</summary>
    [Fact]
    public void AfterReturningToTheTitleAnAchievementStillRaisesThePopup()
    {
        Runner.Start();
        // The in-game menu's MainMenu button returns to the title before the achievement is
        // progressed, and the pop-up is read half a second later.
        Send("wait 2", "click Play", "wait 3", "key Menu Toggle", "click MainMenu", "wait 2");
        SessionController.AchievementsController.ProgressAchievement(AchievementType.PGEasy, 1);
        Assert.Contains("AchievementTitle: \"Finish a run on Easy\"", Send("wait 0.5", "show"));
    }
}
