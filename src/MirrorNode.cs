/*
 * One node of the upgrade tree that MirrorUI manages. It shows its upgrade's icon, tints itself by
 * unlock and availability state, and forwards hover, selection and clicks to MirrorUI, which loads
 * its details and performs purchases. MirrorUI drives its state through MakeNodeActive,
 * SetNodeColor and UnlockNode, and adds the lines ending at it to Lines. Pointer and controller
 * input both go through SelectNode, which enlarges the node and makes it MirrorUI's current node.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using System.Collections.Generic;


public class MirrorNode : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler {
    public List<UILineRenderer> Lines = new List<UILineRenderer>();
    public UpgradeDataCard Upgrade;

    public MirrorUI MirrorUI;
    public Image NodeImage;
    public GameObject NodeControlerHighlight;
    public Image NodeIcon;
    /// <summary>
    /// Set by MakeNodeActive when an unlocked node links here, and true only if the balance covered
    /// the cost at that refresh. Only available nodes accept a purchase click.
    /// </summary>
    public bool isAvailable = false;
    public bool isLinked = false;
    public Selectable selectable;
    public MirrorNode[] LinkedNodes;
    
    public Color32 UnavailableLockedColor;
    public Color32 UnlockedColor;
    public Color32 AvailableLockedColor;
    public Color32 LinkedLockedColor;

    public GameObject GoldFrameSelect;
    public GameObject SteelFrame;

    public GameObject ParticleGlitter;
    public GameObject ParticleBlast;

    public AudioClip HoverSound;

    private void Start() {

        ParticleBlast.SetActive(false);
        ParticleGlitter.SetActive(false);
        NodeIcon.sprite = Upgrade.Sprite;
        SteelFrame.SetActive(Upgrade.IsSpecial);
        
        SetNodeColor();
    }
    
    /// <summary>
    /// This does not recolour the node, so SetNodeColor must run afterwards, as MirrorUI does once
    /// every node is processed. Nothing here clears isLinked, so it stays true once set.
    /// </summary>
    public void MakeNodeActive(bool isAvailable = false) {
        this.isAvailable = isAvailable;
        this.isLinked = true;
        ParticleGlitter.SetActive(true);
    }

    /// <summary>
    /// The checks run in priority order: unlocked beats everything, then linked but unaffordable,
    /// then affordable, then the default locked tint. The last branch leaves the glitter as it was.
    /// </summary>
    public void SetNodeColor() {
        if (Upgrade.IsUnlocked) {
            NodeImage.color = UnlockedColor;
            NodeIcon.color = UnlockedColor;
            ParticleGlitter.SetActive(false);
        }
        else if (isLinked && !isAvailable){
            NodeImage.color = LinkedLockedColor;
            NodeIcon.color = LinkedLockedColor;
            ParticleGlitter.SetActive(false);
        }
        else if (isAvailable) {
            NodeImage.color = AvailableLockedColor;
            NodeIcon.color = AvailableLockedColor;
            ParticleGlitter.SetActive(true);
        }
        else {
            NodeImage.color = UnavailableLockedColor;
            NodeIcon.color = UnavailableLockedColor;
        }
    }

    /// <summary>
    /// This only updates the data card and plays effects. Spending the currency and recording the
    /// unlock happen in MirrorUI.AttemptPurchaseNode.
    /// </summary>
    public void UnlockNode() {
        Upgrade.IsUnlocked = true;
        GetComponent<Animator>().SetTrigger("Pulse");
        ParticleBlast.SetActive(true);
        ParticleGlitter.SetActive(false);
    }

    public void OnPointerClick(PointerEventData eventData) {
        if (isAvailable) {
            MirrorUI.AttemptPurchaseNode();
        }
    }

    public void OnSelect(BaseEventData eventData) {
        NodeControlerHighlight.SetActive(true);

        SoundController.Instance.PlayEffect(HoverSound);
        SelectNode();
    }
    
    public void OnPointerEnter(PointerEventData eventData) {
        // The current node is skipped, so moving back onto it neither replays the sound nor
        // reloads its details.
        if (MirrorUI.currentNode != this) {
            SoundController.Instance.PlayEffect(HoverSound);
            SelectNode();
        }
    }

    public void SelectNode() {
        GoldFrameSelect.SetActive(true);
        GetComponent<RectTransform>().localScale = new Vector3(1.25f, 1.25f, 1f);
        MirrorUI.LoadMemory(this);
        // If this node is not already selected, moving EventSystem focus here raises OnSelect,
        // which runs SelectNode again.
        if(PersistentInputManager.IsControllerActive)
            selectable.Select();
    }

    public void OnPointerExit(PointerEventData eventData) {
        GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
    }

    public void OnDeselect(BaseEventData eventData) {
        GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);

        DeselectNode();
    }

    public void DeselectNode() {
        GoldFrameSelect.SetActive(false);
        NodeControlerHighlight.SetActive(false);
    }

    /// <summary>
    /// This acts only while a controller is active. Mouse clicks reach the purchase through
    /// OnPointerClick instead.
    /// </summary>
    public void NodeClick() {
        if (PersistentInputManager.IsControllerActive) {
            if (isAvailable) {
                MirrorUI.AttemptPurchaseNode();
            }
            SelectNode();
        }
    }
}
