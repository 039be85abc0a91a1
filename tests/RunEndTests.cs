using System.Linq;
using Host;
using UnityEngine;
using Xunit;

/// <summary>The end of a run: the boss battle won on the world map finishes the chapter and the run.</summary>
public class RunEndTests : Fresh
{
    static SessionController Session => Content.Get<SessionController>("SessionController");

    static bool Active(string name) => Find(name) && Find(name).activeInHierarchy;

    /// <summary>Runs the game while the scene is still the battle, in half seconds.</summary>
    void WaitInBattle(float seconds)
    {
        for (float t = 0; t < seconds && SceneLoader.Instance.CurrentLevel == Level.Battle; t += 0.5f) Send("wait 0.5");
    }

    /// <summary>Fights the battle by typed cards until the scene is left: each hero plays its playable cards on a
    /// target and ends its turn; the first chapter's battle tutorials are clicked away.</summary>
    void FightUntilTheBattleIsLeft()
    {
        var flow = Find<GameHost>().ActiveGameFlow;
        for (int i = 0; i < 80 && SceneLoader.Instance.CurrentLevel == Level.Battle; i++)
        {
            if (Active("TutorialSkip")) Send("click TutorialSkip");
            else if (Active("End Turn") && !flow.Ended)
            {
                foreach (var card in Find<AbilityHandler>().abilities.Where(c => c && c.Callback != null && c.IsPlayable && c.AvailableTargets.Count > 0).ToList())
                {
                    var target = flow.TileById(card.AvailableTargets.Last());
                    Send("click " + card.name, $"click Tile {target.X},{target.Y}");
                    WaitInBattle(2);
                }
                Send("click End Turn");
            }
            WaitInBattle(1);
        }
    }

    [Fact]
    public void FightingTheBossToVictoryCompletesTheChapterAndTheRunAndTheHubStartsAFreshOne()
    {
        StartRun();
        Send("click Lookout", "wait 3", "click 1", "wait 3", "click Crossroads", "wait 3", "click CloseVendor", "wait 3",
            "click End", "wait 3", "click 1", "wait 3", "click RewardContinue", "wait 1", "click Boss", "wait 4");
        Assert.Equal(Level.Battle, SceneLoader.Instance.CurrentLevel);
        var run = Session.CurrentSession;
        var chapter = Session.API.Campaign.ActiveChapter;

        FightUntilTheBattleIsLeft();
        string outro = Send("wait 2", "show");
        Assert.True(run.IsComplete && run.IsWon && chapter.IsComplete);
        Assert.Contains("VideoScreen: \"[film: RidgeVictoryFilm]\"", outro);

        string hub = Send("press <Keyboard>/space", "press <Keyboard>/space", "wait 3", "show");
        Assert.Equal(Level.Run, SceneLoader.Instance.CurrentLevel);
        Assert.Contains("ChapterCompleteText: \"You've completed Chapter 1!\\nContinue Greycoat's quest in Chapter II: The Merchant King!\"", hub);
        Assert.Contains("RunCompleteText: \"The run is over.\"", hub);
        Assert.Contains("ScoreTitle: \"Victory\"", Send("click RunCompleteContinue", "wait 8", "show"));
        Assert.NotSame(run, Session.CurrentSession);
        Assert.False(Session.CurrentSession.IsComplete);

        Restart();
        Assert.DoesNotContain("Continue", Send("wait 2", "show"));
    }
}
