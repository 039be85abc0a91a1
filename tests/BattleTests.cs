/*
 * Drives a battle end to end through the host. Each test starts the fight with StartFight and
 * issues typed commands with Send (hover, click, press, wait, show). It then checks both the
 * engine's state, read through Flow and Unit, and the scene's visualizers, found by name. EndRound
 * and the victory loop poll with bounded retries, because the engine advances on its own game
 * thread and the client shows the enemies' turns after it. GameThread reads that thread by
 * reflection so tests can join it once the battle ends or the scene is left. The last tests call
 * the engine's rules directly: turn order, reachable tiles, walk paths and range patterns.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Host;
using UnityEngine;
using UntamedTactics;
using UntamedTactics.Domain.Unit;
using UntamedTactics.Overworld.Domain.GameDesign.WorldSetup;
using Xunit;

/// <summary>The battle: a started run with a battle encounter selected (as the world map selects it),
/// the Battle scene loaded, and the fight driven by typed commands. The party is the run's: Marlowe (speed 6),
/// Greycoat and Tamsin (5) at (1,3), (1,2), (1,4); the meadow's Thornling (4,2) and Shellback (4,4).</summary>
public class BattleTests : Fresh
{
    /// <summary>
    /// Looked up in Content on every access, since it is an expression-bodied property.
    /// </summary>
    static SessionController Session => Content.Get<SessionController>("SessionController");

    /// <summary>
    /// Defaults to the meadow encounter whose units and cells the assertions below rely on; only
    /// the defeat test passes another.
    /// </summary>
    void StartBattle(string encounter = "BattleMeadow") => StartFight(encounter);

    /// <summary>Ends the heroes' turns until it is a hero's turn of the next round (the enemies act between).</summary>
    void EndRound()
    {
        // Both loops stop after 20 tries, so a stalled engine fails the test instead of hanging
        // it. The first loop stops as soon as the round number changes. The second waits until End
        // Turn is active and no ability card is active.
        int round = Flow.Round;
        // Each End Turn click ends one hero's turn; the three-second wait lets the engine thread
        // run the next unit.
        for (int i = 0; i < 20 && Flow.Round == round; i++) Send("click End Turn", "wait 3");
        // The client shows the enemies' turns after the engine has moved on; the next hero's End Turn and cards come after.
        for (int i = 0; i < 20 && !(Find("End Turn") && Find("End Turn").activeInHierarchy && !(Find("AbilityCard(Clone)") is GameObject card && card.activeInHierarchy)); i++) Send("wait 1");
    }

    [Fact]
    public void SetupBuildsTheBoardTheUnitsTheTurnOrderAndTheObjective()
    {
        StartBattle();
        string shown = Send("show");

        // The board is 36 tiles, counted from their TileVisualizer components.
        Assert.Equal(36, Object.FindObjectsOfType<TileVisualizer>().Length);
        Assert.Equal(new[] { "Greycoat", "Marlowe", "Tamsin" }, Object.FindObjectsOfType<HeroVisualizer>().Select(h => h.UnitId).OrderBy(n => n));
        Assert.Equal(new[] { "Shellback", "Thornling" }, Object.FindObjectsOfType<MinionVisualizer>().Select(h => h.UnitId).OrderBy(n => n));
        Assert.Equal("Tile 1,3", Find("Hero Marlowe").GetComponent<HeroVisualizer>().currentTile.name);
        Assert.Contains("ObjectiveText: \"Defeat all enemies\"", shown);
        Assert.Contains("Portrait Shellback: \"30\"", shown);
        // Portraits are ordered by sibling index, so this checks their layout order against the
        // same initiative order that TurnOrderIsByInitiativeHighestFirstHeroesFirstOnATie asserts
        // on the engine.
        var order = Object.FindObjectsOfType<PortraitVisualizer>().OrderBy(p => p.transform.GetSiblingIndex()).Select(p => p.name).ToArray();
        Assert.Equal(new[] { "Portrait Marlowe", "Portrait Greycoat", "Portrait Tamsin", "Portrait Thornling", "Portrait Shellback" }, order);
        Assert.True(Find<UTVisualizer>().GameStarted);
    }

    [Fact]
    public void AHeroMovesCastsAnAbilityOnAMinionAndEndsItsTurn()
    {
        StartBattle();
        string shown = Send("show");
        Assert.Contains("Card Eviscerate: \"Eviscerate\"", shown);
        Assert.Contains("Card Charge: \"Charge\"", shown);
        Assert.Contains("End Turn: \"End Turn\" [button]", shown);

        // Hovering (3,3) from Marlowe's (1,3) lights the walk indicator on (2,3), the tile between
        // them.
        Send("hover Tile 3,3");
        Assert.True(Find("Tile 2,3").GetComponent<TileVisualizer>().WalkIndicator.activeSelf);
        Send("click Tile 3,3", "wait 2");
        Assert.Equal("3,3", Cell(Unit("Marlowe")));
        // Two steps from (1,3) to (3,3) leave MovedPoints at 2, which the Charge test compares
        // with 0.
        Assert.Equal(2, Unit("Marlowe").Object.ValueOf<int>("MovedPoints"));
        Assert.Equal("Tile 3,3", Find("Hero Marlowe").GetComponent<HeroVisualizer>().currentTile.name);

        // The damage is not fixed, so only a range below the Shellback's 30 health is asserted.
        // The health bar text must show the same value as the engine.
        shown = Send("click Card Charge", "click Tile 4,4", "wait 2", "show");
        int health = Unit("Shellback").Health;
        Assert.InRange(health, 1, 29);
        Assert.Contains($"Health Shellback: \"{health}/30\"", shown);

        // Once a round: the used card is not offered again.
        Send("click Card Charge", "click Tile 4,4", "wait 2");
        // Comparing with the saved value rather than 30 isolates the second click, which changed
        // nothing.
        Assert.Equal(health, Unit("Shellback").Health);

        // Ending Marlowe's turn passes to Greycoat, next in turn order. Greycoat's hand holds
        // Preparation, and CurrentCharacter shows the ability handler switched units.
        shown = Send("click End Turn", "wait 3", "show");
        Assert.Contains("Card Preparation: \"Preparation\"", shown);
        Assert.Same(Find("Hero Greycoat").GetComponent<HeroVisualizer>(), Find<AbilityHandler>().CurrentCharacter);
    }

    [Fact]
    public void ChargeTakesItsCasterNextToTheFoeWithoutSpendingItsMove()
    {
        StartBattle();
        // From (1,3) toward the Shellback at (4,4), Charge lands Marlowe on (3,3) while
        // MovedPoints stays 0, unlike the walk above that left it at 2.
        Send("click Card Charge", "click Tile 4,4", "wait 3");
        Assert.Equal("3,3", Cell(Unit("Marlowe")));
        Assert.Equal(0, Unit("Marlowe").Object.ValueOf<int>("MovedPoints"));
    }

    [Fact]
    public void APadsStickStepsTheTileCursorFromTheHeroAndItsShoulderMovesFromMoveToTheCards()
    {
        StartBattle();
        // Each Send ends with show, and its returned text is what the assertion searches. The
        // shoulder press puts the selection frame on Move and the tile cursor on Marlowe's cell.
        string plugged = Send("press <Gamepad>/rightShoulder", "wait 1", "show");
        Assert.Contains("MoveSelectionFrame: [image AbilitySpriteOn]", plugged);
        Assert.Contains("TileCell: \"1, 3\"", plugged); // Marlowe's
        Assert.Contains("TileCell: \"0, 4\"", Send("press <Gamepad>/leftStick/left", "wait 1", "show"));
        // A second shoulder press moves the selection off Move onto the cards, turning the frame's
        // sprite off.
        Assert.Contains("MoveSelectionFrame: [image AbilitySpriteOff]", Send("press <Gamepad>/rightShoulder", "wait 1", "show"));
        // A card given up for the move action leaves nothing selected: back on the pad, the move action shows again.
        Send("press <Gamepad>/buttonEast", "wait 1", "press <Keyboard>/k", "wait 1");
        Assert.Contains("InstructionText: \"Move\"", Send("press <Gamepad>/buttonSouth", "wait 1", "show"));
    }

    [Fact]
    public void TheEnemiesMoveTowardTheHeroesAndUseTheirAbilities()
    {
        StartBattle();
        // EndRound only clicks End Turn for the heroes, so the positions asserted below come from
        // the minions' own moves: the Thornling from (4,2) to (2,2) and the Shellback from (4,4)
        // to (2,4).
        EndRound();

        // Each minion walked up to a hero and used an ability on it.
        Assert.Equal("2,2", Cell(Unit("Thornling")));
        Assert.Equal("2,4", Cell(Unit("Shellback")));
        Assert.Equal("Tile 2,2", Find("Minion Thornling").GetComponent<MinionVisualizer>().currentTile.name);
        // At least one ability per minion; the heroes used none this round.
        Assert.True(Flow.GenerateBattleStats().AbilitiesUsed >= 2);
        // After the enemies act, the turn is back with Marlowe, first in initiative.
        Assert.Same(Find("Hero Marlowe").GetComponent<HeroVisualizer>(), Find<AbilityHandler>().CurrentCharacter);
    }

    [Fact]
    public void ARoundEndsWhenEveryUnitHasActedAndUsedAbilitiesComeBack()
    {
        StartBattle();
        Send("click Card Charge", "click Tile 4,4", "wait 2");
        // The cast is recorded on the hero's visualizer under the ability id AbilityCharge.
        Assert.Contains("AbilityCharge", Find("Hero Marlowe").GetComponent<HeroVisualizer>().AbilitiesUsedThisTurn);
        EndRound();

        // The round counter went from 1 to 2, and every hero's used-abilities list was cleared
        // with it.
        Assert.Equal(2, Flow.Round);
        Assert.Empty(Object.FindObjectsOfType<HeroVisualizer>().SelectMany(h => h.AbilitiesUsedThisTurn));
        int health = Unit("Shellback").Health;
        Send("click Card Charge", $"click Tile {Cell(Unit("Shellback"))}", "wait 2"); // wherever it is now that the first Charge took Marlowe next to it
        // Lower health shows the card could be cast again in the new round.
        Assert.True(Unit("Shellback").Health < health);
    }

    [Fact]
    public void TheHeroesFightOnToVictoryTheEncounterIsCompletedAndTheWorldMapLoads()
    {
        StartBattle();
        MainGameFlow flow = Flow;
        Thread thread = GameThread();
        bool InBattle() => SceneLoader.Instance.CurrentLevel == Level.Battle && !Find("VictoryScreen").activeSelf;
        // Each pass plays every card that has a callback, is playable and has a target, aiming at
        // the last available target, and then ends the turn. The pass count is capped at 40.
        for (int i = 0; i < 40 && InBattle(); i++)
        {
            // The loop iterates over a copy, so a change to the hand during a cast does not break
            // the enumeration.
            foreach (var card in Find<AbilityHandler>().abilities.ToList())
            {
                // The !card check is Unity's destroyed-object test, which skips cards destroyed
                // since the copy was taken.
                if (!card || card.Callback == null || !card.IsPlayable || card.AvailableTargets.Count == 0) continue;
                var target = flow.TileById(card.AvailableTargets.Last());
                Send("click " + card.name, $"click Tile {target.X},{target.Y}", "wait 2");
            }

            // End Turn is skipped once the victory screen shows or the scene is no longer Battle.
            if (InBattle()) Send("click End Turn", "wait 3");
        }

        // flow was read once before the loop, so these checks look at this battle's engine even
        // after the scene has changed.
        Assert.True(flow.Ended && flow.Victory);
        Assert.All(flow.Units.Where(u => !u.IsHero), u => Assert.False(u.Alive));
        // The game thread must finish within two seconds of the victory.
        Assert.True(thread.Join(2000));
        Send("wait 5");
        Assert.Equal(Level.WorldMap, SceneLoader.Instance.CurrentLevel);
        // After five seconds the world map is loaded, the session no longer holds the encounter,
        // and the party has 25 experience.
        Assert.Null(Session.CurrentEncounter);
        Assert.Equal(25, Session.CurrentSession.Party.Experience);
    }

    /// <summary>
    /// Reads the non-public MainGameThread field of the scene's GameHost by reflection, so tests
    /// can check IsAlive or join it.
    /// </summary>
    Thread GameThread() => (Thread)typeof(GameHost).GetField("MainGameThread", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Find<GameHost>());

    [Fact]
    public void ALostBattleShowsTheDefeatScreenAndItsButtonsWork()
    {
        StartBattle("BattleBrutes");
        // BattleBrutes is lost by doing nothing but ending turns, with at most 20 clicks until the
        // defeat screen appears.
        for (int i = 0; i < 20 && !Find("DefeatScreen").activeSelf; i++) Send("click End Turn", "wait 3");
        string shown = Send("show");
        Assert.Contains("DefeatText: \"Defeat\"", shown);
        Assert.Contains("Restart: \"Restart\" [button]", shown);
        Assert.False(Flow.Victory);
        // By the time the defeat screen shows, the game thread has already stopped.
        Assert.False(GameThread().IsAlive);
        // The fight's music is stopped and the defeat's started at once: the stop's fade does not cut the new track.
        Send("wait 2");
        Assert.Equal(Find<BattleEndHandler>().DefeatMusic, SoundController.Instance.AudioSourceMusic.clip);
        Assert.True(SoundController.Instance.AudioSourceMusic.isPlaying);

        // Restart reloads the Battle scene with the defeat screen hidden. The turns are then ended
        // again to reach a second defeat, where Exit run leads to the title.
        Send("click Restart", "wait 3");
        Assert.Equal("Battle", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.False(Find("DefeatScreen").activeSelf);
        for (int i = 0; i < 20 && !Find("DefeatScreen").activeSelf; i++) Send("click End Turn", "wait 3");
        Send("click Exit run", "wait 4");
        Assert.Equal("TitleScreen", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void LeavingTheBattleSceneStopsTheGameThread()
    {
        StartBattle();
        Thread thread = GameThread();
        Assert.True(thread.IsAlive);
        // The level is left directly, not through the battle's end, and the thread must still
        // finish within two seconds after the three-second wait.
        SceneLoader.Instance.LoadLevel(Level.TitleScreen);
        Send("wait 3");
        Assert.True(thread.Join(2000));
    }

    // The rules.

    [Fact]
    public void TurnOrderIsByInitiativeHighestFirstHeroesFirstOnATie()
    {
        StartBattle();
        // Marlowe's speed 6 puts him first; Greycoat comes before Tamsin at the same speed 5.
        Assert.Equal(new[] { "Marlowe", "Greycoat", "Tamsin", "Thornling", "Shellback" }, Flow.TurnOrder().Select(u => u.CardName));
    }

    [Fact]
    public void MoveReachesFreeTilesWithinTheMovePointsAndPathsGoAroundUnits()
    {
        StartBattle();
        var marlowe = Unit("Marlowe");
        var reachable = Flow.ReachableTiles(marlowe).Select(t => Flow.TileById(t)).ToList();
        // Every reachable tile is within Manhattan distance 4 of Marlowe's (1,3).
        Assert.All(reachable, t => Assert.True(System.Math.Abs(t.X - 1) + System.Math.Abs(t.Y - 3) <= 4));
        // (1,2) is Greycoat's cell, so occupied tiles are never reachable.
        Assert.DoesNotContain(reachable, t => t.X == 1 && t.Y == 2);
        // (5,3) is exactly 4 steps away and free; (5,4) is 4+1 = 5 steps, beyond range.
        Assert.Contains(reachable, t => t.X == 5 && t.Y == 3);
        Assert.DoesNotContain(reachable, t => t.X == 5 && t.Y == 4);
        // From (1,3) to (1,1) the heroes at (1,2) and (1,4) are walked around: (0,3) or (2,3) first.
        var path = Flow.GameApi.GetWalkPath(marlowe.Id, Flow.TileAt(1, 1).Id).Select(t => Flow.TileById(t)).ToList();
        // The straight route to (1,1) is 2 steps, but going around the heroes takes 4 tiles, for
        // example (0,3), (0,2), (0,1), (1,1), with the start tile not counted.
        Assert.Equal(4, path.Count);
        Assert.Equal((1, 1), (path.Last().X, path.Last().Y));
        Assert.DoesNotContain(path, t => Flow.UnitOnTile(t.Id) != null);
    }

    [Fact]
    public void RangePatternsSquareCircleLineAndLanes()
    {
        StartBattle();
        var api = Flow.GameApi;
        int center = Flow.TileAt(2, 2).Id;
        List<(int, int)> Cells(IEnumerable<int> ids) => ids.Select(i => (Flow.TileById(i).X, Flow.TileById(i).Y)).ToList();
        // Radius 1 around (2,2) is the 3×3 block, centre included: 9 tiles.
        Assert.Equal(9, api.GetSquareRange(center, 1).Count);
        var circle = Cells(api.GetCircleRange(center, 2));
        Assert.Contains((4, 3), circle);
        Assert.DoesNotContain((4, 4), circle);
        // Toward (5,3), which is off row 2, the lane still runs along row 2 for its length of 3,
        // starting beside the centre.
        Assert.Equal(new[] { (3, 2), (4, 2), (5, 2) }, Cells(api.GetLineAttackLane(center, Flow.TileAt(5, 3).Id, 3, true)));
        // Toward (0,2) the lane of length 5 ends at the board's edge after two tiles.
        Assert.Equal(new[] { (1, 2), (0, 2) }, Cells(api.GetLineAttackLane(center, Flow.TileAt(0, 2).Id, 5, true)));
        Assert.Equal(8, api.GetQueenLanes(center, 2, true).Count);
        // Sixteen is eight directions of two tiles each; with the flag set the count is 8.
        Assert.Equal(16, api.GetQueenLanes(center, 2, false).Count);
        // The Thornling's spit runs along the grid lines and stops at the first unit.
        var spit = Unit("Thornling").Abilities.First(a => a.AbilityId == "MinionSpit");
        // From the Thornling's (4,2) toward Greycoat at (1,2), the spit covers three tiles and
        // includes the tile of the unit that stops it.
        Assert.Equal(new[] { (3, 2), (2, 2), (1, 2) }, Cells(Flow.AffectedTiles(Unit("Thornling"), spit, Flow.TileAt(1, 2).Id)));
    }
}
