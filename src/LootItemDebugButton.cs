/*
 * A debug button that stands for one loot entry and grants it on click. SetupButton stores the
 * loot, labels the button with its kind and display name, and caches a GameHost found in the
 * scene. LootItem then either adds the loot straight to the player or opens the matching looting
 * panel of MenuSettingsDebug.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using DataObject = UntamedTactics.Overworld.Domain.GameDesign.DataObject;

public class LootItemDebugButton : MonoBehaviour
{
    public TextMeshProUGUI TitleText;
    public Button Button;

    private LootItem Loot
        ;
    public SessionController SessionController;
    public MenuSettingsDebug MenuSettingsDebug;
    GameHost gameHost;
    public void SetupButton(LootItem loot)
    {
        // With null loot the button stays unset, and LootItem then does nothing.
        if (loot == null)
            return;

        Loot = loot;

        // A loot type that matches none of the cases keeps this empty prefix, so the label is " -
        // " followed by the display name.
        string type = "";
        switch (Loot)
        {
            case Item:
                type = "Item";
                break;

            case Rune:
                type = "Rune";
                break;

            case Gem:
                type = "Gem";
                break;

            case Tome:
                type = "Tome";
                break;

            case Artefact:
                type = "Artefact";
                break;

            case GoldLoot:
                type = "Gold";
                break;
        }

        TitleText.text = type + " - " + Loot.DisplayName;
        // The GameHost lookup runs once per setup; when none is found, LootItem takes the panel
        // path.
        gameHost = FindObjectOfType<GameHost>();
    }

    public void LootItem()
    {
        if (Loot == null)
            return;

        // If we're not in a gameplay level, we add the item straight to the player using the gameAPI
        if (SceneLoader.Instance.CurrentLevel == Level.None && gameHost != null)
        {
            gameHost?.GameAPI.AddLootToPlayer(Loot);
            return;
        }


        // Otherwise, we show the generic UI
            
        switch (Loot)
        {
            // Items and runes have a loot -> click to loot -> click to back next loot flow so they need to be split.
            case Item item:
                MenuSettingsDebug.ItemLootingUI.gameObject.SetActive(true);
                MenuSettingsDebug.ItemLootingUI.Initialize(item);
                return;

            case Rune rune:
                MenuSettingsDebug.RuneLootingUI.gameObject.SetActive(true);
                MenuSettingsDebug.RuneLootingUI.Initialize(rune);
                return;

            case Gem gem:
                MenuSettingsDebug.GemLootingUI.gameObject.SetActive(true);
                MenuSettingsDebug.GemLootingUI.Initialize(gem);
                return;

            case Tome tome:
                MenuSettingsDebug.TomeLootingUI.gameObject.SetActive(true);
                MenuSettingsDebug.TomeLootingUI.Initialize(tome);
                return;

            case GoldLoot goldLoot:
                MenuSettingsDebug.ResourceUI.LootItem(goldLoot);
                return;

            case Artefact artefact:
                MenuSettingsDebug.ResourceUI.LootItem(artefact);
                return;
        }
    }

}
