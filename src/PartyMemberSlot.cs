/*
 * Shows one party slot on the character selection screen: the chosen hero's name and class, a
 * spawned visual prefab and a row of class buttons. SetupSlot fills the slot, and unless
 * visualSkip is set it spawns the visual and configures the class buttons; ClearSlot returns the
 * slot to its empty look. A class button calls CharacterSelection.SetClass and clears every
 * selection marker. An Activate method then marks its own index and has the matching
 * PartyMemberSlotClass load that kit, which calls back into SetupSlotVisual(kit). Controller
 * left/right actions cycle through the usable class buttons by invoking their onClick; the
 * handlers are bound through PersistentInputManager in SetupClasses and removed on disable.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public class PartyMemberSlot : MonoBehaviour, IPointerEnterHandler, ISelectHandler, IPointerExitHandler, IDeselectHandler
{
    public HeroDataCard Hero;
    public TextMeshProUGUI CharacterNameClass;
    /// <summary>
    /// Index into CharacterSelection.SelectedHeroKits, used to pick the kit whose visual and name
    /// this slot shows.
    /// </summary>
    public int SlotNumber;
    public CharacterSelection CharacterSelection;
    public Image Image;

    public Button button;
    /// <summary>
    /// Visual instance parented under Image; it is destroyed before each new one is spawned, so the
    /// slot holds at most one at a time.
    /// </summary>
    GameObject heroObject;
    public GameObject NameImageObject;
    public GameObject NoneSelectedObject;
    public GameObject HighlightedBackground;

    public AudioClip HoverSound;

    [Header("Classes")]
    public GameObject[] ClassObjects;
    public GameObject[] ClassCrossObjects;
    public Button[] ClassButtons;
    public Image[] ClassIcons;
    public GameObject[] ClassSelectedIcons;

    [Header("Controller Support")]
    public KeyboundVisualComponent[] controllerKeyPreview;
    /// <summary>
    /// Position within the filtered list of usable class buttons built by the left/right handlers,
    /// not within ClassButtons; both handlers share it.
    /// </summary>
    int currentSellectedClassIndex = 0;

    private void Awake() {
        // Prompts stay hidden until a hero's classes have been set up.
        controllerKeyPreview.ToList().ForEach(x => x.gameObject.SetActive(false));
    }

    private void OnDisable()
    {
        // Hands the unbinding routine to the input manager, pairing with the AddToActionMap call
        // in SetupClasses.
        PersistentInputManager.RemoveFromActionMap(null, RemoveControllerKeys());
    }

    public void SetupSlot(HeroDataCard hero, bool visualSkip = false)
    {
        Hero = hero;

        NoneSelectedObject.SetActive(false);
        Image.gameObject.SetActive(true);
        NameImageObject.SetActive(true);

        // The first kit serves as the default class label, so HeroKits must hold at least one
        // entry; the text is the underlined name, a newline, then the localized "Class: " and the
        // kit name.
        CharacterNameClass.text = "<u>" + hero.LocalizedDisplayName + "</u>" + "\n" + LocalizationHandler.Localize("Class") + ": " + hero.HeroKits[0].LocalizedDisplayName;

        // With visualSkip true, only the text and visibility change, and the existing visual and
        // class buttons are left as they were.
        if (visualSkip == false)
        {
            SetupSlotVisual();
            SetupClasses(hero);
        }
    }

    /// <summary>
    /// Prefers the kit already stored for this slot in SelectedHeroKits and relabels the class line
    /// with it; when that kit or its prefab is null, it spawns the hero's own prefab and the label
    /// keeps what SetupSlot wrote.
    /// </summary>
    public void SetupSlotVisual()
    {
        if (heroObject != null)
        {
            Destroy(heroObject);
        }

        if (CharacterSelection.SelectedHeroKits[SlotNumber] != null &&
            CharacterSelection.SelectedHeroKits[SlotNumber].UIVisualPrefab != null)
        {
            heroObject = Instantiate(CharacterSelection.SelectedHeroKits[SlotNumber].UIVisualPrefab, Image.transform);
            CharacterNameClass.text = "<u>" + Hero.LocalizedDisplayName + "</u>" + "\n" + LocalizationHandler.Localize("Class") + ": " + CharacterSelection.SelectedHeroKits[SlotNumber].LocalizedDisplayName;
        }
        else
        {
            heroObject = Instantiate(Hero.UIVisualPrefab, Image.transform);
        }
    }

    /// <summary>
    /// Called from PartyMemberSlotClass.PressButton after a class is picked; it rewrites the label
    /// with the given kit and spawns the kit's prefab, or the hero's prefab when the kit has none.
    /// </summary>
    public void SetupSlotVisual(HeroKitDataCard kit)
    {
        CharacterNameClass.text = "<u>" + Hero.LocalizedDisplayName + "</u>" + "\n" + LocalizationHandler.Localize("Class") + ": " + kit.LocalizedDisplayName;
        if (heroObject != null)
        {
            Destroy(heroObject);
        }

        if (kit != null && kit.UIVisualPrefab != null)
        {
            heroObject = Instantiate(kit.UIVisualPrefab, Image.transform);
        }
        else
        {
            heroObject = Instantiate(Hero.UIVisualPrefab, Image.transform);
        }
    }

    /// <summary>
    /// Resets every class widget, shows marker 0 as selected, enables the buttons for kits below
    /// the unlocked tier and crosses out the rest.
    /// </summary>
    void SetupClasses(HeroDataCard hero)
    {
        controllerKeyPreview.ToList().ForEach(x => x.gameObject.SetActive(true));
        // Repeat calls do not stack handlers, because BindControllerKeys removes each handler
        // before adding it.
        PersistentInputManager.AddToActionMap(null, BindControllerKeys());


        foreach (Button b in ClassButtons)
        {
            b.interactable = false;
        }
        foreach (GameObject g in ClassSelectedIcons)
        {
            g.SetActive(false);
        }

        foreach (GameObject g in ClassObjects)
        {
            g.SetActive(true);
        }

        foreach (GameObject g in ClassCrossObjects)
        {
            g.SetActive(false);
        }

        List<string> chosenClasses = new List<string>();

        CharacterSelection.SetClass(chosenClasses.FirstOrDefault());

        ClassSelectedIcons[0].SetActive(true);

        // With fewer than two kits, or more kits than there are markers, the method stops here:
        // every button stays non-interactable, only the first marker shows, and slot 3 is not
        // touched.
        if (hero.HeroKits.Count < 2 || hero.HeroKits.Count > ClassSelectedIcons.Length)
        {
            return;
        }

        // The tier is the number of usable class buttons: 3 normally, or 2 for a non-full version
        // or a full version with fewer than 4 campaign chapters unlocked. For example, a full
        // version with 3 chapters gives tier 2, so indices 0 and 1 become clickable and index 2 is
        // crossed out.
        int tier = 3;
        if (CharacterSelection.SessionController.IsFullVersion == false || (CharacterSelection.SessionController.IsFullVersion && CharacterSelection.SessionController.API.Progression.CampaignChaptersUnlocked < 4))
        {
            tier = 2;
        }

        for (int i = 0; i < hero.HeroKits.Count; i++)
        {
            // Copied into a local on each iteration so each listener captures its own kit's
            // DisplayName.
            string referenceCard = hero.HeroKits[i].DisplayName;
            // Clears listeners left from a previous hero so clicks don't run several handlers.
            ClassButtons[i].onClick.RemoveAllListeners();
            ClassCrossObjects[i].SetActive(false);
            ClassObjects[i].GetComponent<PartyMemberSlotClass>().SlotNr = i;
            // PartyMemberSlotClass.PressButton later finds the kit by matching this DisplayName.
            ClassObjects[i].GetComponent<PartyMemberSlotClass>().SlotClass = referenceCard;

            // Equivalent to i < tier; since tier is at most 3, only indices 0 to 2 can get a
            // listener here.
            if (tier - 1 >= i)
            {
                if (i == 0)
                {
                    // Each listener sets the class, clears every marker and then lets the Activate
                    // method for its index mark itself and load the kit.
                    ClassButtons[i].onClick.AddListener(() =>
                    {
                        CharacterSelection.SetClass(referenceCard);
                        foreach (GameObject g in ClassSelectedIcons)
                        {
                            g.SetActive(false);
                        }
                        ActivateFirst();
                    });
                }
                else if (i == 1)
                {
                    ClassButtons[i].onClick.AddListener(() =>
                    {
                        CharacterSelection.SetClass(referenceCard);
                        foreach (GameObject g in ClassSelectedIcons)
                        {
                            g.SetActive(false);
                        }
                        ActivateSecond();
                    });
                }
                else if (i == 2)
                {
                    ClassButtons[i].onClick.AddListener(() =>
                    {
                        CharacterSelection.SetClass(referenceCard);
                        foreach (GameObject g in ClassSelectedIcons)
                        {
                            g.SetActive(false);
                        }
                        ActivateThird();
                    });
                }
                ClassButtons[i].interactable = true;
            }
            else
            {
                // Locked kits get a cross and stay non-interactable from the reset above.
                ClassCrossObjects[i].SetActive(true);
            }

            if (hero.HeroKits[i].PortraitCircle != null)
            {
                ClassIcons[i].sprite = hero.HeroKits[i].PortraitCircle;
            }
            else
            {
                ClassIcons[i].sprite = hero.HeroKits[i].PortraitCircle;
            }
            ClassObjects[i].SetActive(true);
        }

        // Slot index 3 is handled apart from the tier loop: it is wired when the DLC flag is set
        // and hidden otherwise, which also hides it if the loop above just showed it for a
        // four-kit hero.
        if (CharacterSelection.SessionController.DlcHumblewoodIsActive == true)
        {
            SetupHumblewoodClass(hero);
        }
        else
        {
            ClassObjects[3].SetActive(false);
        }
    }

    /// <summary>
    /// Wires slot index 3 the same way as the others but with no tier check; it needs the hero to
    /// have at least four kits and every class array to have at least four entries.
    /// </summary>
    void SetupHumblewoodClass(HeroDataCard hero)
    {
        Debug.Log("DLC unlocked, setting up Humblewood classes..");
        string referenceCard = hero.HeroKits[3].DisplayName;
        ClassButtons[3].onClick.RemoveAllListeners();
        ClassCrossObjects[3].SetActive(false);
        ClassObjects[3].GetComponent<PartyMemberSlotClass>().SlotNr = 3;
        ClassObjects[3].GetComponent<PartyMemberSlotClass>().SlotClass = referenceCard;

        ClassButtons[3].onClick.AddListener(() =>
        {
            CharacterSelection.SetClass(referenceCard);
            foreach (GameObject g in ClassSelectedIcons)
            {
                g.SetActive(false);
            }
            ActivateHumble();
        });

        ClassButtons[3].interactable = true;

        ClassObjects[3].SetActive(true);
        ClassCrossObjects[3].SetActive(false);
    }

    /// <summary>
    /// Marks index 0 as selected and has its PartyMemberSlotClass load that kit into
    /// CharacterSelection and refresh this slot's visual; the next three methods do the same for
    /// indices 1, 2 and 3.
    /// </summary>
    public void ActivateFirst()
    {
        ClassSelectedIcons[0].SetActive(true);
        ClassObjects[0].GetComponent<PartyMemberSlotClass>().PressButton();
    }

    public void ActivateSecond()
    {
        ClassSelectedIcons[1].SetActive(true);
        ClassObjects[1].GetComponent<PartyMemberSlotClass>().PressButton();
    }

    public void ActivateThird()
    {
        ClassSelectedIcons[2].SetActive(true);
        ClassObjects[2].GetComponent<PartyMemberSlotClass>().PressButton();
    }
    public void ActivateHumble()
    {
        ClassSelectedIcons[3].SetActive(true);
        ClassObjects[3].GetComponent<PartyMemberSlotClass>().PressButton();
    }

    /// <summary>
    /// Hides the name, the markers, the class objects and the Image that parents heroObject, and
    /// shows the empty placeholder; the visual instance and the controller bindings are left in
    /// place.
    /// </summary>
    public void ClearSlot()
    {
        Hero = null;
        CharacterNameClass.text = "";
        NameImageObject.SetActive(false);
        foreach (GameObject g in ClassSelectedIcons)
        {
            g.SetActive(false);
        }
        NoneSelectedObject.SetActive(true);
        Image.gameObject.SetActive(false);
        foreach (GameObject g in ClassObjects)
        {
            g.SetActive(false);
        }
    }

    public void SelectPortrait()
    {
    }

    public void DeselectPortrait()
    {
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
    }

    /// <summary>
    /// Navigation selection plays the hover sound and, when the slot holds a hero, loads that hero
    /// into the selection view; pointer enter does nothing.
    /// </summary>
    public void OnSelect(BaseEventData eventData)
    {
        OnHover();
    }

    public void OnHover()
    {
        SoundController.Instance.PlayEffect(HoverSound);
        if (Hero != null)
        {
            CharacterSelection.LoadCharacterSelection(Hero);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
    }

    public void OnDeselect(BaseEventData eventData)
    {
    }

    /// <summary>
    /// Hides the prompts and detaches the left/right handlers; a later SetupClasses binds them
    /// again.
    /// </summary>
    public void DeActivatedControllerSupport()
    {
        controllerKeyPreview.ToList().ForEach(x => x.gameObject.SetActive(false));
        PersistentInputManager.RemoveFromActionMap(null, RemoveControllerKeys());
    }

    /// <summary>
    /// Collects the buttons whose class object is active in the hierarchy and interactable, moves
    /// one step forward with wrap-around, and invokes that button's onClick as if it were clicked.
    /// For example, with 2 usable buttons and the index at 1, the index rises to 2, wraps to 0 and
    /// clicks the first button.
    /// </summary>
    public void CharacterClassRight(InputAction.CallbackContext c)
    {
        List<Button> buttonList = new List<Button>();
        // ClassObjects must be at least as long as ClassButtons, since it is indexed by the same
        // i.
        for (int i = 0; i < ClassButtons.Count(); i++)
        {
            if(ClassObjects[i].activeInHierarchy && ClassButtons[i].interactable == true)
            {
                buttonList.Add(ClassButtons[i]);
            }
        }

        if (buttonList.Count == 0)
            return;

        currentSellectedClassIndex++;
        if(currentSellectedClassIndex >= buttonList.Count())
        {
            currentSellectedClassIndex = 0;
        }
        var index = currentSellectedClassIndex;
        buttonList[index].onClick.Invoke();
    }

    /// <summary>
    /// Steps backward through the same filtered list; going below 0 wraps to the last entry. For
    /// example, index 0 with 3 usable buttons becomes -1 and then 2.
    /// </summary>
    public void CharacterClassLeft(InputAction.CallbackContext c)
    {
        List<Button> buttonList = new List<Button>();
        for (int i = 0; i < ClassButtons.Count(); i++)
        {
            if (ClassObjects[i].activeInHierarchy && ClassButtons[i].interactable == true)
            {
                buttonList.Add(ClassButtons[i]);
            }
        }

        if (buttonList.Count == 0)
            return;

        currentSellectedClassIndex--;
        if (currentSellectedClassIndex < 0)
        {
            currentSellectedClassIndex = buttonList.Count() - 1;
        }
        var index = currentSellectedClassIndex;
        buttonList[index].onClick.Invoke();
    }

    /// <summary>
    /// Runs as a coroutine with a single yield; removing each handler before adding it keeps
    /// exactly one subscription per action however often this runs.
    /// </summary>
    public IEnumerator BindControllerKeys() {
        PersistentInputManager.s_playerInput.actions["Character Class Button Right"].performed -= CharacterClassRight;
        PersistentInputManager.s_playerInput.actions["Character Class Button Left"].performed -= CharacterClassLeft;
        PersistentInputManager.s_playerInput.actions["Character Class Button Right"].performed += CharacterClassRight;
        PersistentInputManager.s_playerInput.actions["Character Class Button Left"].performed += CharacterClassLeft;
        yield return null;
    }
    
    /// <summary>
    /// Detaches both handlers; removing a handler that was never added leaves the event unchanged.
    /// </summary>
    public IEnumerator RemoveControllerKeys() {
        PersistentInputManager.s_playerInput.actions["Character Class Button Right"].performed -= CharacterClassRight;
        PersistentInputManager.s_playerInput.actions["Character Class Button Left"].performed -= CharacterClassLeft;
        yield return null;
    }
}
