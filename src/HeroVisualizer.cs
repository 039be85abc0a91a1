/*
 * Drives a hero's visuals and UI from bound data values. OnVisualize reads the starting values,
 * registers value listeners, registers the portrait and hero with the turn systems, and subscribes
 * to game events that OnRemove must unsubscribe. Most listeners change only fields immediately and
 * queue their UI refresh on TaskList, so updates play in order with other queued visuals. Turn
 * start rebuilds the ability cards, bust, reactions and power bar for this hero.
 */
using Nest.Components.Grid;
using Nest.Core.Domain.Data;
using System;
using System.Collections;
using UnityEngine;
using UntamedTactics.Domain;
using UntamedTactics.Domain.Unit;
using static NestVisualizer;
using System.Collections.Generic;
using Nest.Core.Domain.Messages;

public class HeroVisualizer : UnitVisualizer
{
    //Overworld hero fields
    public int Power;
    /// <summary>
    /// Power value last shown, used to size the gain/loss popup. For example, a last value of 2 and
    /// a new value of 5 produce a +3 popup.
    /// </summary>
    private int lastPower;
    public int PowerMax;
    /// <summary>
    /// Starts at 0 in OnVisualize rather than being read from data. The UI shows move -
    /// MovedPoints, so move 5 with 2 moved displays 3.
    /// </summary>
    public int MovedPoints;
    public bool HasMortalWounds;

    public AudioClip SwitchCharacterSound;

    public List<AbilityData> AbilityData = new List<AbilityData>();

    /// <summary>
    /// Names of abilities used, kept without duplicates by AddToCardsPlayed. The list is cleared
    /// only in OnRoundEnd.
    /// </summary>
    public List<string> AbilitiesUsedThisTurn = new List<string>();

    public override void OnVisualize()
    {
        base.OnVisualize();

        UnitId = this.Value<string>("HeroId");
        Power = this.Value<int>("Power");
        lastPower = Power;
        PowerMax = this.Value<int>("PowerMax");
        this.AddValueListener<int>("Power", OnPowerUpdate);

        MovedPoints = 0;
        this.AddValueListener<int>("MovedPoints", OnMovedPointsUpdate);

        OnUnitIdUpdate(UnitId);

        this.Value<Coordinates>("Coordinates");

        AbilityData = this.Value<List<AbilityData>>("AvailableAbilities");
        this.AddValueListener<List<AbilityData>>("AvailableAbilities", OnAbilityUpdate);

        // Current and max health both start from the same Health value, so the hero begins at full
        // health.
        this.healthCurrent = this.Value<int>(UnitAttr.Health.ToString());
        this.healthMax = this.Value<int>(UnitAttr.Health.ToString());
        this.AddValueListener<int>(UnitAttr.Health.ToString(), OnMaxHealthUpdate);

        this.move = this.Value<int>(UnitAttr.Move.ToString());
        this.AddValueListener<int>(UnitAttr.Move.ToString(), OnMoveUpdate);

        this.AddValueListener<bool>(UnitAttr.PlayedState.ToString(), OnPlayedStateChange);

        // Registration is queued, and the check keeps a unit from getting a second portrait.
        this.TaskList.EnqueueTask(() =>
        {
            if (!UTVisualizer.TurnOrderHandler.ContainsPortraitCheck(this))
            {
                CharacterPortrait = UTVisualizer.TurnOrderHandler.RegisterUnit(this);
                CharacterPortrait.EnablePortraitVisual();
            }
        });

        InformationVisualizer = UTVisualizer.InformationVisualizer;
        UTVisualizer.TurnHandler.AddHero(this);

        Camera = UTVisualizer.Camera;
        CanvasHealthbar.worldCamera = UTVisualizer.CameraUI;

        this.SetAnimationSpeed(UTVisualizer.GameSpeedMultiplier);

        // Every subscription here has a matching Unsubscribe in OnRemove. Add or remove them in
        // pairs.
        Events.Instance.Subscribe<OnGameEvent>(OnUnitTurnStart);
        Events.Instance.Subscribe<OnGameEvent>(OnUnitDodged);
        Events.Instance.Subscribe<OnGameEvent>(OnUnitNoDamage);
        Events.Instance.Subscribe<OnGameEvent>(OnUnitImmune);
        Events.Instance.Subscribe<OnGameEvent>(OnUnitTakeZeroDamage);
        Events.Instance.Subscribe<OnGameEvent>(OnUnitUseAbility);
        Events.Instance.Subscribe<OnGameEvent>(OnUnitDeath);
        Events.Instance.Subscribe<OnGameEvent>(OnUnitTurnEnd);

        // Set last, after all listeners and subscriptions are in place.
        IsVisualized = true;
    }


    protected override void OnRemove()
    {
        Events.Instance.Unsubscribe<OnGameEvent>(OnUnitTurnStart);
        Events.Instance.Unsubscribe<OnGameEvent>(OnUnitDodged);
        Events.Instance.Unsubscribe<OnGameEvent>(OnUnitNoDamage);
        Events.Instance.Unsubscribe<OnGameEvent>(OnUnitImmune);
        Events.Instance.Unsubscribe<OnGameEvent>(OnUnitTakeZeroDamage);
        Events.Instance.Unsubscribe<OnGameEvent>(OnUnitUseAbility);
        Events.Instance.Unsubscribe<OnGameEvent>(OnUnitDeath);
        Events.Instance.Unsubscribe<OnGameEvent>(OnUnitTurnEnd);

        base.OnRemove();
    }

    /// <summary>
    /// Re-reads the bound value instead of using the argument.
    /// </summary>
    public void OnAbilityUpdate(List<AbilityData> abilities)
    {
        AbilityData = this.Value<List<AbilityData>>("AvailableAbilities");
        if (PersistentInputManager.controlerSupportActivated)
        {
            UTVisualizer.ControllerMouse.StartControllerTurn();
        }
    }

