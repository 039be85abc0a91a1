/*
 * Ties one class button to its kit: PressButton looks up the kit whose DisplayName equals
 * SlotClass on the owning slot's hero, loads it into character selection and refreshes the slot's
 * visual.
 */
using System.Linq;
using UnityEngine;

public class PartyMemberSlotClass : MonoBehaviour
{
    public int SlotNr;
    public PartyMemberSlot PartyMemberSlot;
    public string SlotClass;

    public void PressButton()
    {
        var card = PartyMemberSlot.Hero.HeroKits.Where(x => x.DisplayName == SlotClass).FirstOrDefault();
        PartyMemberSlot.CharacterSelection.LoadCharacterSelection(PartyMemberSlot.Hero, card);
        PartyMemberSlot.SetupSlotVisual(card);
    }
}
