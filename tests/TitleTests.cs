/*
 * Covers start-up and the title screen: the persistent singletons, the delayed menu and its
 * buttons, pad navigation, credits, Continue, the storefront call to action, and how saves are
 * written on quit and read at the next start. Setup that must come before start-up is passed as an
 * action to Runner.Start. Restart(false) is paired with its own Runner.Start so that such setup
 * can run on the second start.
 */
using System.IO;
using System.Linq;
using Host;
using Steamworks;
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.Other;
using Xunit;

/// <summary>The start: the persistent objects, the title screen and its menu, and the saves, through the host.</summary>
public class TitleTests : Fresh
{
    /// <summary>
    /// Looked up on each access, so after a restart it returns the controller of the new start.
    /// </summary>
    static SessionController Session => Content.Get<SessionController>("SessionController");

    [Fact]
    public void BootKeepsOneCopyOfEachPersistentObjectAcrossSceneLoads()
    {
        Runner.Start();
        var app = ApplicationController.Instance;
        var loader = SceneLoader.Instance;
        var sound = SoundController.Instance;

        // The singletons are captured before the title loads, so the checks show that the scene's
        // own copies did not replace them.
        loader.LoadLevel(Level.TitleScreen);
        Send("wait 4");

        Assert.Equal("TitleScreen", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.True(Find<TitleScreen>());
        // Single throws unless there is exactly one instance, so a leftover duplicate fails the
        // test.
        Assert.Same(app, Object.FindObjectsOfType<ApplicationController>().Single());
        Assert.Same(loader, Object.FindObjectsOfType<SceneLoader>().Single());
        Assert.Same(sound, Object.FindObjectsOfType<SoundController>().Single());
        Assert.Single(Object.FindObjectsOfType<LocalizationHandler>());
        Assert.True(Object.FindObjectsOfType<PersistentInputManager>().Single().enabled);
    }

    [Fact]
    public void OnThePadTheDPadWalksTheMenuRoundAndSouthPressesTheSelectedButton()
    {
        Runner.Start();
        // South first switches to the pad, which selects Play; the d-pad and stick moves are then
        // expected to wrap round to Credits.
        Send("wait 2", "press <Gamepad>/buttonSouth", "wait 0.3", "press <Gamepad>/dpad/up", "press <Gamepad>/leftStick/up");
        Assert.DoesNotContain("CreditsText", Send("show"));
        // The credits text appears only once South presses the selected button.
        Assert.Contains("CreditsText", Send("press <Gamepad>/buttonSouth", "show"));
    }

    [Fact]
    public void TitleShowsItsVersionMusicAndMenuAfterTheDelayWithoutContinueOnAFirstStart()
    {
        Runner.Start();
        // The menu is hidden right after start and shows only after the delay.
        Assert.False(Find("Menu").activeSelf);

        string shown = Send("wait 2", "show");

        Assert.Contains("VersionText: \"Version: 1.0.0\"", shown);
        Assert.Contains("Play: \"Play\" [button]", shown);
        // On a first start there is no saved run, so no Continue button.
        Assert.DoesNotContain("Continue", shown);
        Assert.DoesNotContain("Wishlist", shown);
        Assert.Equal("English", Content.Get<OptionsData>("Options").Language);
        Assert.Same(Find<TitleScreen>().IntroMusic, SoundController.Instance.AudioSourceMusic.clip);
        Assert.True(SoundController.Instance.AudioSourceMusic.isPlaying);
        // The first start writes an account file on its own.
        Assert.True(File.Exists(Path.Combine(DataDir, "account.sav")));
    }

    [Fact]
    public void TheCallToActionShowsOnlyOutsideTheFullEdition()
    {
        // The action runs before start-up, so the title sees a demo build from the beginning.
        Runner.Start(() => Session.GameVersion = GameVersion.Demo);

        Assert.Contains("Wishlist", Send("wait 3", "show"));
    }

    [Fact]
    public void ContinueIsOfferedForAStartedRunAndLoadsThePartysScene()
    {
        Runner.Start();
        Send("wait 2");
        Session.StartNewSession();
        // The run must be marked as started and given a location before saving, since Continue
        // loads the scene for the party's location.
        Session.CurrentSession.HasStarted = true;
        Session.CurrentSession.Party.Location = PartyLocation.Camp;
        Session.SaveSession();

        Restart();
        string shown = Send("wait 2", "show", "click Continue");

        Assert.Contains("Continue: \"Continue\" [button]", shown);
        Assert.Equal(Level.Camp, SceneLoader.Instance.CurrentLevel);
        // The load of the camp scene is still in progress when this is checked.
        Assert.True(SceneLoader.Instance.isLoadingScene);
    }

    [Fact]
    public void CreditsOpenAndCloseAndNameTheExpansionOnlyWhenItIsInstalled()
    {
        Runner.Start();
        string core = Send("wait 2", "click Credits", "show");
        Assert.Contains("CreditsText: \"" + Content.Get<LocalisationDataCard>("CreditsCore").Description + "\"", core);
        Assert.DoesNotContain("expansion", core);
        Send("click CloseCredits");
        Assert.False(Find("CreditsScreen").activeSelf);

        Restart(false);
        Runner.Start(() =>
        {
            SteamAPI.SetClientRunning(true);
            // The setup marks the Steam client as running and the expansion as installed before
            // start-up, so the credits then add the expansion's text.
            SteamApps.SetDlcInstalled(new AppId_t(0u), true);
        });
        Assert.Contains(Content.Get<LocalisationDataCard>("CreditsExpansion").Description, Send("wait 2", "click Credits", "show"));
    }

    [Fact]
    public void PlayLoadsTheRunSceneAndQuitEndsTheGame()
    {
        Runner.Start();
        Send("wait 2", "click Play");
        Assert.Equal(Level.Run, SceneLoader.Instance.CurrentLevel);

        Restart();
        Send("wait 2", "click Quit");
        // Quit on the title ends the runner itself.
        Assert.True(Runner.Ended);
    }

    [Fact]
    public void QuittingSavesTheAccountAndTheRunAndTheNextStartLoadsThem()
    {
        Runner.Start();
        Send("wait 2");
        Session.StartNewSession();
        Session.Account.Progression.Upgrades = 7;
        // The account and the run are changed but never saved explicitly, so only the quit can
        // have written them.
        Send("wait 3", "quit");

        Restart();
        Assert.Equal(7, Session.Account.Progression.Upgrades);
        Assert.True(Session.HasSession());
        // The two waits add up to five seconds, and the loaded run must show at least that much
        // play time.
        Assert.True(Session.CurrentSession.TotalTime >= 5f);
    }

    [Fact]
    public void AnAccountFromAnOlderVersionLosesItsRunButKeepsItsProgress()
    {
        Runner.Start();
        Session.StartNewSession();
        Session.Account.Progression.Upgrades = 3;
        // An older version string in the account makes the next start drop the saved run, keep the
        // progress and stamp the current version.
        Session.Account.GameSettings.Version = "0.2";
        Session.SaveAccount();
        Session.SaveSession();

        Restart();

        Assert.False(Session.HasSession());
        Assert.Equal(3, Session.Account.Progression.Upgrades);
        Assert.Equal(Application.version, Session.Account.GameSettings.Version);
    }

    [Fact]
    public void AchievementsAreBuiltFromTheHandlerAndReachTheStorefrontOnlyInASteamBuild()
    {
        Runner.Start(() => Session.SteamBuild = false);
        SessionController.AchievementsController.ProgressAchievement(Achievement.AchievementType.PGEasy, 1);
        // In a non-Steam build the progress must not reach the storefront, so this read gives
        // false.
        SteamUserStats.GetAchievement("PGEasy", out bool offline);

        Restart(false);
        Runner.Start();
        SessionController.AchievementsController.ProgressAchievement(Achievement.AchievementType.PGEasy, 1);
        SteamUserStats.GetAchievement("PGEasy", out bool online);

        // Each achievement the handler defines must have a matching entry in the controller,
        // looked up by its type name.
        Assert.All(Session.AchievementsHandler.Achievements, a => Assert.NotNull(SessionController.AchievementsController.GetAchievement(a.Type.ToString())));
        Assert.False(offline);
        Assert.True(online);
    }
}
