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
            battle.AddComponent<DebugBattleClick>();
            debug.ButtonPrefab = battle;
            return debug;
        }
    }

    /// <summary>The click on a battle button of the debug menu, as its prefab wires it: it loads that battle.</summary>
    public class DebugBattleClick : MonoBehaviour, IPointerClickHandler
    {
        public void OnPointerClick(PointerEventData eventData) => GetComponent<BattleLoadButton>().LoadBattle();
    }
}
