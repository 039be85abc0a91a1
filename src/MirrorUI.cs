/*
 * Runs the upgrade-tree screen. It rebuilds node states and connecting lines from the session's
 * list of unlocked upgrade names, shows details of the focused node, and spends Wisdom to unlock
 * the current node. MirrorNode calls LoadMemory on selection and AttemptPurchaseNode on click, and
 * both lead into RefreshState, which recomputes every node and redraws the lines. A purchase also
 * checks whether the whole tree is unlocked so it can record progression and an achievement. While
 * enabled, the screen listens for currency changes and, with controller support, maps Back to the
 * close button.
 */
using TMPro;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Object = UnityEngine.Object;

using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.Other;

using System.Collections;
using System;
using System.Linq;
using UnityEngine.InputSystem;

public class MirrorUI : MonoBehaviour {
    public SessionController SessionController;

    public UIShake ScreenShake;

    public FirstSelectedUIComponent firstSelected;

    /// <summary>
    /// Every tree node. RefreshState and the all-unlocked check iterate only this array, so a node
    /// left out is never refreshed.
    /// </summary>
    public MirrorNode[] Nodes;
    
    /// <summary>
    /// The lines this screen has drawn between nodes. Each refresh destroys all of them and spawns
    /// new ones.
    /// </summary>
    public List<UILineRenderer> Lines = new List<UILineRenderer>();
    private UpgradeDataCard currentUpgrade;

    [HideInInspector] public MirrorNode currentNode;

    // Memory
    public TextMeshProUGUI TitleText;
    public TextMeshProUGUI EffectText;
    public TextMeshProUGUI EncounterText;
    public TextMeshProUGUI CostText;
    public TextMeshProUGUI FlavorText;
    public Image CategoryImage;

    public GameObject LoreBox;
    public GameObject DetailBox;
    
    public GameObject UnlockButton;

    //Close Button
    public Button closeButton;

    // View Unlock
    public GameObject ViewUnlocksPanel;
    public TextMeshProUGUI ViewUnlocksText;
    public GameObject LineRendererPrefab;
    public Transform LineParent;

    [Header("Sound")]
    public AudioClip UpgradeSound;
    public AudioClip SelectSound;

    public TextMeshProUGUI PopupText;
    public GameObject PopupObject;

    /// <summary>
    /// Unlock flags are cleared first, so RefreshState sets them only from the session's list and
    /// not from values already on the data cards.
    /// </summary>
    private void Start() {
        DetailBox.SetActive(false);
        LoreBox.SetActive(false);

        foreach (var node in Nodes) { 
            node.Upgrade.IsUnlocked = false;
        }

        RefreshState();
        
        UnlockButton.SetActive(false);
        ViewUnlocksPanel.SetActive(false);
    }
    
    private void OnEnable() {
        SessionController.API.OnGainUpgrades += RefreshFromEchoes;

        if (PersistentInputManager.controlerSupportActivated) {
            firstSelected.SellectCurrenltySellected();
            PersistentInputManager.AddToActionMap(null, BindControllerKeys());
        }
        PersistentInputManager.ChangeActionMapToUI();
        
    }

    private void OnDisable() {
        if (PersistentInputManager.controlerSupportActivated) {
            PersistentInputManager.RemoveFromActionMap(null, RemoveControllerKeys());
        }
        SessionController.API.OnGainUpgrades -= RefreshFromEchoes;
    }

    /// <summary>
    /// Both event arguments are ignored, and the balance is read again from the API.
    /// </summary>
    private void RefreshFromEchoes(int x, int y) {
        RefreshState();
    }

    private void RefreshState() {
        int echoes = SessionController.API.GetUpgrades();
        List<string> unlockedUpgrades = SessionController.API.contentController.UnlockedUpgrades;

        RefreshState(unlockedUpgrades, echoes);
    }

    /// <summary>
    /// A node becomes linked only when an unlocked node lists it in LinkedNodes. Colours are
    /// applied in a second pass so that every MakeNodeActive call has landed first. For example,
    /// with 40 echoes, an unlocked node linking to a 50-cost node marks it linked but not
    /// available.
    /// </summary>
    private void RefreshState(List<string> unlockedUpgrades, int echoes) {
        Lines.ForEach(x => {
            Destroy(x.gameObject);
        });
        Lines.Clear();

        string viewUnlockText = "";
        foreach (MirrorNode node in Nodes) {
            bool isUnlocked = unlockedUpgrades.Contains(node.Upgrade.Name);
            node.Upgrade.IsUnlocked = isUnlocked;
            if (isUnlocked) {
                viewUnlockText += node.Upgrade.UnlockText+"\n";
            }

            // Null entries in LinkedNodes are skipped for both activation and line drawing.
            foreach (MirrorNode linkedNode in node.LinkedNodes) {
                if (isUnlocked && linkedNode != null) {
                    linkedNode.MakeNodeActive(echoes >= linkedNode.Upgrade.Cost);
                }
                
                if(linkedNode)
                    SpawnLine(node, linkedNode, isUnlocked);
            }
        }

        foreach (MirrorNode node in Nodes) {
            node.SetNodeColor();
        }

        this.ViewUnlocksText.text = LocalizationHandler.Localize("You have unlocked") + ": \n\n<color=green>"+viewUnlockText+"</color>";
    }

