/*
 * A central battle visualizer that holds the scene's handlers, cameras and UI, which the action
 * visualizers and the tutorial reach through it. On enable it subscribes four handlers to game
 * events, and each ignores every trigger type but its own. Battle start reads the start bonus and
 * frames the camera. It then puts turning units to the board center, an optional opening dialogue,
 * the battle setup and the narration on the shared task queue. GameStarted, BattleSetupDone and
 * IsPlayerTurn gate player input such as ending a turn. Battle end stops the camera and hands the
 * result to the end handler.
 */
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign.WorldSetup;
using UntamedTactics.Overworld.Domain.GameDesign;
using System.Linq;

using System.Collections;
using System.Collections.Generic;
using static NestVisualizer;
using System;
using UntamedTactics.Domain;

using Nest.Core.Domain;
using Nest.Core.Domain.Messages;

using Nest.Core.Domain.Data;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Users;
using UnityEngine.UI;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using UntamedTactics.Domain.Ability;
using UnityEngine.Audio;

using Rarity = UntamedTactics.Overworld.Domain.GameDesign.Loot.Rarity;

public class UTVisualizer : GameVisualizer
{

    #region Variabless

    public SessionController SessionController;
    public OptionsData Options;

    public NestVisualizer Nest;
    public MainUI MainUI;
    public TileInformationVisualizer TileInformationVisualizer;
    public InformationVisualizer InformationVisualizer;
    public EnvironmentVisualizer EnvironmentVisualizer;
    public TurnOrderHandler TurnOrderHandler;
    public TutorialVideoUI Tutorial;
    public TutorialBattle TutorialBattle;
    public AbilityData SelectedAbility { get; set; }
    public TileHandler TileHandler;
    public TurnHandler TurnHandler;
    public AbilityHandler AbilityHandler;
    public BattleEndHandler BattleEndHandler;
    public ParleyAction ParleyHandler;
    public GameObject DialogueCanvas;
    public DialogueController DialogueController;
    public CameraMover Camera;
    public Camera CameraSide;
    public Camera CameraUI;
    public ControllerMouse ControllerMouse;
    public ParleyCardController ParleyCardController;

    public BattleEncounter Encounter;
    public BattleEncounterDataCard EncounterDataCard;

    /// <summary>
    /// Decoded from the first parameter of the battle start event.
    /// </summary>
    private BattleStartBonus battleStartBonus;

    public bool GameStarted { get; private set; }
    public bool BattleSetupDone { get; private set; }
    public bool GameFinished { get; private set; }
    /// <summary>
    /// PreviewMove stores the caller's list itself, so ClearMovePreview empties that same list.
    /// </summary>
    private List<TileVisualizer> highlightedTiles = new List<TileVisualizer>();

    public float GameSpeedMultiplier;

    public string CurrentPlayer;

    /// <summary>
    /// The player's turn is recognised only by the exact string Player.
    /// </summary>
    public bool IsPlayerTurn => CurrentPlayer == "Player";

    public GameObject DebuffEffect, BuffEffect;
    public Texture2D cursorTexture;

    #endregion

    private void OnEnable()
    {
        // Clears any walk indicators left over before the event handlers are attached.
        ClearMovePreview();
        Events.Instance.Subscribe<OnGameEvent>(BattleStart);
        Events.Instance.Subscribe<OnGameEvent>(RoundEnd);
        Events.Instance.Subscribe<OnGameEvent>(BattleEnd);
        Events.Instance.Subscribe<OnGameEvent>(FightEnd);



        SetGameSpeed();


        // Guarded because the sound controller or its narration controller may be absent.
        if (SoundController.Instance && SoundController.Instance.NarrationController)
        {
            SoundController.Instance.NarrationController.ResetNarrationAmount();
        }

        // The level is set only when a scene loader instance exists.
        SceneLoader.Instance?.SetLevel(Level.Battle);


    }

    public void SetGameSpeed()
    {
        // The animation speed from options is copied here and passed on to the main UI.
        GameSpeedMultiplier = Options.AnimationSpeed;
        MainUI.SetSpeed(GameSpeedMultiplier);
    }


    private void OnDisable()
    {
        Events.Instance.Unsubscribe<OnGameEvent>(BattleStart);
        Events.Instance.Unsubscribe<OnGameEvent>(RoundEnd);
        Events.Instance.Unsubscribe<OnGameEvent>(BattleEnd);
        Events.Instance.Unsubscribe<OnGameEvent>(FightEnd);
    }



