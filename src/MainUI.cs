/*
 * Drives the battle-scene HUD: it shows turn banners, objective text, instruction hints and a fade
 * overlay, and routes menu buttons to the scene loader, sound controller and event bus. Start
 * registers input bindings through PersistentInputManager and subscribes to localization and
 * scene-loading events. ExitScene, raised when a scene starts loading, undoes those registrations
 * and unsubscribes itself. The last encounter passed to ShowObjective is kept so a language change
 * can rebuild the objective text. ToggleHUD hides or shows HUD objects, unit health bars and
 * interactable canvases together, and SetSpeed applies a saved speed multiplier to the visualizer
 * and to every hero and enemy.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;
using System;
using System.Linq;
using TMPro;
using I2.Loc;
using UnityEngine.InputSystem;

public class MainUI : MonoBehaviour
{
    [Header("General")]
    public UTVisualizer UTVisualizer;
    public GameObject TurnIndicator;
    public TextMeshProUGUI TurnIndicatorText;
    public Animator TurnIndicatorAnimator;
    public SelectHero SelectHero;
    public GameObject ObjectiveScreen;
    public Animator ObjectiveScreenAnimator;
    public TextMeshProUGUI ObjectiveScreenText;
    public GameObject FadeCanvas;

    [Header("Instruction Text")]
    public Animator InstructionTextAnimator;
    public TextMeshProUGUI InstructionText;
    public GameObject InstructionTextObject;
    /// <summary>
    /// These three flags are read by DisableInstructionText to decide whether to keep, hide or
    /// restore the instruction text; AbilityNameTextShowing takes priority over the other two.
    /// </summary>
    public bool AbilityTargetingTextShowing;
    public bool AbilityNameTextShowing;
    public bool MoveTextShowing;

    [Header("Instruction Datacards")]
    public LocalisationDataCard AbilityTargetingInstruction;
    public LocalisationDataCard MoveInstruction;
    public LocalisationDataCard InteractableInstruction;

    [Header("Character Bust")]
    public GameObject CharacterBustObject;
    /// <summary>
    /// Gate for CharacterBustAppear, which waits while this is true; CharacterBustFade clears it
    /// 0.6 seconds after triggering Disappear.
    /// </summary>
    private bool bustShown = false;
    private Coroutine switchbust;

    [Header("Loot")]
    public TMP_Text LootMessage;
    public GameObject LootMesssageObject;
    public GameObject InteractionPreventionOverlay;

    [Header("Speed")]
    public Button[] GameSpeedButtons;
    public GameObject[] HUDObjects;
    public GameObject Prefabs;
    /// <summary>
    /// Starts true; ToggleHUD flips it and applies the new value to every HUD element and to the
    /// cursor.
    /// </summary>
    public bool isHUDActive = true;
    
    [Header("Turn Order")]
    public Animator TurnOrderAnim;

    [Header("Menu")] 
    public AudioClip OpenMenuSound;
    public AudioClip ClickSound;
    public TextMeshProUGUI DifficultyText;

    [Header("Objectives")]
    public TextMeshProUGUI ObjectiveTextSettings;
    public GameObject ObjectiveTextObject;
    /// <summary>
    /// Last encounter given to ShowObjective, null included, so LanguageUpdate can rebuild the
    /// objective in the new language.
    /// </summary>
    private BattleEncounterDataCard storedEncounter;

    public GameObject SoundMenuObject;
    public GameObject ControlMenuObject;

    void Start()
    {
        // Overwrites any inspector-assigned animator with the one on TurnIndicator, so StartTurn
        // drives that object's animator.
        TurnIndicatorAnimator = TurnIndicator.GetComponent<Animator>();
        Prefabs.SetActive(false);

        // The binding coroutines are handed over unstarted; ExitScene later hands over the
        // matching removal coroutines.
        PersistentInputManager.AddToActionMap(BindKeyboardKeys(), BindControllerKeys());
        LocalizationManager.OnLocalizeEvent += LanguageUpdate;
        SceneLoader.onSceneLoading += ExitScene;
    }
    
    public void ActivateTurnOrder()
    {
        TurnOrderAnim.SetBool("Start", true);
    }
    
    public IEnumerator BindKeyboardKeys()
    {
        // The Reload Level shortcut is bound only in debug builds, and only on the keyboard player
        // input.
        if (Debug.isDebugBuild)
        {
            PersistentInputManager.s_playerInputKeyboard.actions["Reload Level"].performed += SceneLoader.Instance.LoadBattleCallback;
        }
        
        PersistentInputManager.KeyboardMouseInputActionsMap.General.ToggleHUD.performed += ToggleHUDCallback;
        
        yield return null;
    }

    public IEnumerator BindControllerKeys()
    {
        PersistentInputManager.s_playerInput.actions["Toggle HUD"].performed += ToggleHUDCallback;
        
        yield return null;
    }

    public IEnumerator RemoveControllerKeys()
    {
        PersistentInputManager.s_playerInput.actions["Toggle HUD"].performed -= ToggleHUDCallback;
        
        yield return null;
    }

    /// <summary>
    /// Detaches the debug Reload Level handler under the same debug-build condition used when
    /// binding it.
    /// </summary>
    public IEnumerator RemoveKeyboardKeys()
    {
        if (Debug.isDebugBuild)
        {
            PersistentInputManager.s_playerInputKeyboard.actions["Reload Level"].performed -= SceneLoader.Instance.LoadBattleCallback;
        }
        
        yield return null;
    }

    /// <summary>
    /// Runs when a scene begins loading; it unsubscribes itself, so it fires once per loaded scene.
    /// </summary>
    private void ExitScene()
    {
        PersistentInputManager.RemoveFromActionMap(RemoveKeyboardKeys(), RemoveControllerKeys());
        SceneLoader.onSceneLoading -= ExitScene;
        LocalizationManager.OnLocalizeEvent -= LanguageUpdate;
    }
    
    public void SetFadeCanvas(bool status)
    {
        if (status)
        {
            FadeCanvas.SetActive(true);
            FadeCanvas.GetComponent<Animator>().SetBool("Close", false);
            // Deactivating and then reactivating the side camera's GameObject runs OnDisable and
            // OnEnable on its components again.
            UTVisualizer.CameraSide.gameObject.SetActive(false);
            UTVisualizer.CameraSide.gameObject.SetActive(true);
        }

        else
        {
            if (FadeCanvas.activeSelf)
            {
                FadeCanvas.GetComponent<Animator>().SetBool("Close", true);
                // The 0.6 second delay lets the Close animation play before the canvas is
                // deactivated; CloseFadeCanvas also resets Close so the next opening starts from
                // the open state.
                Invoke(nameof(CloseFadeCanvas), .6f);
            }
        }
    }

    public void CloseFadeCanvas()
    {
        FadeCanvas.SetActive(false);
        FadeCanvas.GetComponent<Animator>().SetBool("Close", false);
    }

    public void SetCharacterBust(UnitVisualizer bust)
    {
        // Fills the left attribute panel at once, without waiting on bustShown as
        // CharacterBustAppear does.
        UTVisualizer.InformationVisualizer.SetupAttributesLeft(bust);
    }

    private IEnumerator CharacterBustAppear(UnitVisualizer bust)
    {
        // Waits until any previously shown bust has finished fading.
        yield return new WaitUntil(() => !bustShown);
        UTVisualizer.InformationVisualizer.SetupAttributesLeft(bust);
        bustShown = true;
    }
    
    public void DisableCharacterBust()
    {
        UTVisualizer.InformationVisualizer.StatusScreenVisualPC.SetActive(true);
    }

    private IEnumerator CharacterBustFade()
    {
        Animator animator = CharacterBustObject.GetComponent<Animator>();
        if (animator)
        {
            animator.SetTrigger("Disappear");
        }
        yield return new WaitForSeconds(.6f);
        bustShown = false;
    }

    public void SetObjectiveText(string objectString)
    {
        // The objective screen gets the bare text, while the settings panel gets it under an
        // orange, localized Main Objective heading followed by two line breaks.
        string battleobj = $"<color={General.Colors.Colors.GetHexCode(General.Colors.Colors.Orange)}>{LocalizationHandler.Localize("Main Objective")}: </color>\n{objectString}\n\n";
        ObjectiveScreenText.text = objectString;
        ObjectiveTextSettings.text = battleobj;
        ObjectiveTextObject.SetActive(true);
    }

    public void ShowObjective(BattleEncounterDataCard encounter)
    {
        // Stored before the null check so a later language update reuses whatever was last
        // requested; a null encounter returns without touching the existing text.
        storedEncounter = encounter;
        string objectiveText = "";
        if (encounter == null)
        {
            return;
        }
        // A non-empty Goal means the encounter's own localized description replaces the generic
        // win-condition message.
        if (encounter.Goal != "")
        {
            objectiveText = encounter.LocalizedDescription;
        }
        else
        {
            switch (encounter.WinCondition)
            {
                case UntamedTactics.Overworld.Domain.GameDesign.WinCondition.AllEnemies:
                    objectiveText = LocalizationHandler.Localize("Defeat all enemies");
                    break;
                case UntamedTactics.Overworld.Domain.GameDesign.WinCondition.EliteEnemy:
                    objectiveText = LocalizationHandler.Localize("Defeat the Elite enemy");
                    break;
                case UntamedTactics.Overworld.Domain.GameDesign.WinCondition.Boss:
                    objectiveText = LocalizationHandler.Localize("Defeat the Boss");
                    break;
                case UntamedTactics.Overworld.Domain.GameDesign.WinCondition.EscapeAlive:
                // Both escape conditions share one message.
                case UntamedTactics.Overworld.Domain.GameDesign.WinCondition.EscapeDead:
                    objectiveText = LocalizationHandler.Localize("Escape the area with all Heroes alive");
                    break;
                case UntamedTactics.Overworld.Domain.GameDesign.WinCondition.DefeatEnemies:
                    // Takes the first map layout that supports this win condition and shows its
                    // SurvivalRoundTarget as the enemy count, so a target of 5 yields the
                    // localized Defeat 5 enemies; this case expects such a layout to exist. Win
                    // conditions not listed here leave the text empty.
                    int target = encounter.Map.Layouts.FirstOrDefault(x => x.SupportedWinConditions.Contains(encounter.WinCondition)).SurvivalRoundTarget;
                    objectiveText = $"{LocalizationHandler.Localize("Defeat")} {target} {LocalizationHandler.Localize("enemies")}";
                    break;
            }
        }
        SetObjectiveText(objectiveText);
        ObjectiveScreen.SetActive(true);
    }

    public void StartTurn(string player)
    {
        // Only the exact string Enemy Turn closes the ability card UI.
        if (player == "Enemy Turn")
        {
            UTVisualizer.AbilityHandler.CloseCardUI();
        }
        // The object is switched off and on before Appear is triggered, so the banner animation
        // can replay on consecutive turns.
        TurnIndicatorAnimator.gameObject.SetActive(false);
        TurnIndicatorText.text = player;
        TurnIndicatorAnimator.gameObject.SetActive(true);
        TurnIndicatorAnimator.SetTrigger("Appear");
    }

    public void EndRound()
    {
        // Only resets the banner text; the banner is not shown again until StartTurn.
        TurnIndicatorText.text = LocalizationHandler.Localize("Player Turn");
    }

    public void SetInstructionText(string text)
    {
        InstructionTextObject.SetActive(true);
        InstructionText.text = text;
    }

    public void DisableInstructionText()
    {
        // Checks run in priority order: a visible ability name keeps the text, the enemy turn
        // hides it, no active targeting hides it, and during targeting with the turn banner
        // visible it falls back to the move or targeting hint instead of hiding.
        if(AbilityNameTextShowing)
        {
            return;
        }
        else if (!UTVisualizer.IsPlayerTurn)
        {
            InstructionTextObject.SetActive(false);
            return;
        }
        else if(!AbilityTargetingTextShowing && InstructionTextObject)
        {
            InstructionTextObject.SetActive(false);
            return;
        }
        else if (TurnIndicatorText && TurnIndicatorText.gameObject.activeSelf)
        {
            if (MoveTextShowing)
            {
                SetInstructionText(MoveInstruction.LocalizedDescription);
            }
            else
            {
                SetInstructionText(AbilityTargetingInstruction.LocalizedDescription);
            }
        }
    }

    private void LanguageUpdate()
    {
        // Rebuilds the objective from the stored encounter in the new language, and hides the
        // instruction text because its current string was localized before the change.
        ShowObjective(storedEncounter);
        InstructionTextObject.SetActive(false);
    }

    #region Buttons

    public void RestartSession()
    {
        SceneLoader.Instance.RestartGameNewSession();
    }

    public void LoadLevel(string level)
        {
            SceneLoader.Instance.LoadLevel(level);
        }

    public void ExitGame()
    {
        // The null-conditional call lets the button work when no SoundController instance exists.
        SoundController.Instance?.PlayEffect(ClickSound, 1.0f);
        SceneLoader.Instance.ExitGame();
    }

    public void WinBattle()
    {
        SoundController.Instance?.PlayEffect(ClickSound, 1.0f);
        // Battle end is signalled as a BattleEnd game event whose single parameter is true for a
        // win; LoseBattle sends false.
        Events.Instance.Trigger<NestVisualizer.OnGameEvent>(new Nest.Core.Domain.Messages.TriggerData()
        {
            TriggerType = "BattleEnd",
            Parameters = new object[] { true }
        });
    }

    public void LoseBattle()
    {
        SoundController.Instance?.PlayEffect(ClickSound, 1.0f);
        Events.Instance.Trigger<NestVisualizer.OnGameEvent>(new Nest.Core.Domain.Messages.TriggerData()
        {
            TriggerType = "BattleEnd",
            Parameters = new object[] { false }
        });
    }

    public void LoadBattle()
    {
        SoundController.Instance?.PlayEffect(ClickSound, 1.0f);
        SceneLoader.Instance.LoadBattle();
    }

    #endregion

    public void ToggleSoundMenu()
    {
        SoundController.Instance.PlayEffect(OpenMenuSound, .5f);
        SoundMenuObject.SetActive(!SoundMenuObject.activeSelf);
    }

    public void ToggleControlMenu()
    {
        SoundController.Instance.PlayEffect(OpenMenuSound, .5f);
        ControlMenuObject.SetActive(!ControlMenuObject.activeSelf);
    }

    public void ToggleHUDCallback(InputAction.CallbackContext context)
    {
        // The HUD can be toggled only once a visualizer is assigned and battle setup has finished.
        if (UTVisualizer == null) return;
        if (!UTVisualizer.BattleSetupDone) return;
        
        ToggleHUD();
    }

    public void ToggleHUD()
    {
        isHUDActive = !isHUDActive;
        // The cursor is hidden and shown together with the HUD.
        Cursor.visible = isHUDActive;

        foreach (GameObject obj in HUDObjects)
        {
            // Null entries in HUDObjects are skipped.
            if(obj != null)
                obj.SetActive(isHUDActive);
        }

        foreach (AbilityObject ability in UTVisualizer.AbilityHandler.abilities)
        {
            ability.VisualizeAbility(isHUDActive);
        }

        foreach (HeroVisualizer hero in UTVisualizer.TurnHandler.heroes)
        {
            // Health bars are kept permanent while the HUD is on, and each unit's canvas follows
            // the HUD state.
            hero.PermanentHealthbar = isHUDActive;
            hero.HealthBarUI.SetActive(isHUDActive);
            hero.Canvas.gameObject.SetActive(isHUDActive);
        }

        foreach (MinionVisualizer enemy in UTVisualizer.TurnHandler.enemies)
        {
            enemy.PermanentHealthbar = isHUDActive;
            enemy.HealthBarUI.SetActive(isHUDActive);
            enemy.Canvas.gameObject.SetActive(isHUDActive);
        }

        foreach (ObstacleVisualizer obstacle in UTVisualizer.TurnHandler.obstacles)
        {
            obstacle.Canvas.gameObject.SetActive(isHUDActive);
        }

        foreach (InteractableVisualizer interactable in UTVisualizer.TurnHandler.interactables)
        {
            // An interactable may lack a visual or a canvas, so each link is checked before
            // toggling.
            if (interactable?.InteractableVisual?.CanvasObject)
            {
                interactable.InteractableVisual.CanvasObject.SetActive(isHUDActive);
            }
        }

        // The action map is switched to UI whichever way the HUD was toggled.
        PersistentInputManager.ChangeActionMapToUI();
    }

    public void SetSpeed(float speed)
    {
        UTVisualizer.GameSpeedMultiplier = speed;
        // Saved to PlayerPrefs under GameSpeed so the choice outlasts the session.
        PlayerPrefs.SetFloat("GameSpeed", speed);
        // Only heroes and enemies get the new animation speed; obstacles and interactables are
        // left untouched.
        foreach (UnitVisualizer hero in UTVisualizer.TurnHandler.heroes)
        {
            hero.SetAnimationSpeed(speed);
        }

        foreach (UnitVisualizer enemy in UTVisualizer.TurnHandler.enemies)
        {
            enemy.SetAnimationSpeed(speed);
        }
    }
}
