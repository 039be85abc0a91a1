/*
 * Runs the end of a battle. Victory plays a sound, shows its screen and queues a sequence on the
 * Nest task list. That sequence waits for looting, plays narration and any end dialogue, detects a
 * final campaign boss, completes the encounter, waits for the experience bar and voice, and then
 * loads the next scene. Defeat queues a sequence that swaps music, shows the defeat screen and
 * narrates. Looting state arrives through game events, and button handlers reload scenes.
 */
using System.Collections;
using System.Collections.Generic;
using Nest.Core.Domain.Messages;
using UnityEngine;

/// <summary>
/// Class representing the visualization and handling of battle sequences at the end of a battle.
/// </summary>
public class BattleEndHandler : MonoBehaviour
{
    public GameObject VictoryScreen;
    public GameObject DefeatScreen;

    private bool isLooting;

    public AudioClip VictorySound;
    public AudioClip DefeatMusic;

    public UTVisualizer UTVisualizer;

    public GameObject GameEndCTA;

    private void OnEnable()
    {
        // Both handlers subscribe to the same event type and filter on the TriggerType string, so
        // each receives every game event.
        Events.Instance.Subscribe<NestVisualizer.OnGameEvent>(LootingEnd);
        Events.Instance.Subscribe<NestVisualizer.OnGameEvent>(LootingStart);
    }

    private void OnDisable()
    {
        Events.Instance.Unsubscribe<NestVisualizer.OnGameEvent>(LootingEnd);
        Events.Instance.Unsubscribe<NestVisualizer.OnGameEvent>(LootingStart);
    }

    public void LootingEnd(TriggerData data)
    {
        if (data.TriggerType != "LootingEnd") return;
        isLooting = false;
    }

    public void LootingStart(TriggerData data)
    {
        if (data.TriggerType != "LootingStart") return;
        isLooting = true;
    }

    public void EndBattle(bool playerHasWon)
    {
        if (playerHasWon)
            Victory();
        else
            Defeat();
    }

    private void Victory()
    {
        SoundController.Instance?.PlayEffect(VictorySound, 0.5f);
        VictoryScreen.SetActive(true);
        UTVisualizer.Nest.TaskList.EnqueueTask(VictorySequence(), 1);
    }

    /// <summary>
    /// When looting has not started yet, a half-second wait lets a LootingStart arriving in that
    /// time be waited for by the WaitUntil below.
    /// </summary>
    private IEnumerator VictorySequence()
    {
        if (!isLooting)
        {
            yield return new WaitForSeconds(0.5f);
        }

        yield return new WaitUntil(() => { return !isLooting; });
        yield return StartCoroutine(SoundController.Instance.NarrationController.PlayNarration(VoiceOverCategory.Victory_Post, 1f));

        if (UTVisualizer.EncounterDataCard && UTVisualizer.EncounterDataCard.EndDialogue)
        {
            yield return new WaitForSeconds(0.5f);
            yield return StartCoroutine(EndingDialogue());
            yield return new WaitForSeconds(0.5f);
        }

        Debug.Log("Battle encounter complete");

        var hasLastBossCampaign = false;

        // A final boss is detected from the active quest's flag, or forced when every region is
        // complete. The chapter data card is then stored on SceneLoader for the scene load at the
        // end.
        if (UTVisualizer.SessionController.isCampaign &&
            UTVisualizer.SessionController.API.ActiveQuest != null)
        {
            hasLastBossCampaign = UTVisualizer.SessionController.API.ActiveQuest.IsLastBoss;

            if (!hasLastBossCampaign && UTVisualizer.SessionController.API.AreAllRegionsComplete())
            {
                Debug.Log("Last boss quest should have been detected. Forcing last boss.");
                hasLastBossCampaign = true;
            }

            if (hasLastBossCampaign)
            {
                Debug.Log($"Last boss quest was detected!");
                SceneLoader.Instance.lastBossChapter = UTVisualizer.SessionController.GameDesignCard
                            .GetDataCard(UTVisualizer.SessionController.API.Campaign.ActiveChapter.Name) 
                        as ChapterDataCard;
            }
        }

        if (UTVisualizer.SessionController.CurrentEncounter != null)
            UTVisualizer.SessionController.CompleteCurrentEncounter();

        // Both must hold at once: the experience gain has finished animating and no voice line is
        // still playing.
        yield return new WaitUntil(() =>
            CharacterUI.Instance.ExperienceBar.ExperienceGainComplete &&
            !SoundController.Instance.AudioSourceVoice.isPlaying);

        // A finished session loads a cinematic or level, passing the last-boss flag; otherwise
        // play returns to the world map.
        if (UTVisualizer.SessionController.CurrentSession.IsComplete)
        {
            SceneLoader.Instance.LoadCinematicOrLevel(hasLastBossCampaign);
        }
        else
        {
            SceneLoader.Instance.LoadLevel(Level.WorldMap);
        }
    }

    /// <summary>
    /// Opens the dialogue canvas and looks up the current encounter's data card by name to play its
    /// EndDialogue. The coroutine finishes when the dialogue controller reports the end.
    /// </summary>
    private IEnumerator EndingDialogue()
    {
        UTVisualizer.DialogueCanvas.SetActive(true);
        UTVisualizer.DialogueController.SetupDialogue(
            (UTVisualizer.SessionController.GetDataCard(
                 UTVisualizer.SessionController.CurrentEncounter.Name) as BattleEncounterDataCard)
            .EndDialogue, UTVisualizer);
        yield return UTVisualizer.DialogueController.WaitForDialogueEnd();
    }

    private void Defeat()
    {
        UTVisualizer.Nest.TaskList.EnqueueTask(DefeatSequence(), 1);
    }

    private IEnumerator DefeatSequence()
    {
        // Yields one frame before the defeat effects start.
        yield return null;
        SoundController.Instance?.StopMusic(true);
        SoundController.Instance.PlayMusic(DefeatMusic, 1.5f);
        // The call-to-action is shown only when the session is not the full version.
        GameEndCTA.SetActive(!UTVisualizer.SessionController.IsFullVersion);
        DefeatScreen.SetActive(true);
        yield return StartCoroutine(SoundController.Instance.NarrationController.PlayNarration(VoiceOverCategory.Defeat_Post, 1f));
    }

    public void RestartBattleButton()
    {
        SceneLoader.Instance.LoadLevel(Level.Battle);
    }

    public void QuitToCampButton()
    {
        SceneLoader.Instance.LoadLevel(Level.Camp);
    }

    public void ExitRunButton()
    {
        SceneLoader.Instance.LoadLevel(Level.TitleScreen);
    }
}