    private void SpawnLine(MirrorNode node1, MirrorNode node2, bool isUnlocked) {
        if (node1 == null && node2 == null) {
            return;
        }
            
        // A line is skipped when one with the same start and end positions already exists. The
        // reverse pair counts as a different line.
        if (Lines.Exists(x => x.Points[0] == node1.GetComponent<RectTransform>().anchoredPosition && x.Points[1] == node2.GetComponent<RectTransform>().anchoredPosition)) {
            return;
        }

       
        UILineRenderer line = Instantiate(LineRendererPrefab, LineParent).GetComponent<UILineRenderer>();
        line.Points[0] = node1.GetComponent<RectTransform>().anchoredPosition;
        line.Points[1] = node2.GetComponent<RectTransform>().anchoredPosition;
        Lines.Add(line);
        node2.Lines.Add(line);
        if (isUnlocked) {
            line.material = line.SelectedMaterial;
        } else {
            line.material = line.UnselectedMaterial;
        }
    }

    /// <summary>
    /// This reads currentUpgrade, so LoadMemory must have run for a node first. The refresh is
    /// passed the old list plus the new name and the reduced balance: for example, 120 echoes and a
    /// cost of 50 refresh with 70.
    /// </summary>
    public void AttemptPurchaseNode() {
        if (currentNode != null && currentNode.Upgrade.IsUnlocked) {
            return;
        }
        int echoes = SessionController.API.GetUpgrades();
        if(echoes >= currentUpgrade.Cost) { 
            List<string> unlockedUpgrades = SessionController.API.contentController.UnlockedUpgrades;

            ScreenShake.ShakeScreen();
            SoundController.Instance.PlayEffect(UpgradeSound);
            SoundController.Instance.PlayVoiceOver(VoiceOverCategory.MIRROR_UNLOCK);
            SessionController.API.SpendUpgrades(currentUpgrade.Cost);
            echoes -= currentUpgrade.Cost;

            currentNode.UnlockNode();
            Popup("<color=green>" + currentUpgrade.UnlockText + "</color>");


            this.SessionController.API.UnlockUpgrade(this.currentNode.Upgrade.DataObject as Upgrade);

            RefreshState(unlockedUpgrades.Union(new List<string>() { currentUpgrade.Name }).ToList(), echoes);

            // Reloading hides the unlock button and clears the cost text now that the upgrade is
            // unlocked. LoadMemory also calls the parameterless RefreshState, so the tree is
            // rebuilt again from the API's state.
            LoadMemory(currentNode);

            if (Nodes.ToList().TrueForAll((n) => n.Upgrade.IsUnlocked)) {
                this.SessionController.Account.Progression.UnlockedAllWisdomUpgrades = true;
                global::SessionController.AchievementsController.ProgressAchievement(Achievement.AchievementType.MAX_UPGRADES, 1);
                this.SessionController.SaveAccount();
            }

        }
    }

    private void Popup(string val) {
        PopupObject.SetActive(false);
        PopupText.text = val;
        PopupObject.SetActive(true);
    }

    #region Display Memory Functions

    public void LoadMemory(MirrorNode node) {
        // The previous node loses its highlight only when a different node is loaded.
        if (currentNode != null && node != currentNode) {
            currentNode.DeselectNode();
        }

        currentNode = node;
        currentUpgrade = node.Upgrade;

        // Set ingame art in Info Box
        TitleText.text = currentUpgrade.LocalizedDisplayName;
        EffectText.text = "<color=green>" + currentUpgrade.UnlockText + "</color>";
        EncounterText.text = currentUpgrade.FlavorText ?? "";

        CategoryImage.sprite = node.Upgrade.Sprite;

        int echoes = SessionController.API.GetUpgrades();

        // The button is shown only for a locked node that is affordable now and was marked
        // available by the last refresh.
        UnlockButton.SetActive(!currentUpgrade.IsUnlocked && echoes >= currentUpgrade.Cost && currentNode.isAvailable);
        if (currentUpgrade.IsUnlocked) {
            CostText.text = "";
        } else {
            CostText.text = $"<color=purple>{currentUpgrade.Cost} {LocalizationHandler.Localize("Wisdom")}</color> {LocalizationHandler.Localize("required to unlock")}";
        }

        RefreshState();

        DetailBox.SetActive(true);
    }

    public void ToggleViewUnlocks() {
        SoundController.Instance.PlayEffect(SelectSound);
        ViewUnlocksPanel.SetActive(!ViewUnlocksPanel.activeInHierarchy);
    }
    

    #endregion Display Memory Functions

    #region Controller Support

        /// <summary>
        /// An iterator body runs only when it is enumerated, so the subscription happens on
        /// whatever first step PersistentInputManager takes with it.
        /// </summary>
        public IEnumerator BindControllerKeys(){
            PersistentInputManager.s_playerInput.actions["Back"].performed += InvokeCloseButton;
            yield return null;
        }

        public IEnumerator RemoveControllerKeys(){
            PersistentInputManager.s_playerInput.actions["Back"].performed -= InvokeCloseButton;
            yield return null;
        }

        /// <summary>
        /// While the settings menu is open, Back does nothing here, so it cannot close this screen
        /// underneath it.
        /// </summary>
        public void InvokeCloseButton(InputAction.CallbackContext c){
            if (MenuSettings.settingsOpend) {
                return;
            }
            closeButton.onClick.Invoke();
        }

    #endregion
}
