/*
 * Plays battle tutorial videos in response to game events. It runs only in the campaign chapter
 * with this display name, for an account that has not finished the tutorial, and otherwise
 * deactivates itself. Each trigger maps to a numbered step, chosen by the battle start, counters
 * of unit turns started and ended, a finished move, the ability used or the parley meter.
 * ChooseStep queues the video after a one-second delay and sets that step's flag, which the
 * guarded triggers check. Any battle end marks the tutorial complete and saves the account.
 */
using System.Collections.Generic;
using UnityEngine;
using Nest.Core.Domain;
using Nest.Core.Domain.Messages;
using UntamedTactics.Domain;
using UntamedTactics.Domain.Ability;
using static NestVisualizer;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.WorldSetup;

public class TutorialBattle : MonoBehaviour
{

    public UTVisualizer UTVisualizer;
    public TutorialVideoUI Tutorial;

    /// <summary>
    /// One flag per step number in ChooseStep, set when that step is queued.
    /// </summary>
    bool MoveTutorialDone, TileTutorialDone, PowerAbilityTutorialDone, StatusEffectTutorialDone, TurnOrderTutorialDone, InteractingTutorialDone, SleepingEnemiesTutorialDone, AttackResistanceTutorialDone, ReactionsTutorialDone, ParleyTutorialDone, PushTutorialDone;
    /// <summary>
    /// Counted from this component's creation and compared to exact values, so each count picks its
    /// step at most once.
    /// </summary>
    int unitTurnsEnded, unitTurnStarted;

    bool tutorialIsOn = false;

    private void OnEnable()
    {
        // Without a visualizer the component stays active but subscribes to nothing.
        if (UTVisualizer == null)
        {
            return;
        }

        // All three must hold: the tutorial is not completed, this is a campaign session, and the
        // active chapter's display name matches exactly.
        if (UTVisualizer.SessionController.Account.Progression.CompletedTutorial == false &&
            UTVisualizer.SessionController.isCampaign &&
            UTVisualizer.SessionController.API.Campaign.ActiveChapter.DisplayName == "Chapter I: A Strange Land")
        {
            Events.Instance.Subscribe<OnGameEvent>(ReceiveTutorialEvent);
        }
        else
        {
            // Deactivating keeps the tutorial out of every other battle.
            gameObject.SetActive(false);
        }
    }

    private void OnDisable()
    {
        Events.Instance.Unsubscribe<OnGameEvent>(ReceiveTutorialEvent);
    }



