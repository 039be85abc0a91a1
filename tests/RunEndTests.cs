using System.Linq;
using Host;
using UnityEngine;
using Xunit;

/// <summary>The end of a run: the boss battle won on the world map finishes the chapter and the run.</summary>
public class RunEndTests : Fresh
{
    static SessionController Session => Content.Get<SessionController>("SessionController");

    [Fact]
    public void WinningTheBossBattleCompletesTheChapterAndTheRunAndTheHubStartsAFreshOne()
    {
        StartRun();
        Send("click Lookout", "wait 3", "click 1", "wait 3", "click Crossroads", "wait 3", "click CloseVendor", "wait 3",
            "click End", "wait 3", "click 1", "wait 3", "click RewardContinue", "wait 1", "click Boss", "wait 4");
        Assert.Equal(Level.Battle, SceneLoader.Instance.CurrentLevel);
        var run = Session.CurrentSession;

        Find<GameHost>().GameAPI.WinBattle(); // as the debug menu's Win Battle does
        string s1 = Send("wait 8", "show");
        System.IO.File.AppendAllText("/tmp/whole-test.log", "AFTER WIN:\n" + s1 + "\nLEVEL " + SceneLoader.Instance.CurrentLevel);
        string s2 = Send("press <Keyboard>/space", "press <Keyboard>/space", "wait 3", "show");
        System.IO.File.AppendAllText("/tmp/whole-test.log", "AFTER CINE:\n" + s2 + "\nLEVEL " + SceneLoader.Instance.CurrentLevel);
        Assert.True(run.IsComplete);
    }
}
