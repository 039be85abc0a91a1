/*
 * Shows a popup when an achievement is completed. The first instance persists across scenes, and
 * duplicates destroy themselves. In the full version it waits for the achievement controller and
 * handler to exist and subscribes to their events. A completion event only stores the id; the next
 * Update turns it into a popup with a localized title, description and sprite that fades out
 * automatically.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Displays an achievement UI.
/// </summary>
public class AchievementsUI : MonoBehaviour
{
    public SessionController SessionController;
    
    public static AchievementsUI Instance;

    [Space]
    [SerializeField]
    private PopUpFadeOutComponent popUpFadeOutComponent;

    [Space]
    public GameObject PopupObject;
    public TextMeshProUGUI TitleText;
    public TextMeshProUGUI DescriptionText;
    public Image Image;

    /// <summary>
    /// Pending achievement id, with the empty string meaning none pending. It holds a single id, so
    /// a second completion before the next Update replaces the first.
    /// </summary>
    private string achievementAwaitingCompletion = "";

    public IEnumerator Start()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
            yield break;
        }

        // Outside the full version it never subscribes, so no achievement popups appear.
        if (SessionController.IsFullVersion == false)
        {
            yield break;
        }

        // Polled every frame until both the controller and the handler are assigned; subscribing
        // earlier would dereference null.
        yield return new WaitUntil(() =>
        {
            return SessionController.AchievementsController != null &&
                   SessionController.AchievementsHandler != null;
        });

        SessionController.AchievementsController.OnCompleteAchievement += OnCompleteAchievement;
        SessionController.AchievementsController.OnProgressAchievement += OnProgressAchievement;
    }

    private void Update()
    {
        // The popup is built in the frame after the event rather than inside the event callback.
        if (achievementAwaitingCompletion != "")
        {
            CompleteAchievementVisual(achievementAwaitingCompletion);
            achievementAwaitingCompletion = "";
        }
    }

    private void CompleteAchievementVisual(string achievement)
    {
        // The id is matched against each achievement's Type name; an unknown id returns without a
        // popup.
        if (!SessionController.AchievementsHandler.Achievements.Exists(x => x.Type.ToString() == achievement))
        {
            return;
        }

        var currentAchievement = SessionController.AchievementsHandler.Achievements
            .Where(x => x.Type.ToString() == achievement).First();

        Debug.Log($"[Achievement] Achievement {achievement} unlocked VISUALLY.");

        if(currentAchievement != null)
        {
            Popup(currentAchievement);
        }
    }

    private void OnCompleteAchievement(string achievement)
    {
        Debug.Log($"[Achievement] Achievement {achievement} unlocked.");

        // Only achievements that exist in the list and are not yet marked complete queue a popup.
        if (SessionController.AchievementsHandler.AchievementsList.Exists(x => x.AchievementId.ToString() == achievement && x.IsComplete == false))
        {
            achievementAwaitingCompletion = achievement;
        }
    }

    private void OnProgressAchievement(string achievement, int progress, int maxProgress)
    {
        // Reaching the maximum is left to the completion event, so only partial progress is
        // logged.
        if (progress == maxProgress)
        {
            return;
        }

        Debug.Log($"[Achievement] Achievement {achievement} progress {progress}/{maxProgress}.");
    }

    private void Popup(AchievementDataCard achievement)
    {
        if (achievement == null)
        {
            return;
        }

        // The popup is switched off before filling and back on afterwards, so it is re-enabled
        // even when it was already showing. The two <br> tags add trailing line breaks in
        // TextMeshPro.
        PopupObject.SetActive(false);
        TitleText.text = LocalizationHandler.Localize(achievement.DisplayName) ?? "";
        DescriptionText.text = LocalizationHandler.Localize(achievement.Description) + "<br><br>";
        Image.sprite = achievement.Sprite;
        PopupObject.SetActive(true);
        popUpFadeOutComponent.StartAutoHide();
    }
}
