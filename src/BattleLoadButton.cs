/*
 * Labels a menu button with a battle encounter's name, win condition and region, and when
 * activated passes that encounter to the session controller and loads the battle scene.
 * SetupButton must run before LoadBattle, which otherwise logs a message and does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UntamedTactics.Overworld.Domain.GameDesign.WorldSetup;

public class BattleLoadButton : MonoBehaviour
{
    public TextMeshProUGUI TitleText;
    public Button Button;
    private BattleEncounter BattleEncounter;
    public SessionController SessionController;

    public void SetupButton(BattleEncounter battleEncounter, bool isCampaign = false)
    {
        BattleEncounter = battleEncounter;
        // Only the first listed region is shown, and its name is looked up through
        // SessionController, so that field must be set first whenever Regions is non-empty. An
        // empty list shows All.
        string region = "";
        if(battleEncounter.Regions.Count > 0)
        {
            region = (SessionController.GameDesignCard.GetDataCard(battleEncounter.Regions[0]) as RegionDataCard).DisplayName;
        }
        else
        {
            region = "All";
        }

        if (isCampaign)
        {
            TitleText.text = string.Format("<color=yellow>{0}\n{1} | {2}</color>", battleEncounter.DisplayName, battleEncounter.WinCondition, region);
        }
        else
        {
            TitleText.text = string.Format("{0}\n{1} | {2}", battleEncounter.DisplayName, battleEncounter.WinCondition, region);
        }
    }

    public void LoadBattle()
    {
        if (BattleEncounter == null)
        {
            Debug.Log("[Debug] No Battle found! Not loading battle.");
            return;
        }
        Debug.Log("[Debug] Loading Battle " + BattleEncounter.DisplayName);
        SessionController.SelectEncounter(BattleEncounter);
        SceneLoader.Instance.LoadLevel(Level.Battle);
    }

}