    /// <summary>
    /// Each grid step is 18 world units on X and Z, at height 0. For example, coordinates (2, 3)
    /// map to (36, 0, 54).
    /// </summary>
    public Vector3 TranslateCoordinates(Nest.Components.Grid.Coordinates coords)
    {
        return new Vector3(coords.X * 18, 0, coords.Y * 18);
    }

    public void BattleStart(Nest.Core.Domain.Messages.TriggerData data)
    {

        if (data.TriggerType != "BattleStart")
        {
            return;
        }

        GameStarted = true;

        Debug.Log("Battle started");



        // The first parameter must be an int. Enum.ToObject does not reject values that have no
        // named BattleStartBonus.
        var bonusInt = (int)data.Parameters[0];
        battleStartBonus = (BattleStartBonus)Enum.ToObject(typeof(BattleStartBonus), bonusInt);



        Camera.StartViewCameraSlide();
        // The camera moves to the second hero only when there are at least two heroes.
        if (TurnHandler.heroes.Count > 1)
            Camera.MoveToTarget(TurnHandler.heroes[1].transform);

        // Scales the camera by the map width, or by 16 when the encounter has no battle map.
        Camera.SetCameraScale(((SessionController.CurrentEncounter as BattleEncounter)?.Map?.Width) ?? 16);

        // Turning the units and adjusting the camera wait in the task queue behind earlier tasks.
        Nest.TaskList.EnqueueTask(() => { TurnCharactersToCenter(); });
        Nest.TaskList.EnqueueTask(() => { Camera.AdjustViewCameraSlide(); });

        Encounter = SessionController.CurrentEncounter as BattleEncounter;

        EncounterDataCard = SessionController.GetDataCard(SessionController.CurrentEncounter.Name) as BattleEncounterDataCard;

        // With a data card, the environment comes from the card and its start dialogue is queued
        // after a half-second delay. Otherwise the environment comes from the encounter itself.
        if (EncounterDataCard)
        {
            EnvironmentVisualizer.OnVisualize(EncounterDataCard);

            if (EncounterDataCard?.StartDialogue)
            {
                Nest.TaskList.EnqueueDelay(0.5f);
                Nest.TaskList.EnqueueTask(StartingDialogue());
            }
        }
        else
        {
            EnvironmentVisualizer.OnVisualize(Encounter);
        }

        // Queued after the optional dialogue, so battle setup follows it in the queue.
        Nest.TaskList.EnqueueTask(StartBattleSequence());
        Nest.TaskList.EnqueueDelay(0.2f);


        // Without a data card or its voice over, narration falls back to the encounter's own
        // narration.
        if (EncounterDataCard != null && EncounterDataCard.VoiceOver != null)
            Nest.TaskList.EnqueueTask(() =>
            {
                StartCoroutine(SoundController.Instance.PlayNarration(EncounterDataCard.VoiceOver));
            });
        else Nest.TaskList.EnqueueTask(() =>
        {
            StartCoroutine(SoundController.Instance.NarrationController.PlayNarrationForBattleEncounter(Encounter));
        });
    }

    IEnumerator StartBattleSequence()
    {
        // Reads the encounter again when the queue reaches this step.
        Encounter = SessionController.CurrentEncounter as BattleEncounter;

        MainUI.ShowObjective(EncounterDataCard);
        MainUI.ActivateTurnOrder();
        Camera.SetCameraMovement(true);

        // From here ending a turn is accepted, and input switches to the battle action map.
        BattleSetupDone = true;
        PersistentInputManager.ChangeActionMapToBattleMap();

        yield break;
    }

    private void TurnCharactersToCenter()
    {
        // Mathf.RoundToInt rounds halves to even. Width 16 gives 8, width 15 gives 7.5 rounded to
        // 8, and width 9 gives 4.5 rounded to 4.
        var center = Mathf.RoundToInt((((SessionController.CurrentEncounter as BattleEncounter)?.Map?.Width) ?? 16) / 2f);

        // The center is taken on the diagonal, where X and Y both equal the center value.
        TileVisualizer centerTile = TileHandler.tiles.Where(x => x.TileCoordinates.X == center && x.TileCoordinates.Y == center).First();
        if (centerTile != null)
        {
            // Units whose object is already gone are skipped.
            TurnHandler.enemies.ForEach((u) => { if (u != null && u.gameObject != null) u.TurnCharacterToTile(centerTile); });
            TurnHandler.heroes.ForEach((u) => { if (u != null && u.gameObject != null) u.TurnCharacterToTile(centerTile); });
        }
    }