    /// <summary>
    /// The argument is the new move total. It is stored immediately, while the displayed remaining
    /// move is refreshed later from the queue.
    /// </summary>
    public void OnMoveUpdate(int id)
    {
        move = id;
        Debug.Log($"[Move] {move} - {MovedPoints}");
        this.TaskList.EnqueueTask(() =>
        {
            DoMovePointsUpdate();
        });

    }

    /// <summary>
    /// MovedPoints changes only when the queued task runs, so this log shows the old value next to
    /// the new one.
    /// </summary>
    public void OnMovedPointsUpdate(int newVal)
    {
        Debug.Log($"[Move] MovedPoints {MovedPoints} - {newVal}");
        this.TaskList.EnqueueTask(() =>
        {
            DoMovePointsUpdate(newVal);
        });
    }

    private void DoMovePointsUpdate(int newVal)
    {
        MovedPoints = newVal;
        InformationVisualizer.UpdateMove(move - MovedPoints);
        InformationVisualizer.Refresh();
    }

    private void DoMovePointsUpdate()
    {
        InformationVisualizer.UpdateMove(move - MovedPoints);
        InformationVisualizer.Refresh();
    }

    public override void OnUnitTurnStart(TriggerData data)
    {
        base.OnUnitTurnStart(data);

        // The base handler always runs. The rest applies only to an OnUnitTurn trigger whose first
        // parameter matches this unit's Id.
        if (data.TriggerType != "OnUnitTurn" || data.Parameters[0].ToString() != Id.ToString())
        {
            return;
        }

        UTVisualizer.AbilityHandler.CloseCardUI();

        UTVisualizer.InformationVisualizer.OnDeactivation();

        UTVisualizer.MainUI.AbilityTargetingTextShowing = false; //not sure why but need to declare it here to make it work in the below
        UTVisualizer.MainUI.MoveTextShowing = false;
        this.InformationVisualizer.BottomBar.SetActive(false);

        // Queued so this hero's turn UI is built after the visuals already in the queue have
        // played.
        TaskList.EnqueueTask(() =>
        {
            UTVisualizer.TileHandler.ResetAllTiles();
            UTVisualizer.TileHandler.mouseHoveringAvailable = true;
            Debug.Log("Tasklist Hero turn started");
            UTVisualizer.CurrentPlayer = "Player";
            UTVisualizer.AbilityHandler.CurrentCharacter = this;
            this.InformationVisualizer.BottomBar.SetActive(true);
            UTVisualizer.AbilityHandler.SpawnCards(AbilityData);
            UTVisualizer.MainUI.SetCharacterBust(this);

            SoundController.Instance?.PlayEffect(SwitchCharacterSound, 1f);
            InformationVisualizer.SetupReactions(ReactionsMax);
            InformationVisualizer.UpdateReactions(Reactions);
            InformationVisualizer.SetupPowerBar(PowerMax);
            InformationVisualizer.UpdatePower(Power);
            if (CharacterPortrait) CharacterPortrait.OnActivation();

            UTVisualizer.AbilityHandler.AddOwner(this);

            // Controller tile selection needs both controller support and a connected gamepad.
            if (PersistentInputManager.controlerSupportActivated && PersistentInputManager.isThereAGamepadConnected)
            {
                UTVisualizer.TileHandler.ControllerSelectTile(currentTile);
                UTVisualizer.ControllerMouse.StartControllerTurn();
            }

        });
    }

    public void OnPowerUpdate(int newVal)
    {
        TaskList.EnqueueTask(() =>
        {
            DoPowerUpdate(newVal);
        });
    }

    private void DoPowerUpdate(int newVal)
    {
        // A popup appears only when the value actually changed. The bar is updated either way.
        if (lastPower != newVal)
        {
            InformationVisualizer.PowerAddedPopup(newVal - lastPower);
        }
        Power = newVal;
        lastPower = Power;
        InformationVisualizer.UpdatePower(Power);
    }

    /// <summary>
    /// The base end-turn coroutine is started separately and not awaited, so the owner removal and
    /// move-visual hiding below run before it finishes.
    /// </summary>
    public override IEnumerator DoUnitEndTurn()
    {
        Debug.Log($"Unit {this} ended turn");
        StartCoroutine(base.DoUnitEndTurn());
        UTVisualizer.AbilityHandler.RemoveOwner();
        UTVisualizer.ControllerMouse.HideMoveVisual();
        yield break;
    }

    public override void OnRoundEnd() // heroes reset their used abilities at round end, not at turn end
    {
        base.OnRoundEnd();
        HighlightArrow.SetActive(false);
        AbilitiesUsedThisTurn.Clear();
    }

    public override void HighlightUnitIsActive()
    {
        HighlightArrow.SetActive(true);
    }

    /// <summary>
    /// While the hero is still activated, the arrow stays visible. The health bar is hidden unless
    /// PermanentHealthbar is set.
    /// </summary>
    public override void HighlightUnitIsInactive()
    {
        if (isActivated)
        {
            HighlightArrow.SetActive(true);
        }
        else
        {
            HighlightArrow.SetActive(false);
        }


        if (PermanentHealthbar != true)
        {
            HealthBarUI.SetActive(false);
        }
    }

    public void AddToCardsPlayed(string abilityName)
    {
        // The log line prints even when the name is already in the list and nothing is added.
        Debug.Log("[Ability] " + abilityName + " was added to used abilities.");
        if (!AbilitiesUsedThisTurn.Contains(abilityName))
        {
            AbilitiesUsedThisTurn.Add(abilityName);
        }
    }
}
