using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One parley card as the hero screens show it: the card's name, description and picture. A card
/// set up as not selectable is only shown.
/// </summary>
public class ParleyCardObject : MonoBehaviour
{
    public TextMeshProUGUI Name;
    public TextMeshProUGUI Description;
    public Image CardImage;
    public Button Button;

    public ParleyCardDataCard Card { get; private set; }
    public bool IsSelectable { get; private set; }

    public void SetupCard(ParleyCardDataCard card, bool selectable)
    {
        Card = card;
        IsSelectable = selectable;

        if (Name)
        {
            Name.text = card != null ? card.LocalizedDisplayName : "";
        }

        if (Description)
        {
            Description.text = card != null ? card.LocalizedDescription ?? "" : "";
        }

        if (CardImage && card != null)
        {
            CardImage.sprite = card.Sprite;
        }

        if (Button)
        {
            Button.interactable = selectable;
        }
    }
}
