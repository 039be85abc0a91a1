/*
 * Asks the player to pick one of the action's target ids. The picked object is made the ability
 * handler's current character, cast with "as", so a non-hero gives null. The id is then reported
 * through the callback. ActivateSelectHeroText shows the prompt separately.
 */
using Nest.Core.Domain.Messages;
using System.Linq;
using Nest.Components.Grid;
using TMPro;
using UnityEngine;

public class SelectHero : ActionVisualizer
{
    public GameObject SelectHeroObject;
    public TextMeshProUGUI SelectHeroText;

    protected override void OnEnableAction(System.Action<object[]> callback)
    {
        var targets = ActionData.AvailableTargetsIds.ToList();

        UTVisualizer.RequestTarget(targets, (id) =>
        {
            UTVisualizer.AbilityHandler.CurrentCharacter = Registry.GetNestObjectVisualizer(id) as HeroVisualizer;
            callback.Invoke(new object[] { id });
        });
    }

    public void ActivateSelectHeroText()
    {
        SelectHeroText.text = LocalizationHandler.Localize("Select a Hero");
        SelectHeroObject.SetActive(true);
    }

    public override void OnDisableAction()
    {
    }
}
