using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>The debug menu inside the pause menu's debug panel (shown in a development build, see --debug): the
        /// progression cheats, the edition switch, the save resets, the online connect, and one button a battle.</summary>
        static MenuSettingsDebug BuildDebugMenu(Transform panel)
        {
            var debug = Add<MenuSettingsDebug>("DebugMenu", panel);
            debug.SessionController = Session;
            Transform t = debug.transform;
            Button("DebugCompleteCampaign", t, "Complete campaign", debug.CompleteCampaign);
            Button("DebugCompleteUntilChapter2", t, "Complete until chapter 2", debug.CompleteUntilChapter2);
            Button("DebugCompleteUntilChapter3", t, "Complete until chapter 3", debug.CompleteUntilChapter3);
            Button("DebugCompleteChapter", t, "Complete chapter", debug.CompleteChapter);
            Button("DebugResetCampaign", t, "Reset campaign", debug.ResetCampaign);
            Button("DebugResetChapter", t, "Reset chapter", debug.ResetChapter);
            Button("DebugSetDemo", t, "Demo edition", debug.SetDemo);
            Button("DebugSetFull", t, "Full edition", debug.SetFull);
            Button("DebugClearSaves", t, "Clear saves", debug.ClearSaves);
            var online = Content.Get<MultiplayerHandler>("Multiplayer");
            Button("DebugConnectOnline", t, "Connect online", online.ConnectToMaster);

            debug.ButtonTransform = Obj("DebugBattles", t).transform;
            GameObject battle = Engine.NewPrefab("DebugBattle");
            var load = battle.AddComponent<BattleLoadButton>();
            load.TitleText = battle.AddComponent<TMPro.TextMeshProUGUI>();
            load.SessionController = Session;
            battle.AddComponent<DebugBattleClick>();
            debug.ButtonPrefab = battle;

            debug.LootButtonTransform = Obj("DebugLoot", t).transform;
            GameObject loot = Engine.NewPrefab("DebugLootItem");
            var lootButton = loot.AddComponent<LootItemDebugButton>();
            lootButton.TitleText = loot.AddComponent<TMPro.TextMeshProUGUI>();
            lootButton.Button = loot.AddComponent<UnityEngine.UI.Button>();
            loot.AddComponent<DebugLootWiring>();
            debug.LootButtonPrefab = loot;
            return debug;
        }

        /// <summary>The looting screens the debug menu's loot buttons open, in a scene that has them.</summary>
        static void DebugLooting(MenuSettings menu, CharacterUI ui, QuestRewardUI resources)
        {
            var debug = menu.GetComponentInChildren<MenuSettingsDebug>(true);
            debug.ItemLootingUI = ui.ItemLootingUI;
            debug.RuneLootingUI = ui.RuneLootingUI;
            debug.GemLootingUI = ui.GemLootingUI;
            debug.TomeLootingUI = ui.TomeLootingUI;
            debug.ResourceUI = resources;
        }
    }

    /// <summary>The click on a battle button of the debug menu, as its prefab wires it: it loads that battle.</summary>
    public class DebugBattleClick : MonoBehaviour, IPointerClickHandler
    {
        public void OnPointerClick(PointerEventData eventData) => GetComponent<BattleLoadButton>().LoadBattle();

        /// <summary>Host-side: named after its battle ("DebugBattle Flight through the ruins") so a typed click reaches it.</summary>
        void Start() => gameObject.name = "DebugBattle " + System.Text.RegularExpressions.Regex.Replace(GetComponent<BattleLoadButton>().TitleText.text, "<[^>]*>", "").Split('\n')[0];
    }

    /// <summary>The loot button prefab's inspector wiring (a persistent listener, which a clone keeps): its click grants
    /// the loot. Once set up, the button is named after its label ("Gold - Gold pouch") so that a typed click reaches it.</summary>
    public class DebugLootWiring : MonoBehaviour
    {
        void Awake() => GetComponent<UnityEngine.UI.Button>().onClick.AddListener(GetComponent<LootItemDebugButton>().LootItem);

        void Start() => gameObject.name = GetComponent<LootItemDebugButton>().TitleText.text;
    }
}
