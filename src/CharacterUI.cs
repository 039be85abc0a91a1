/*
 * Acts as the scene-wide hub for character-related UI: looting, leveling, quests, dialogue, gold
 * and tooltips. It exposes itself through a static Instance set in Awake. Start copies the battle
 * mode into the character screen and dialogue, hides overworld-only widgets in battle, and
 * registers input callbacks through PersistentInputManager; OnExit removes them when a scene
 * starts loading. Loot walks a loot list in order, opening the matching looting screen for each
 * entry and waiting until that screen reports the item was taken. ToggleHUD flips the shared
 * IsEnabled flag and passes it to the quest log and character screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;

public class CharacterUI : MonoBehaviour
{
    public SessionController SessionController;
    [SerializeField] private UTVisualizer UTVisualizer;
    public bool InBattle;
    
    public bool IsEnabled;
    
    // Looting menus
    public ItemLootingUI ItemLootingUI;
    public GemLootingUI GemLootingUI;
    public RuneLootingUI RuneLootingUI;
    public TomeLootingUI TomeLootingUI;
    
    // Characters
    public LevelingUI LevelingUI;
    public CharacterScreen CharacterScreen;
    public QuestUI QuestUI;
    public ExperienceBar ExperienceBar;
    
    // Dialogue
    public GameObject DialogueCanvas;
    public DialogueController DialogueController;
    public GameObject GoldCanvas;
    public GameObject ArtefactUI;
    
    // Gold
    public TMPro.TextMeshProUGUI GoldText;
    
    // Echoes
    public GoldUI GoldUI;
    public UpgradesUI EchoesUI;
    
    // Tooltip
    public Tooltip Tooltip;
    public bool AMenuIsOpen;
    
    /// <summary>
    /// The last instance to run Awake replaces any earlier one. ExperienceBar reaches the leveling
    /// UI through this property.
    /// </summary>
    public static CharacterUI Instance { get; private set; }

    /// <summary>
    /// Closes every looting screen that is assigned and skips any that are not.
    /// </summary>
    public void CloseAllLootingScreens()
    {
        if (gameObject == null)
        {
            return;
        }
        if (ItemLootingUI != null) ItemLootingUI.CloseScreen();
        if (GemLootingUI != null) GemLootingUI.CloseScreen();
        if (RuneLootingUI != null) RuneLootingUI.CloseScreen();
        if (TomeLootingUI != null) TomeLootingUI.CloseScreen();
    }
    
    private void Awake()
    {
        Instance = this;
        IsEnabled = true;
    }
    
    /// <summary>
    /// InBattle must be set before Start runs, because this is the only place it is copied into the
    /// character screen and the dialogue controller.
    /// </summary>
    private void Start()
    {
        CharacterScreen.InBattle = InBattle;
        DialogueController.InBattle = InBattle;
        
        CharacterScreen.Initialize();
        
        ArtefactUI.SetActive(!InBattle);
        GoldCanvas.SetActive(!InBattle);
        ExperienceBar.ExperienceBarObject.SetActive(!InBattle);
        // Turning off raycastTarget in battle stops the experience bar's image from catching
        // pointer events.
        ExperienceBar.gameObject.GetComponent<UnityEngine.UI.Image>().raycastTarget = !InBattle;

        // Controller bindings are added only when the session uses a controller. OnExit makes the
        // same check, so it removes the same set.
        if (SessionController.UsesController)
        {
            PersistentInputManager.AddToActionMap(BindKeyboardKeys(), BindControllerKeys());
        }
        else
        {
            PersistentInputManager.AddToActionMap(BindKeyboardKeys(), null);
        }
        
        // OnExit unsubscribes itself first, so each subscription runs it only once.
        SceneLoader.onSceneLoading += OnExit;
    }

    private void OnExit()
    {
        SceneLoader.onSceneLoading -= OnExit;

        if (SessionController.UsesController)
        {
            PersistentInputManager.RemoveFromActionMap(RemoveKeyboardKeys(), RemoveControllerKeys());
        }
        else
        {
            PersistentInputManager.RemoveFromActionMap(RemoveKeyboardKeys(), null);
        }
    }

    /// <summary>
    /// These coroutines are handed to PersistentInputManager. Each one attaches or detaches this
    /// object's callbacks on named input actions, then yields once.
    /// </summary>
    public IEnumerator BindKeyboardKeys()
    {
        PersistentInputManager.s_playerInputKeyboard.actions["Toggle HUD"].performed += ToggleHUDCallback;
        PersistentInputManager.KeyboardMouseInputActionsMap.General.CharacterScreenToggle.performed +=
                   CharacterScreen.ToggleCharacterScreenCallback;
        PersistentInputManager.s_playerInputKeyboard.actions["Menu Toggle"].performed += CloseCharacterScreenCallback;

        yield return null;
    }
    
    public IEnumerator BindControllerKeys()
    {
        PersistentInputManager.s_playerInput.actions["Toggle HUD"].performed += ToggleHUDCallback;
        PersistentInputManager.s_playerInput.actions["Character Screen Toggle"].performed +=
            CharacterScreen.ToggleCharacterScreenCallback;
        PersistentInputManager.s_playerInput.actions["Character Screen Toggle_WorldMap"].performed +=
            CharacterScreen.ToggleCharacterScreenCallback;
        PersistentInputManager.s_playerInput.actions["Menu Toggle"].performed += CloseCharacterScreenCallback;
        PersistentInputManager.s_playerInput.actions["Character Screen Toggle_UI"].performed += CloseCharacterScreenCallback;
        PersistentInputManager.s_playerInput.actions["Menu Toggle_UI"].performed += CloseCharacterScreenCallback;

        yield return null;
    }
    
    public IEnumerator RemoveKeyboardKeys()
    {
        PersistentInputManager.s_playerInputKeyboard.actions["Toggle HUD"].performed -= ToggleHUDCallback;
        PersistentInputManager.KeyboardMouseInputActionsMap.General.CharacterScreenToggle.performed -=
                   CharacterScreen.ToggleCharacterScreenCallback;
        PersistentInputManager.s_playerInput.actions["Character Screen Toggle_WorldMap"].performed -=
                   CharacterScreen.ToggleCharacterScreenCallback;
        PersistentInputManager.s_playerInputKeyboard.actions["Menu Toggle"].performed -= CloseCharacterScreenCallback;
        
        yield return null;
    }
    
    public IEnumerator RemoveControllerKeys()
    {
        PersistentInputManager.s_playerInput.actions["Toggle HUD"].performed -= ToggleHUDCallback;
        PersistentInputManager.s_playerInput.actions["Character Screen Toggle"].performed -=
            CharacterScreen.ToggleCharacterScreenCallback;
        PersistentInputManager.s_playerInput.actions["Menu Toggle"].performed -= CloseCharacterScreenCallback;
        PersistentInputManager.s_playerInput.actions["Character Screen Toggle_UI"].performed -= CloseCharacterScreenCallback;
        PersistentInputManager.s_playerInput.actions["Menu Toggle_UI"].performed -= CloseCharacterScreenCallback;

        yield return null;
    }

    /// <summary>
    /// Does nothing unless the character screen object exists and is active, so the shared menu key
    /// only closes a screen that is already open.
    /// </summary>
    public void CloseCharacterScreenCallback(InputAction.CallbackContext context)
    {
        if (CharacterScreen.CharacterScreenObject != null && CharacterScreen.CharacterScreenObject.activeInHierarchy == true)
        {
            CharacterScreen.CloseCharacterScreen();
        }
    }

    public void ToggleHUDCallback(InputAction.CallbackContext context)
    {
        // Because of operator precedence, this reads as (visualizer present and battle setup done)
        // or no visualizer. So the HUD always toggles when there is no visualizer, and with one
        // only after battle setup is done.
        if (UTVisualizer != null && UTVisualizer.BattleSetupDone == true || UTVisualizer == null)
        {
            ToggleHUD();
        }
    }

    public void ToggleHUD()
    {
        // The same new flag goes to both panels, so the quest log and the character screen are
        // always toggled with one value.
        IsEnabled = !IsEnabled;
        QuestUI.ToggleQuestLog(IsEnabled);
        CharacterScreen.ToggleCharacterScreen(IsEnabled);
    }
    
    public void RefreshGold()
    {
        GoldUI.RefreshGold();
    }
    
    /// <summary>
    /// Maps a rarity to a hex text color. Any rarity outside these five cases leaves hex at its
    /// initial value.
    /// </summary>
    public static string GetRarityColor(Rarity rarity)
    {
        string hex = "";
        switch (rarity)
        {
            case Rarity.Common:
                hex = General.Colors.Colors.GetHexCode(Color.white);
                break;
            case Rarity.Blue:
                hex = General.Colors.Colors.GetHexCode(General.Colors.Colors.Blue);
                break;
            case Rarity.Purple:
                hex = General.Colors.Colors.GetHexCode(General.Colors.Colors.Purple);
                break;
            case Rarity.Gold:
                hex = General.Colors.Colors.GetHexCode(General.Colors.Colors.Orange);
                break;
            case Rarity.Gold10:
                hex = General.Colors.Colors.GetHexCode(General.Colors.Colors.Red);
                break;
        }

        return hex;
    }

    /// <summary>
    /// Camera movement is off for the whole loot sequence and turned back on after the last entry.
    /// The null-conditional calls skip this when there is no visualizer.
    /// </summary>
    public IEnumerator Loot(List<LootItem> loot)
    {
        UTVisualizer?.ToggleCameraMovement(false);
        foreach (var item in loot) 
        {
            // Waits one frame before each entry, so the next screen opens on a new frame after the
            // previous one finished.
            yield return null;
            if (item is Item)
            {
                // The entry's name is looked up again in the design data, and the screen receives
                // the data card's object, not the loot entry itself.
                ItemDataCard itemDataCard = SessionController.GameDesignCard.GetDataCard(item.Name) as ItemDataCard;
                ItemLootingUI.Initialize(itemDataCard.DataObject as Item);
                // The loop stays here until this screen's HasLooted becomes true, so each looting
                // screen is handled before the next opens.
                yield return new WaitUntil(() => ItemLootingUI.HasLooted);
            }
            else if (item is Rune)
            {
                RuneDataCard runeDataCard = SessionController.GameDesignCard.GetDataCard(item.Name) as RuneDataCard;
                RuneLootingUI.Initialize(runeDataCard.DataObject as Rune);
                yield return new WaitUntil(() => RuneLootingUI.HasLooted);
            }
            else if (item is Gem)
            {
                GemDataCard gemDataCard = SessionController.GameDesignCard.GetDataCard(item.Name) as GemDataCard;
                GemLootingUI.Initialize(gemDataCard.DataObject as Gem);
                yield return new WaitUntil(() => GemLootingUI.HasLooted);
            }
            else if (item is Tome)
            {
                TomeDataCard tomeDataCard = SessionController.GameDesignCard.GetDataCard(item.Name) as TomeDataCard;
                TomeLootingUI.Initialize(tomeDataCard.DataObject as Tome);
                yield return new WaitUntil(() => TomeLootingUI.HasLooted);
            }
            else if (item is GoldLoot)
            {
                // Gold needs no screen: the amount is awarded directly and the loop moves on after
                // one frame. Entries of any type not checked here are skipped.
                SessionController.API.AwardGold((item as GoldLoot).Amount, true);
                yield return null;
            }
        }
        UTVisualizer?.ToggleCameraMovement(true);
    }
}
