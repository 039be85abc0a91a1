using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh engine and game for each test, as a new process would have, with its own save folder.</summary>
public abstract class Fresh : IDisposable
{
    protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
    protected readonly StringWriter Output = new StringWriter();

    protected Fresh()
    {
        Directory.CreateDirectory(DataDir);
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
        Restart(false);
    }

    /// <summary>Forgets what a process keeps in static state: the game's singletons, events and shared lists.</summary>
    protected static void ClearGameStatics()
    {
        foreach (Type type in typeof(SessionController).Assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition))
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (field.IsLiteral) continue;
                object value = field.GetValue(null);
                bool reference = typeof(Delegate).IsAssignableFrom(field.FieldType) || value is UnityEngine.Object || value is SessionData
                    || value is UntamedTactics.Overworld.Domain.BaseAchievementsController;
                if (reference && !field.IsInitOnly) field.SetValue(null, null);
                else if (value is IEnumerable && !(value is string) && !(value is Array))
                    value.GetType().GetMethod("Clear", BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null)?.Invoke(value, null);
            }
        // The overworld's event hub is one instance a process: a camp left without a scene load stays subscribed.
        ((IDictionary)typeof(global::EventHandler).GetField("listeners", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(global::EventHandler.Instance)).Clear();
    }

    /// <summary>Starts the game from the title as the host does; the first start of a test runs no frame.</summary>
    protected void Restart(bool start = true)
    {
        Engine.Reset();
        ClearGameStatics();
        if (start) Runner.Start();
    }

    protected string Send(params string[] commands)
    {
        Output.GetStringBuilder().Clear();
        foreach (string command in commands) Runner.Execute(command, Output);
        return Output.ToString();
    }

    /// <summary>Title → Play → the first chapter → Greycoat, Tamsin, Marlowe → Ready → the map's first-visit tutorial
    /// skipped: the world map as typed. Returns what `show` prints there.</summary>
    protected string StartRun()
    {
        Runner.Start();
        Send("wait 2", "click Play", "wait 3", "click Campaign", "click StartCampaign", "wait 1",
            "click PortraitGreycoat", "click PortraitTamsin", "click PortraitMarlowe", "click Ready", "wait 3");
        return Send("click TutorialSkip", "wait 3", "show");
    }

    /// <summary>A started run with the battle encounter selected (as the world map selects it) and the Battle scene
    /// loaded, as BattleTests starts its fights.</summary>
    protected void StartFight(string encounter)
    {
        Runner.Start();
        var session = Content.Get<SessionController>("SessionController");
        session.StartNewSession();
        session.Account.Progression.CompletedTutorial = true; // the first chapter's battle tutorial is seen
        session.SelectEncounter((session.GetDataCard(encounter) as BattleEncounterDataCard).Encounter);
        SceneLoader.Instance.LoadLevel(Level.Battle);
        Send("wait 3");
    }

    protected static GameObject Find(string name) => Engine.SceneObjects.FirstOrDefault(g => g.name == name);

    protected static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    /// <summary>The fight's engine, and one of its units by card name and its cell ("x,y").</summary>
    protected static UntamedTactics.MainGameFlow Flow => Find<GameHost>().ActiveGameFlow;
    protected static UntamedTactics.MainGameFlow.BattleUnit Unit(string name) => Flow.Units.First(u => u.CardName == name);
    protected static string Cell(UntamedTactics.MainGameFlow.BattleUnit unit) => $"{Flow.TileById(unit.TileId).X},{Flow.TileById(unit.TileId).Y}";

    public void Dispose()
    {
        // Stops a game thread still waiting for an answer, as leaving the scene does.
        Find<GameHost>()?.ActiveGame?.Stop();
        Engine.Reset();
        ClearGameStatics();
        try { Directory.Delete(DataDir, true); } catch (IOException) { }
    }
}
