using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>Parley in battle: the ParleyAction handler ("Card Parley" in the hand, then a target tile),
        /// its hint "ParleyHint", the parley meter's "ParleyCharge" text and its popups, the card game "ParleyScreen"
        /// (its "ParleyQuestion" and the dealt cards "ParleyCard NAME", buttons), and the battle's dialogue box (built by
        /// BuildDialogueUI, which the parley dialogue and the start/end dialogues open).</summary>
        static void AddBattleParley(NestVisualizer nest, UTVisualizer ut, Transform ui)
        {
            // The handler is placed under the same parent as the first existing action handler, so
            // it sits beside the others.
            var parley = Handler<ParleyAction>(nest.ActionHandlers[0].transform.parent);
            parley.ParleyTextObject = Obj("ParleyHint", ui, false);
            parley.ParleyText = parley.ParleyTextObject.AddComponent<TextMeshProUGUI>();
            nest.ActionHandlers.Add(parley);
            ut.ParleyHandler = parley;

            InformationVisualizer info = ut.InformationVisualizer;
            info.ParleyMeter = Obj("ParleyMeter", info.transform);
            info.ParleyMeterImage = info.ParleyMeter.AddComponent<Image>();
            info.ParleyChargeText = Text("ParleyCharge", info.ParleyMeter.transform, "0/15");
            var hover = info.ParleyMeter.AddComponent<UIHoverElement>();
            // The popup is parented to the information panel, not to the meter, so hiding the
            // meter leaves it alone.
            hover.ParleyPopup = Obj("ParleyPopup", info.transform, false);
            Text("ParleyPopupText", hover.ParleyPopup.transform, "Parley: fill the meter, then target an animal to have a mostly civil conversation.");
            info.ParleyReadyPopupObject = Add<DamagePopup>("ParleyReadyPopup", info.transform, false).gameObject;
            info.TextPopupPrefab = Add<DamagePopup>("ParleyGainPopup", info.transform, false).gameObject;
            // Each popup gets a text child named after itself, so "ParleyReadyPopup" gets
            // "ParleyReadyPopupText", and each points PopupObject back at its own object.
            foreach (var popup in new[] { info.ParleyReadyPopupObject, info.TextPopupPrefab })
            {
                var damagePopup = popup.GetComponent<DamagePopup>();
                damagePopup.Text = Text(popup.name + "Text", popup.transform);
                damagePopup.PopupObject = popup;
            }

            var controller = Add<ParleyCardController>("ParleyCardController", ui);
            controller.ParleyScreen = Obj("ParleyScreen", ui, false);
            controller.QuestionText = Text("ParleyQuestion", controller.ParleyScreen.transform);
            controller.CardContainer = Obj("ParleyCards", controller.ParleyScreen.transform).transform;
            // The card is a prefab, so every dealt card clones this button, name text, description
            // child and image.
            GameObject prefab = Engine.NewPrefab("ParleyCard");
            var card = prefab.AddComponent<ParleyCardObject>();
            card.Button = prefab.AddComponent<Button>();
            card.Name = prefab.AddComponent<TextMeshProUGUI>();
            card.Description = Text("ParleyCardText", prefab.transform);
            card.CardImage = Add<Image>("ParleyCardImage", prefab.transform);
            controller.ParleyCardPrefab = prefab;
            ut.ParleyCardController = controller;

            ut.DialogueController = BuildDialogueUI(ui);
            // The canvas is the controller's own object, which BuildDialogueUI creates hidden.
            ut.DialogueCanvas = ut.DialogueController.gameObject;
        }
    }
}
