/*
 * Fills a quest-log panel with the current objective. Outside a campaign it shows a fixed,
 * localized defend-the-wilds goal. In a campaign it shows the name and description from the data
 * card of the API's active quest. UpdateObjective does all the drawing, and it runs on Initialize,
 * on every localization change while the component is enabled, and when the log is toggled on.
 */
using UnityEngine;
using UntamedTactics.Domain;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using General.Colors;
using TMPro;
using UntamedTactics.Overworld.Domain.GameDesign.Quests;
public class QuestUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    public SessionController SessionController;
    public Animator QuestLogAnimator;
    [Header("Main Quest")]
    public Image Icon;
    public TextMeshProUGUI Title;
    public TextMeshProUGUI Objectives;
    public GameObject Visual;
    public Sprite IconSpriteMQ;
    public Sprite IconSpriteSQ;
    public void Initialize()
    {
        UpdateObjective();
    }
    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable keeps a disabled panel from being redrawn
    /// when the language changes.
    /// </summary>
    private void OnEnable()
    {
        I2.Loc.LocalizationManager.OnUpdateLocalization += UpdateObjective;

    }
    private void OnDisable()
    {
        I2.Loc.LocalizationManager.OnUpdateLocalization -= UpdateObjective;
    }
    public void UpdateObjective()
    {
        // Set latest quest
        Quest latestQuest = SessionController.API.ActiveQuest;

        // The panel is hidden first, so a campaign with no active quest leaves it hidden instead
        // of showing old text.
        Visual.SetActive(false);

        if (!SessionController.isCampaign)
        {
            Icon.sprite = IconSpriteSQ;
            Title.text = "<color=" + Colors.GetHexCode(Colors.YellowBright) + ">" + LocalizationHandler.Instance.LocalizeTerm("Defend the Wilds") + "</color>";
            Objectives.text = LocalizationHandler.Instance.LocalizeTerm("Complete 2 Regions and defeat the Boss.");

            Visual.SetActive(true);
        }
        else if(latestQuest != null)
        {
            Icon.sprite = IconSpriteMQ;
            Title.text = "<color=" + Colors.GetHexCode(Colors.YellowBright) + ">" + LocalizationHandler.Instance.GetSODisplayName(SessionController.GetDataCard(latestQuest.Name)) + "</color>";
            Objectives.text = "</color>\n" + LocalizationHandler.Instance.GetSODescription(SessionController.GetDataCard(latestQuest.Name));

            Visual.SetActive(true);
        }

        // The trigger fires on every call, including when the panel ends up hidden.
        QuestLogAnimator.SetTrigger("Update");
    }
    public void ToggleQuestLog(bool status)
    {
        Visual.SetActive(status);

        // Only opening the log refreshes it, and that refresh can hide the panel again when a
        // campaign has no active quest.
        if (status)
        {
            UpdateObjective();
        }
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
    }

    public void OnPointerExit(PointerEventData eventData)
    {
    }

    public void OnPointerClick(PointerEventData eventData)
    {
    }
}