    /// <summary>
    /// Trigger types are matched as exact strings. One event can choose several steps, and each is
    /// queued in turn.
    /// </summary>
    private void ReceiveTutorialEvent(TriggerData data)
    {
        if (data.TriggerType == "BattleStart")
        {
            ChooseStep(0);
        }

        if (data.TriggerType == "OnUnitTurnStart")
        {

            // For example, the second turn start queues step 6. The third queues step 5 unless its
            // flag is already set.
            unitTurnStarted++;
            if (!SleepingEnemiesTutorialDone)
                if (unitTurnStarted == 2)
                {
                    Debug.Log("[Tutorial] Starting Sleep tutorial.");
                    ChooseStep(6);
                }

            if (!InteractingTutorialDone)
                if (unitTurnStarted == 3)
                {
                    Debug.Log("[Tutorial] Starting Interacting  tutorial.");
                    ChooseStep(5);
                }

        }

        if (data.TriggerType == "OnUnitTurnEnd")
        {
            // The first turn end queues step 2 if a finished move has not already done so. The
            // second turn end queues step 5 each time it is reached.
            unitTurnsEnded++;
            if (!PowerAbilityTutorialDone)
                if (unitTurnsEnded == 1)
                {
                    Debug.Log("[Tutorial] Starting PowerAbility tutorial.");
                    ChooseStep(2);
                }
            if (unitTurnsEnded == 2)
            {
                Debug.Log("[Tutorial] Starting Interacting  tutorial.");
                ChooseStep(5);
            }
        }
        if (data.TriggerType == "OnUnitEndMove")
        {
            // A finished move also picks step 2, so whichever comes first, this or the first turn
            // end, plays it.
            if (!PowerAbilityTutorialDone)
            {
                Debug.Log("[Tutorial] Starting PowerAbility tutorial.");
                ChooseStep(2);
            }
        }

        if (data.TriggerType == "OnUnitUseAbility")
        {

            // The second parameter must hold the AbilityData, because this cast throws on any
            // other type.
            AbilityData ability = (AbilityData)data.Parameters[1];
            // Step 1 plays only while its flag is still unset.
            if (!TileTutorialDone)
                if (ability.AbilityId == "Move")
                {
                    ChooseStep(1);
                }
            // Step 8 is picked when the ability's Tags attribute, read as a list of strings,
            // contains Reaction.
            if (!ReactionsTutorialDone)
                if (ability.ValueOf<List<string>>(Attr.Tags.ToString()).Contains("Reaction"))
                {
                    ChooseStep(8);

                }
            if (!AttackResistanceTutorialDone)
            {
                // Display names come from the game design card for the ability id, and the same
                // lookup repeats in each block below. For example, using Eviscerate before step 7
                // has played queues step 7.
                var aData = UTVisualizer.SessionController.GameDesignCard.GetDataCard(ability.AbilityId) as AbilityDataCard;
                if (aData.DisplayName == "Eviscerate" ||
                    aData.DisplayName == "Aim & Shoot" ||
                    aData.DisplayName == "Toxic Vial" ||
                    aData.DisplayName == "Bottled Terror")
                {
                    ChooseStep(7);
                }
            }
            if (!PushTutorialDone)
            {
                var aData = UTVisualizer.SessionController.GameDesignCard.GetDataCard(ability.AbilityId) as AbilityDataCard;
                if (aData.DisplayName == "Push" ||
                    aData.DisplayName == "Tail Swipe")
                {
                    ChooseStep(10);
                }
            }
            if (!StatusEffectTutorialDone)
            {
                var aData = UTVisualizer.SessionController.GameDesignCard.GetDataCard(ability.AbilityId) as AbilityDataCard;
                if (aData.DisplayName == "Preparation" || aData.DisplayName == "Commanding Shout")
                {
                    Debug.Log("[Tutorial] Starting Status Effect tutorial.");
                    ChooseStep(3);
                }
            }
            if (!ParleyTutorialDone)
            {
                var aData = UTVisualizer.SessionController.GameDesignCard.GetDataCard(ability.AbilityId) as AbilityDataCard;
                if (aData.DisplayName == "Parley")
                {
                    Debug.Log("[Tutorial] Starting Parley tutorial.");
                    ChooseStep(9);
                }
            }
        }

        // For example, a meter update whose second parameter is 10 or more queues step 9, unless
        // using Parley already did.
        if (!ParleyTutorialDone && data.TriggerType == "UpdateParleyMeter" && (int)data.Parameters[1] >= 10)
        {
            Debug.Log("[Tutorial] Starting Parley tutorial.");
            ChooseStep(9);
        }

        if (data.TriggerType == "BattleEnd")
        {
            // Set on any battle end, won or lost, and saved at once, so the OnEnable check keeps
            // the tutorial off in later battles.
            UTVisualizer.SessionController.Account.Progression.CompletedTutorial = true;
            UTVisualizer.SessionController.SaveAccount();
        }
    }

    private void ChooseStep(int step)
    {
        // The delay is queued first, so each video starts a second after whatever was already
        // queued.
        UTVisualizer.Nest.TaskList.EnqueueDelay(1f);
        UTVisualizer.Nest.TaskList.EnqueueTask(Tutorial.TutorialSequenceBattle(step));
        // Flags are set now rather than when the video plays, so guarded triggers cannot queue the
        // same step twice while it waits.
        switch (step)
        {
            case 0:
                MoveTutorialDone = true;
                break;
            case 1:
                TileTutorialDone = true;
                break;
            case 2:
                PowerAbilityTutorialDone = true;
                break;
            case 3:
                StatusEffectTutorialDone = true;
                break;
            case 4:
                TurnOrderTutorialDone = true;
                break;
            case 5:
                InteractingTutorialDone = true;
                break;
            case 6:
                SleepingEnemiesTutorialDone = true;
                break;
            case 7:
                AttackResistanceTutorialDone = true;
                break;
            case 8:
                ReactionsTutorialDone = true;
                break;
            case 9:
                ParleyTutorialDone = true;
                break;
            case 10:
                PushTutorialDone = true;
                break;
            // Numbers outside 0 to 10 still queue their video but set no flag.
            default:
                break;
        }
    }
}
