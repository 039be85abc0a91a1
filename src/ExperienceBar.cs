/*
 * Shows party experience and level. Start reads the current values from the session and subscribes
 * to experience changes, and OnEnable and OnDisable keep that subscription in step with whether
 * the object is active. Each gain shows a popup and runs UpdateExperience, which fills the bar
 * toward the new value over about 30 frames. On a level rise, the bar first fills to full, then
 * opens the shared LevelingUI and waits for its level-up sequence before resetting.
 * ExperienceGainComplete reports when the latest change has been processed.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ExperienceBar : MonoBehaviour, IPointerClickHandler
{
    public SessionController SessionController;
    
    // XP bar
    public Image ExperienceBarImage;
    public Animator Animator;
    
    public int Experience;
    public int Level;
    
    public bool InBattle;

    // Canvas Overworld
    public GameObject ExperienceBarObject;
    
    public GameObject HoverObject;
    public TextMeshProUGUI HoverText;

    public AudioClip GainExperienceSound;
    
    // Character Screen
    public TMP_Text LevelText;
    public TMP_Text ExperienceText;
    private Coroutine CloseRoutine;

    [Header("Popup")]
    public TMP_Text PopupText;
    public GameObject PopupObject;

    [Header("Battle")]
    public bool ExperienceGainComplete;

    /// <summary>
    /// Guards OnEnable. Unity calls OnEnable before Start, and Start makes the first subscription,
    /// so without this guard the handler would be added twice.
    /// </summary>
    private bool Started;

    private void Start()
    {
        // The handler is a method, so OnDisable can remove just this bar's subscription.
        SessionController.API.OnChangeExperience += OnChangeXP;
        Started = true;
        
        // With no current session, the bar starts at 0 XP and level 1.
        Experience = SessionController.CurrentSession?.Party.Experience ?? 0;
        Level = SessionController.CurrentSession?.Party.Level ?? 1;
        StartCoroutine(UpdateExperience(Level, Experience));
        HoverObject.SetActive(false);
    }

    private void OnEnable()
    {
        if (Started)
        {
            SessionController.API.OnChangeExperience += OnChangeXP;
        }
    }

    /// <summary>
    /// Removes only this bar's subscription; OnEnable adds it back.
    /// </summary>
    private void OnDisable()
    {
        SessionController.API.OnChangeExperience -= OnChangeXP;
    }

    public void OnPointerClick(PointerEventData eventData) 
    {
    }

    private void OnChangeXP(int gainedXP, int newXP, int level)
    {
        ExperienceGainComplete = false;
        // A gain of zero is marked complete at once, with no sound, popup or fill.
        if (gainedXP == 0)
        {
            ExperienceGainComplete = true;
            return;
        }
        ExperienceBarObject.SetActive(true);
        Animator.SetBool("IsActive", true);
        PopupObject.SetActive(false);
        SoundController.Instance.PlayEffect(GainExperienceSound);
        StartCoroutine(UpdateExperience(level, newXP));
        
        PopupText.text = $"+{gainedXP} {LocalizationHandler.Localize("XP")}";
        PopupObject.SetActive(true);
    }

    /// <summary>
    /// Level is stored zero-based and shown plus one, and XP is out of a fixed 100. Example: Level
    /// 2 rises to 3 with 40 XP. The bar fills to 1 and shows "Level 4" (2+2), the level-up sequence
    /// runs, the fill resets to 0, and then it shows Level 4 (3+1) and fills to 0.4.
    /// </summary>
    public IEnumerator UpdateExperience(int currentLevel, int currentXP)
    {
        Experience = currentXP;
        if (currentLevel > Level)
        {
            yield return StartCoroutine(FillBar(1, ExperienceBarImage));

            ExperienceText.text = LocalizationHandler.Localize("XP") + " 100/100";
            LevelText.text = $"{LocalizationHandler.Localize("Level")} {Level + 2}";

            yield return new WaitForSeconds(1);

            CharacterUI.Instance.LevelingUI.gameObject.SetActive(true);
            CharacterUI.Instance.LevelingUI.Initialize();
            PopupObject.SetActive(false);
            PopupText.text = LocalizationHandler.Localize("LEVEL UP!");
            PopupObject.SetActive(true);

            yield return StartCoroutine(CharacterUI.Instance.LevelingUI.LevelupSequence());

            ExperienceBarImage.fillAmount = 0;
        }

        Level = currentLevel;
        LevelText.text = $"{LocalizationHandler.Localize("Level")} {Level + 1}";
        ExperienceText.text = $"{LocalizationHandler.Localize("XP")} {Experience}/100";

        // Not awaited, so ExperienceGainComplete becomes true while the bar may still be filling.
        StartCoroutine(FillBar((float)Experience / 100, ExperienceBarImage));
        ExperienceGainComplete = true;
    }

    private IEnumerator FillBar(float fillNew, Image image)
    {
        float timeRate = 30.0f;

        // Each frame adds a thirtieth of the target; for a target of 0.4 that is about 0.0133 per
        // frame. The loop only counts upward, so a target below the current fill skips the loop
        // and snaps to the target.
        float fillIncrement = fillNew / timeRate; //To increment the progress bars amount uniformly.

        //We tweek the value so the progress will stop after the fillamount reaches its new value.
        while (image.fillAmount < fillNew)
        {
            image.fillAmount += fillIncrement;

            //Create a small delay.
            yield return null;
        }
        
        //Fixate the progress to the max amount of the data
        image.fillAmount = fillNew;
    }

    /// <summary>
    /// Restarts the countdown, so repeated calls keep the bar open until 1.5 seconds after the last
    /// call.
    /// </summary>
    public void Close()
    {
        if (CloseRoutine != null)
        {
            StopCoroutine(CloseRoutine);
        }

        CloseRoutine = StartCoroutine(CloseCountdown());
    }

    private IEnumerator CloseCountdown()
    {
        yield return new WaitForSeconds(1.5f);
        Animator.SetBool("IsActive", false);
    }
}
