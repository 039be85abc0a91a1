/*
 * Plays tutorial videos with localized titles and descriptions, either as a stepped sequence or as
 * a single clip, and records which scene tutorials the account has finished. The TutorialSequence
 * coroutines start a run and wait until TutorialComplete is true, which CloseTutorial sets. Their
 * callbacks report false at the start and true at the end. While a tutorial is open, input
 * switches to a tutorial action map, and with a controller the Next Tutorial action is bound to
 * advance; CloseTutorial restores the previous map and unbinds it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Video;

public class TutorialVideoUI : MonoBehaviour
{
    [SerializeField] private SessionController SessionController;
    [SerializeField] private Canvas canvas;
    [Space]
    public VideoClip[] Videos;

    public LocalisationDataCard[] TutorialLocalisationCard;
    public TextMeshProUGUI TutorialTitle;
    public TextMeshProUGUI TutorialDescription;
    public VideoPlayer VideoPlayer;

    public GameObject TutorialVisualPanel;
    public GameObject VisualObject;

    public int TutorialNumber;

    public AudioClip ClickSound;
    public GameObject VideoBoxObject;
    
    /// <summary>
    /// Decides whether LoadVideo hides the box and stops the player before changing clip; this only
    /// happens while firstTime is false.
    /// </summary>
    bool firstTime = false;
    
    /// <summary>
    /// When true, NextTutorialMessage closes the tutorial instead of moving to the next video.
    /// </summary>
    bool isSingleVideo = false;

    /// <summary>
    /// Starts true, so a WaitUntil on it passes until a start method or ToggleTutorialReplay sets
    /// it false.
    /// </summary>
    public bool TutorialComplete = true;
    
    public GameObject TutorialReplayInterface;
    [Space]
    public Button[] AllButtons;
    public GameObject CloseButtonReplay;

    private void Awake()
    {
        // In the world map and the camp, the saved progress flag replaces the default; in other
        // scenes it stays true.
        if (SceneLoader.Instance.CurrentLevel is Level.WorldMap)
        {
            TutorialComplete = SessionController.Account.Progression.CompletedTutorialMap;
        }
        if (SceneLoader.Instance.CurrentLevel is Level.Camp)
        {
            TutorialComplete = SessionController.Account.Progression.CompletedTutorialCamp;
        }
        CloseButtonReplay.SetActive(false);
        if (SessionController.UsesController)
        {
            SetupNavigation();
        }
    }

    public IEnumerator TutorialSequence(Action<bool> callback)
    {
        // Reports false before any work and true only after the wait ends.
        callback(false);
        firstTime = true;
        isSingleVideo = false;
        if (TutorialVisualPanel)
        {
            TutorialVisualPanel.SetActive(true);
        }
        // If this scene's tutorial is already completed, StartTutorial closes at once, so the wait
        // ends without a video being shown.
        StartTutorial();
        yield return new WaitUntil(() => TutorialComplete);
        callback(true);
    }

    public IEnumerator TutorialSequenceBattle(int number, Action<bool> callback)
    {
        callback(false);
        isSingleVideo = true;
        if (TutorialVisualPanel)
        {
            TutorialVisualPanel.SetActive(true);
        }
        StartBattleTutorial(number);
        yield return new WaitUntil(() => TutorialComplete);
        callback(true);
    }

    public IEnumerator TutorialSequenceBattle(int number)
    {

        isSingleVideo = true;
        if (TutorialVisualPanel)
        {
            TutorialVisualPanel.SetActive(true);
        }
        StartBattleTutorial(number);
        yield return new WaitUntil(() => TutorialComplete);
    }

    public IEnumerator TutorialSequence()
    {
        firstTime = true;
        isSingleVideo = false;
        if (TutorialVisualPanel)
        {
            TutorialVisualPanel.SetActive(true);
        }
        StartTutorial();
        yield return new WaitUntil(() => TutorialComplete);
    }

    public void StartBattleTutorial(int number)
    {
        // Unlike StartTutorial, this neither checks nor saves account progress.
        TutorialComplete = false;
        PersistentInputManager.ChangeActionMapToTutorial();
        if (SessionController.UsesController)
        {
            PersistentInputManager.AddToActionMap(null, BindControllerKeys());
        }
        TutorialNumber = number;
        // Passes true so the description omits the position counter.
        LoadVideo(TutorialNumber, true);
        
        VisualObject.SetActive(true);
    }

    public void StartTutorial()
    {
        
        // An already completed tutorial for the current scene closes immediately, which sets
        // TutorialComplete to true.
        if (SceneLoader.Instance.IsCurrentLevel(Level.Battle) && SessionController.Account.Progression.CompletedTutorial)
        {
            CloseTutorial();
            return;
        }
        
        if (SceneLoader.Instance.IsCurrentLevel(Level.WorldMap) && SessionController.Account.Progression.CompletedTutorialMap)
        {
            CloseTutorial();
            return; 
        }
        
        if (SceneLoader.Instance.IsCurrentLevel(Level.Camp) && SessionController.Account.Progression.CompletedTutorialCamp)
        {
            CloseTutorial();
            return;
        }

        TutorialComplete = false;
        PersistentInputManager.ChangeActionMapToTutorial();
        if (SessionController.UsesController)
        {
            PersistentInputManager.AddToActionMap(null, BindControllerKeys());
        }
        
        // The progress flag is set and saved when the tutorial starts, not when it finishes.
        if (SceneLoader.Instance.IsCurrentLevel(Level.Battle))
        {
            SessionController.Account.Progression.CompletedTutorial = true;
        }
        else if (SceneLoader.Instance.IsCurrentLevel(Level.WorldMap))
        {
            SessionController.Account.Progression.CompletedTutorialMap = true;
        }
        else if (SceneLoader.Instance.IsCurrentLevel(Level.Camp))
        {
            SessionController.Account.Progression.CompletedTutorialCamp = true;
        }
        else
        {
            // In any other scene, it returns with TutorialComplete false and the tutorial action
            // map active, and no video is loaded.
            return;
        }

        SessionController.SaveAccount();
        TutorialNumber = 0;
        LoadVideo(TutorialNumber);
        
        VisualObject.SetActive(true);
    }

    public void ToggleTutorialReplay()
    {
        if (TutorialReplayInterface == null)
        {
            return;
        }

        // Acts as a toggle: it opens the replay interface if it is hidden and closes the tutorial
        // otherwise.
        if (!TutorialReplayInterface.activeSelf)
        {
            TutorialReplayInterface.SetActive(true);
            print("tutorial replay opening");
            CloseButtonReplay.SetActive(true);

            PersistentInputManager.ChangeActionMapToTutorialNoClose();
            if (SessionController.UsesController)
            {
                PersistentInputManager.AddToActionMap(null, BindControllerKeys());
            }

            if (TutorialVisualPanel)
            {
                TutorialVisualPanel.SetActive(true);
            }
            
            // A replay plays one video chosen through PlayVideoButton. Setting firstTime false
            // makes LoadVideo stop the current clip before each swap.
            isSingleVideo = true;
            TutorialComplete = false;
            firstTime = false;
        } 
        else
        {
            CloseTutorial();
        }
        // Hides the video visual in both branches; PlayVideoButton shows it again.
        VisualObject.SetActive(false);

    }

    public void PlayVideoButton(int nr)
    {
        TutorialNumber = nr;
        LoadVideo(nr, true);
        VisualObject.SetActive(true);
    }

    /// <summary>
    /// The parameter shadows the field of the same name and only selects the description format.
    /// </summary>
    void LoadVideo(int number, bool isSingleVideo = false)
    {
        // The stepped sequence sets firstTime true, so it swaps clips without hiding the box or
        // stopping the player.
        if(!firstTime)
        {
            VideoBoxObject.SetActive(false);
            VideoPlayer.Stop();
            firstTime = false;
        }

        // Videos and TutorialLocalisationCard are indexed by the same number, so their entries
        // must line up.
        VideoPlayer.clip = Videos[number];
        TutorialTitle.text = TutorialLocalisationCard[number].LocalizedDisplayName;

        if (isSingleVideo)
        {
            TutorialDescription.text = $"{TutorialLocalisationCard[number].LocalizedDescription ?? ""}";
        }
        else
        {
            // Shows the 1-based position against Videos.Length; for example, number 2 with 5
            // videos shows position 3 of 5.
            TutorialDescription.text = $"{TutorialLocalisationCard[number].LocalizedDescription}\n\n[{number + 1} {LocalizationHandler.Localize("out of")} {Videos.Length}. {LocalizationHandler.Localize("Click anywhere to continue")}]\n\n";
        }

        VideoBoxObject.SetActive(true);
    }

    /// <summary>
    /// This overload matches the InputAction performed signature so that BindControllerKeys can
    /// subscribe it.
    /// </summary>
    private void NextTutorialMessage(InputAction.CallbackContext value)
    {
        NextTutorialMessage();
    }

    public void NextTutorialMessage()
    {
        // Input is ignored while InputControllerManager reports another UI open; in that case no
        // click sound plays either.
        if (InputControllerManager.AnyUIopen())
        {
            return;
        }
        SoundController.Instance.PlayEffect(ClickSound, 1f);

        if (isSingleVideo)
        {
            CloseTutorial();
            return;
        }
        TutorialNumber++;
        // The end is checked against TutorialLocalisationCard.Length while the counter text uses
        // Videos.Length, so the two arrays need the same length.
        if (TutorialNumber >= TutorialLocalisationCard.Length)
        {
            CloseTutorial();
            return;
        }
        LoadVideo(TutorialNumber);
    }

    public void CloseTutorial()
    {
        // Only the camp and world map flags are set on close; the battle flag is left alone, and
        // only StartTutorial calls SaveAccount.
        if (SceneLoader.Instance.IsCurrentLevel(Level.Camp))
        {
            if (!SessionController.Account.Progression.CompletedTutorialCamp)
            {
                SessionController.Account.Progression.CompletedTutorialCamp = true;

            }
        }

       
        if (SceneLoader.Instance.IsCurrentLevel(Level.WorldMap))
        {
            if (!SessionController.Account.Progression.CompletedTutorialMap)
            {
                SessionController.Account.Progression.CompletedTutorialMap = true;

            }
        }
        TutorialComplete = true;
        if (TutorialVisualPanel)
        {
            TutorialVisualPanel.SetActive(false);
        }
        // Restores the action map that was active before the tutorial map.
        PersistentInputManager.BackToLastActionMap(false);
        if (SessionController.UsesController)
        {
            PersistentInputManager.RemoveFromActionMap(null, RemoveControllerKeys());
        }

        if (TutorialReplayInterface)
        {
            TutorialReplayInterface.SetActive(false);
        }

        VisualObject.SetActive(false);
    }

    public IEnumerator BindControllerKeys()
    {
        // Each bind adds one handler and each remove takes one away, so binds and removes must be
        // paired to avoid double advances.
        PersistentInputManager.s_playerInput.actions["Next Tutorial"].performed += NextTutorialMessage;
        yield return null;
    }
    public IEnumerator RemoveControllerKeys()
    {
        PersistentInputManager.s_playerInput.actions["Next Tutorial"].performed -= NextTutorialMessage;
        yield return null;
    }

    /// <summary>
    /// Lays the buttons out as a two-column grid with explicit navigation, where button nr sits at
    /// row nr / 2 and column nr % 2. For example, button 3 gets button 2 on the left, button 1
    /// above and button 5 below if it exists.
    /// </summary>
    public void SetupNavigation()
    {
        int rows = Mathf.CeilToInt(AllButtons.Count() / 2);

        int nr = 0;

        for (int i = 0; i < rows; i++)
        {
            for (int j = 0; j < 2; j++)
            {
                Navigation newNavigation = new Navigation();
                newNavigation.mode = Navigation.Mode.Explicit;
                if (j > 0)
                    newNavigation.selectOnLeft = AllButtons[nr - 1];
                // Right navigation is set only from the left column, and only when a next button
                // exists.
                if (j < 1 && nr + 1 < AllButtons.Count())
                    newNavigation.selectOnRight = AllButtons[nr + 1];
                if (i > 0)
                    newNavigation.selectOnUp = AllButtons[nr - 2];
                if (nr + 2 < AllButtons.Count())
                    newNavigation.selectOnDown = AllButtons[nr + 2];

                AllButtons[nr].navigation = newNavigation;
                nr++;
            }
        }
    }
                

}
