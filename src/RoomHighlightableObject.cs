/*
 * Highlights a room image on pointer hover or on selection, switching to the day hover sprite and
 * asking RunSelection to show the room's name with its flavour and description text; on exit or
 * deselection it returns to the neutral day sprite and hides the info.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RoomHighlightableObject : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public RunSelection RunController;
    public Image Image;
    public Sprite HoverSpriteDay;
    public Sprite NeutralSpriteDay;
    public Sprite HoverSpriteNight;
    public Sprite NeutralSpriteNight;
    public LocalisationDataCard localisationCard;
    public LocalisationDataCard flavorLocalisationCard;
    public Material GhostMaterial;
    public bool isDisabled = false;

    [SerializeField]
    Button button;

    public void OnPointerEnter(PointerEventData eventData)
    {
        // While a controller is active, pointer hover is ignored and OnSelected has to be called
        // from elsewhere.
        if (!PersistentInputManager.IsControllerActive) {
            OnSelected();
        }
    }

    public void OnSelected() {
        // A disabled room ignores both highlight and unhighlight, so its sprite and the info panel
        // are left unchanged.
        if (isDisabled) {
            return;
        }

        Image.sprite = HoverSpriteDay;
        // The body is the flavour text, a newline, then the main description in grey brackets.
        var bodyText = flavorLocalisationCard.LocalizedDescription + "\n<color=grey>[" + localisationCard.LocalizedDescription + "]</color>";
        RunController?.ShowInfo(
            localisationCard.LocalizedDisplayName,
            bodyText
        );
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        OnDeSelected();
    }

    public void OnDeSelected()
    {
        if (isDisabled)
        {
            return;
        }

        Image.sprite = NeutralSpriteDay;
        RunController?.HideInfo();
    }
}
