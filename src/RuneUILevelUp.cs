/*
 * Shows one rune choice on the level-up screen, filling its name, image and description from
 * GameDesign. Hovering with the pointer or selecting it shows a glow and scales the visual to
 * 110%; leaving or deselecting undoes both. Clicking passes the rune stored by Setup to
 * LevelingUI.SelectRuneOnHero and plays the button sound.
 */
using UnityEngine;

using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using UntamedTactics.Overworld.Domain.GameDesign.Battle;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;

using Nest.Core;
using Nest.Core.Domain.Data;

public class RuneUILevelUp : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    public GameDesignDataCard GameDesign;
    public TextMeshProUGUI Name;
    public Image Image;
    public TextMeshProUGUI Description;

    Rune runeEffect;

    public GameObject GlowObject;
    public GameObject VisualObject;

    public LevelingUI LevelingUI;

    public Button button;

    /// <summary>
    /// A null rune leaves every field and visual exactly as it was.
    /// </summary>
    public void Setup(Rune rune)
    {
        if (rune == null)
        {
            return;
        }

        this.runeEffect = rune;

        Name.text = GameDesign.GetDataCard(rune.Name).LocalizedDisplayName;
        Image.sprite = GameDesign.GetSprite(rune.Name);
        Description.text = GameDesign.GetDataCard(rune.Name).GetFormattedLocalisedDescriptionNoRange(1);

        // Resets the hover look, so a reused object does not stay enlarged from an earlier hover.
        GlowObject.SetActive(false);
        VisualObject.transform.localScale = Vector3.one;
    }


    public void SelectAbility()
    {
        // Passes the rune from the last Setup call that had a non-null rune.
        LevelingUI.SelectRuneOnHero(runeEffect);
        SoundController.Instance.PlayEffect(SoundController.Instance.PressButtonSound, 1);
    }

    #region Pointer Interfaces
    public void OnPointerEnter(PointerEventData eventData)
    {
        GlowObject.SetActive(true);
        // Pointer hover and navigation selection use the same glow and 1.1 scale, so mouse and
        // controller input look the same.
        VisualObject.transform.localScale = Vector3.one * 1.1f;
    }

    public void OnSelect(BaseEventData eventData)
    {
        GlowObject.SetActive(true);
        VisualObject.transform.localScale = Vector3.one * 1.1f;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        GlowObject.SetActive(false);
        VisualObject.transform.localScale = Vector3.one;
    }

    public void OnDeselect(BaseEventData eventData)
    {
        GlowObject.SetActive(false);
        VisualObject.transform.localScale = Vector3.one;
    }
    #endregion
}