    public void RoundEnd(Nest.Core.Domain.Messages.TriggerData data)
    {
        if (data.TriggerType != "RoundEnd")
        {
            return;
        }

        // The cursor reset and the round end handling are queued, so they follow the round's
        // pending visuals.
        Nest.TaskList.EnqueueTask(() =>
        {

            ChangeMouseCursor();
            TurnHandler.OnRoundEnd();
        });
    }

    public void BattleEnd(Nest.Core.Domain.Messages.TriggerData data)
    {
        if (data.TriggerType != "BattleEnd")
        {
            return;
        }

        Nest.TaskList.EnqueueTask(BattleEndSequence(data));
    }

    public void FightEnd(Nest.Core.Domain.Messages.TriggerData data)
    {
        if (data.TriggerType != "FightEnd")
            return;
        // Only records that the fight is over. The end-of-battle presentation happens in
        // BattleEnd.
        GameFinished = true;
    }

    /// <summary>
    /// Lights walk indicators on at most maxMove tiles from the front of the list, but remembers
    /// all of them for clearing. For example, 12 tiles with the default limit light the first 10.
    /// </summary>
    public void PreviewMove(List<TileVisualizer> tiles, int maxMove = 10)
    {
        if (tiles == null || tiles.Count == 0)
            return;

        highlightedTiles = tiles;

        for (int i = 0; i < tiles.Count; i++)
        {
            if (i >= maxMove)
                break;

            tiles[i].WalkIndicator.SetActive(true);
        }
    }

    public void ClearMovePreview()
    {
        foreach (TileVisualizer tile in highlightedTiles)
        {
            tile.WalkIndicator.SetActive(false);
        }
        highlightedTiles.Clear();
    }

    IEnumerator BattleEndSequence(Nest.Core.Domain.Messages.TriggerData data)
    {
        ToggleCameraMovement(false);
        ChangeMouseCursor();


        // The first parameter must be a bool, with true meaning victory.
        bool victory = (bool)data.Parameters[0];

        BattleEndHandler.EndBattle(victory);

        yield break;
    }

    /// <summary>
    /// Common and Unique share blue, and any rarity not listed gets white.
    /// </summary>
    public Color GetRarityColor(Rarity rarity)
    {
        Color color;

        switch (rarity)
        {
            case Rarity.Common:
                color = General.Colors.Colors.Blue;
                break;
            case Rarity.Unique:
                color = General.Colors.Colors.Blue;
                break;
            case Rarity.Set:
                color = General.Colors.Colors.Purple;
                break;
            case Rarity.Epic:
                color = General.Colors.Colors.Orange;
                break;
            case Rarity.Legendary:
                color = General.Colors.Colors.Red;
                break;
            default:
                color = Color.white;
                break;
        }
        return color;
    }

    IEnumerator StartingDialogue()
    {
        DialogueCanvas.SetActive(true);

        DialogueController.SetupDialogue(EncounterDataCard.StartDialogue, this);
        // The coroutine ends only once the dialogue controller reports that the dialogue is over.
        yield return DialogueController.WaitForDialogueEnd();
    }

    public void StartParleyDialogue(string userId, string targetId)
    {
        DialogueCanvas.SetActive(true);
        DialogueController.SetupParleyDialogue(userId, targetId, this);
    }

    public void ChangeMouseCursor(bool normal = true)
    {
        // A null texture restores the system cursor. Otherwise the custom texture is used, with
        // its hotspot at (0.5, 0.5).
        if (normal)
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        else Cursor.SetCursor(cursorTexture, new Vector2(0.5f, 0.5f), CursorMode.Auto);
    }

    public void ToggleCameraMovement(bool turnOn)
    {
        // Turning movement on is refused while a dialogue is running or a character menu is open.
        // Turning it off always goes through.
        if (turnOn)
        {
            if (!DialogueController.dialogueEnded) return;
            if (CharacterUI.Instance.AMenuIsOpen) return;
            Camera.SetCameraMovement(true);
        }
        else Camera.SetCameraMovement(false);
    }
}
