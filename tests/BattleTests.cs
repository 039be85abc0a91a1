using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign.WorldSetup;
using Xunit;

/// <summary>The battle (issue 10): from a started run with a battle encounter selected, through the host's Battle
/// scene, driven by typed commands.</summary>
public class BattleTests : Fresh
{
    static SessionController Session => Content.Get<SessionController>("SessionController");

    readonly List<string> log = new List<string>();

    /// <summary>Starts a run, selects the battle encounter (as the world map does) and loads the battle.</summary>
    void StartBattle(string encounter = "BattleMeadow")
    {
        Runner.Start();
        Application.logMessageReceived += (m, t, type) => { lock (log) log.Add(type + ": " + m + (type == LogType.Exception ? " " + t : "")); };
        Session.StartNewSession();
        Session.SelectEncounter((Session.GetDataCard(encounter) as BattleEncounterDataCard).Encounter);
        SceneLoader.Instance.LoadLevel(Level.Battle);
        Send("wait 3");
    }

    [Fact]
    public void Explore()
    {
        StartBattle();
        string shown = Send("show");
        var cards = Find<AbilityHandler>().abilities;
        shown += "\n=== cards " + string.Join(";", cards.Select(c => c.AbilityData.AbilityId + " playable=" + c.IsPlayable + " cb=" + (c.Callback != null) + " targets=" + c.AvailableTargets.Count + " disabled=" + c.isDisabled));
        var flow = Find<GameHost>().ActiveGameFlow;
        shown += "\n=== units " + string.Join(";", flow.Units.Select(u => u.CardName + "@" + flow.TileById(u.TileId).X + "," + flow.TileById(u.TileId).Y + " hp=" + u.Health));
        shown += "\n=== charge\n" + Send("click Card Charge", "show", "click Tile 4,4", "wait 3", "show");
        shown += "\n=== units " + string.Join(";", flow.Units.Select(u => u.CardName + "@" + flow.TileById(u.TileId).X + "," + flow.TileById(u.TileId).Y + " hp=" + u.Health));
        shown += "\n=== end turn\n" + Send("click End Turn", "wait 3", "show");
        for (int i = 0; i < 40 && !Find("VictoryScreen").activeSelf && !Find("DefeatScreen").activeSelf; i++)
        {
            var hero = Find<AbilityHandler>().CurrentCharacter;
            shown += "\n=== turn " + (hero ? hero.UnitId : "none") + "\n";
            foreach (var card in Find<AbilityHandler>().abilities.ToList())
            {
                if (!card || card.Callback == null || !card.IsPlayable || card.AvailableTargets.Count == 0) continue;
                var tile = UnityEngine.Object.FindObjectsOfType<TileVisualizer>().First(t => t.Id == card.AvailableTargets[0]);
                shown += Send("click " + card.name, "click " + tile.name, "wait 3");
                shown += "played " + card.name + " at " + tile.name + "\n";
            }
            shown += Send("click End Turn", "wait 4", "show");
            shown += "\n=== units " + string.Join(";", flow.Units.Select(u => u.CardName + "@" + flow.TileById(u.TileId).X + "," + flow.TileById(u.TileId).Y + " hp=" + u.Health + (u.Alive ? "" : " dead")));
        }
        shown += "\n=== end\n" + Send("wait 5", "show");
        File.WriteAllText("/tmp/battle/explore.txt", shown + "\n----\n" + string.Join("\n", log));
    }
}
