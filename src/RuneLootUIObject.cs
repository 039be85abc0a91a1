/*
 * Drives one rune slot in the per-hero grid of the rune screen. RuneLootingUI puts each slot into
 * one of three states with ClearRune, LockRune or SetupRuneUIObject, and the hasRune and isLocked
 * flags record which state it is in. Hovering or selecting the slot highlights it and, while
 * nothing has been looted yet, shows a tooltip comparing the slot's rune with the new one.
 * Clicking calls Select, which hands the slot back to RuneLootingUI for confirmation.
 */
using General;
using Nest.Core.Domain.Data;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using UnityEngine.InputSystem;
using Color = UnityEngine.Color;

public class RuneLootUIObject : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    /// <summary>
    /// Null for empty or locked slots; RuneLootingUI reads it as the rune that would be replaced.
    /// </summary>
    public Rune Rune;
    private string runeEffect;

    public Image Image;
    public Image Background;
    public TextMeshProUGUI Name;
    public TextMeshProUGUI Effect;
    
    /// <summary>
    /// Id of the hero owning this slot, passed on when the new rune is equipped here.
    /// </summary>
    public int CharacterId;
    public RuneLootingUI RuneLootingUI;

    private bool hasRune = false;
    public bool isLocked = false;

    public Button button;
    public GameObject LockedObject;
    public Sprite RuneSprite;
    public Sprite LockIcon;


    public void ClearRune(int id)
    {
        Name.text = LocalizationHandler.Localize("Click to assign Rune");
        Effect.text = "";
        
        if (Background)
        {
            Background.enabled = false;
        }
        
        LockedObject.SetActive(false);
        button.enabled = true;
        Image.gameObject.SetActive(false);
        
        CharacterId = id;
        Rune = null;
        hasRune = false;
        isLocked = false;
    }

    public void LockRune(int id)
    {
        // Starts from the empty state, then overrides the label, image and button so a locked slot
        // cannot be clicked.
        ClearRune(id);
        
        Name.text = "";
        Image.sprite = LockIcon;
        Image.gameObject.SetActive(true);
        button.enabled = false;
        LockedObject.SetActive(true);
        isLocked = true;
    }

    public void SetupRuneUIObject(Rune rune, int id)
    {
        isLocked = false;
        
        CharacterId = id;
        Rune = rune;
        // RuneLootingUI must be assigned before this call, because effect, name and sprite all
        // come from it.
        runeEffect = RuneLootingUI.GetRuneEffect(rune);
        LockedObject.SetActive(false);
        button.enabled = true;
        // global:: names the type for the static colour helper, because the field of the same name
        // would shadow it; the opening colour tag is prefixed to the rune name.
        Name.text = global::RuneLootingUI.GetRarityColor(rune.Rarity) + RuneLootingUI.GetRuneName(rune);
        Effect.text = "<color=green>" + runeEffect + "</color>";
        Image.sprite = RuneLootingUI.SessionController.GetSprite(rune.Name);
        Image.gameObject.SetActive(true);

        if (Background)
        {
            Background.enabled = false;
        }
        
        hasRune = true;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (Background)
        {
            Background.enabled = true;
        }

        // Once the rune has been equipped or salvaged, no replacement comparison is shown.
        if (!RuneLootingUI.HasLooted && hasRune)
        {
            if (RuneLootingUI.Tooltip != null)
            {
                RuneLootingUI.Tooltip.SetupReplaceRuneTooltip(Rune, RuneLootingUI.NewRune);
            }
        }
    }
    public void OnSelect(BaseEventData eventData)
    {
        if (Background)
        {
            Background.enabled = true;
        }

        if (!RuneLootingUI.HasLooted && hasRune)
        {
            if (RuneLootingUI.Tooltip != null)
            {
                RuneLootingUI.Tooltip.SetupReplaceRuneTooltip(Rune, RuneLootingUI.NewRune);
            }
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (Background)
        {
            Background.enabled = false;
        }

        // The reset runs only for filled slots, which are the only ones that can show the tooltip.
        if (hasRune)
        {
            if (RuneLootingUI.Tooltip != null)
            {
                RuneLootingUI.Tooltip.ResetTooltip();
            }
        }
    }
    
    public void OnDeselect(BaseEventData eventData)
    {
        if (Background)
        {
            Background.enabled = false;
        }

        if (hasRune)
        {
            if (RuneLootingUI.Tooltip != null)
            {
                RuneLootingUI.Tooltip.ResetTooltip();
            }
        }
    }
    public void Select()
    {
        // Locked slots are refused here as well, even though their button is disabled.
        if (isLocked)
        {
            return;
        }
        
        RuneLootingUI.SelectRuneToAssign(this);
        SoundController.Instance.PlayEffect(SoundController.Instance.PressButtonSound, 1f);
    }
}
