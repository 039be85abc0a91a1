using System.Collections;
using TMPro;
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;

/// <summary>
/// The shared hover tooltip of the UI screens: a title and a text shown after a short hover delay,
/// so moving the pointer quickly across elements shows nothing; ResetTooltip hides it at once.
/// Keyword tooltips (status effects and other rich-text links) read the data card named by the
/// keyword. The rune replacement comparison is drawn by ReplaceLootTooltip when one is assigned.
/// </summary>
public class Tooltip : MonoBehaviour
{
    public GameDesignDataCard GameDesign;

    [Header("Tooltip Visual")]
    public GameObject TooltipVisual;
    public TextMeshProUGUI Title;
    public TextMeshProUGUI Description;
    public ReplaceLootTooltip ReplaceLootTooltip;

    /// <summary>
    /// Seconds of hovering before the tooltip shows.
    /// </summary>
    public float HoverTime = 0.3f;

    private Coroutine hoverRoutine;

    public bool IsShowing => TooltipVisual != null && TooltipVisual.activeSelf;

    public void SetupTooltip(string title, string description)
    {
        Show(title, description);
    }

    /// <summary>
    /// A text-only tooltip (flavour text, locked entries, passive effects).
    /// </summary>
    public void SetupFlavorTooltip(string text)
    {
        Show("", text);
    }

    /// <summary>
    /// The keyword of a rich-text link (the link's text, e.g. a status effect name): the data card
    /// of that name gives the title and the description. An unknown keyword shows the keyword
    /// alone.
    /// </summary>
    public void SetupStatusTooltip(string keyword)
    {
        if (string.IsNullOrEmpty(keyword))
        {
            ResetTooltip();
            return;
        }

        string key = keyword.Trim();
        if (GameDesign != null && GameDesign.HasDataCard(key))
        {
            DataCard card = GameDesign.GetDataCard(key);
            Show(card.LocalizedDisplayName, card.LocalizedDescription ?? "");
            return;
        }

        Show(LocalizationHandler.Localize(key), "");
    }

    /// <summary>
    /// An ability card's tooltip: its localised name and its already built description.
    /// </summary>
    public void SetupAbilityTooltip(AbilityData ability, string displayName, string description)
    {
        Show(displayName, description);
    }

    public void SetupReplaceRuneTooltip(Rune runeAssigned, Rune runeNew)
    {
        ResetTooltip();
        if (ReplaceLootTooltip != null)
        {
            ReplaceLootTooltip.SetupReplaceRuneTooltip(runeAssigned, runeNew);
        }
    }

    public void ResetTooltip()
    {
        if (hoverRoutine != null)
        {
            StopCoroutine(hoverRoutine);
            hoverRoutine = null;
        }

        if (TooltipVisual)
        {
            TooltipVisual.SetActive(false);
        }

        if (ReplaceLootTooltip != null)
        {
            ReplaceLootTooltip.ResetTooltip();
        }
    }

    private void Show(string title, string description)
    {
        ResetTooltip();
        // A coroutine needs an active object; an inactive tooltip simply stays hidden.
        if (gameObject.activeInHierarchy)
        {
            hoverRoutine = StartCoroutine(ShowAfterDelay(title ?? "", description ?? ""));
        }
    }

    private IEnumerator ShowAfterDelay(string title, string description)
    {
        yield return new WaitForSeconds(HoverTime);

        if (Title)
        {
            Title.text = title;
            Title.gameObject.SetActive(title != "");
        }

        if (Description)
        {
            Description.text = description;
        }

        if (TooltipVisual)
        {
            TooltipVisual.SetActive(true);
        }

        hoverRoutine = null;
    }
}
