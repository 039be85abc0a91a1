/*
 * Runs the camp scene. Start records the camp visit, plays music and lays out buildings from the
 * session's building list. It then waits for the tutorial, starts a delayed narration and random
 * dialogue, and loads the run level if the session is already complete. Clicks on buildings go
 * through SelectBuilding, which opens a quest dialogue, a panel, a vendor or the tribute loot, or
 * plays a bark. The encounter-finished event calls FinishEncounter, which rebuilds the buildings
 * through SetupBuildings. hasChangedLighting and selectedAtmosphere keep the randomly rolled
 * lighting and atmosphere the same across those rebuilds.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dorrador.DialogueSystem.DataContainers;
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign.Camp;

public class CampController : MonoBehaviour
{
    public SessionController SessionController;
    
    public VendorWorldMap Vendor;
    public CampNavigationController campNavigationController;
    public MenuSettings settingsController;
    public CampThroneRoom CampThroneRoom;
    /// <summary>
    /// Read from the session API on each access; the controller keeps no copy of the gold amount.
    /// </summary>
    public int PlayerGold => this.SessionController.API.GetGold();
    
    [Header("General")] 
    public CharacterScreen CharacterScreen;
    public QuestUI QuestUI;
    public RuneLootingUI RuneLootingUI;
    public GemLootingUI GemLootingUI;
    public ItemLootingUI ItemLootingUI;
    public CampNPC[] NPCs;
    public ExitCampInteractable ExitCampInteractable;
    public GameObject LeaveCampWindow;
    
    [Header("Dialogue Encounters")]
    public DialogueController DialogueController;
    public GameObject DialogueCanvas;
    /// <summary>
    /// Set by SelectBuilding when a building with a quest is chosen, then read and cleared by
    /// FinishEncounter. FinishEncounter uses it without a null check, so it must be set before the
    /// finish event arrives.
    /// </summary>
    public CampNPC CurrentQuestGiver;

    [Header("Sound")]
    public AudioClip CampMusic;
    public AudioClip LeaveCampSound;
    public AudioClip ClickSound;
    public AudioClip AmbientSoundNight;
    public AudioClip AmbientSoundDay;

    [Header("Other")]
    public Animator TransitionAnimator;
    public GameObject MirrorOfMemories;
    public AltarOfMysteries AltarOfMysteries;
    public DialogueContainer[] RandomCampDialogues;
    public DialogueContainer[] RandomBossDialogues;
    public GameObject GreycoatObject;
    public GameObject FrogKingMaceObject;
    public GameObject FrogKingObject;
    public TMPro.TextMeshProUGUI AvailableWisdomArtefactsText;
    public GameObject AvailableWisdomArtefactsObject;
    public TutorialVideoUI Tutorial;
    public Tooltip Tooltip;
    
    [Header("Camp Objects")]
    public GameObject SignObject;
    public GameObject TentObjects;
    public GameObject SeatObject;
    
    [Header("Lighting")]
    public GameObject LightingDay;
    public GameObject LightingNight;
    public GameObject[] Atmospheres;
    /// <summary>
    /// Becomes true the first time SetupBuildings reaches the lighting step. Later calls skip the
    /// random roll and re-enable the atmosphere already stored in selectedAtmosphere.
    /// </summary>
    private bool hasChangedLighting = false;
    private int selectedAtmosphere = 0;
    public AudioClip[] MusicCampHumblewood;
    private void OnEnable()
    {
        // These subscriptions are undone in ExitScene when a scene starts loading, not in
        // OnDisable.
        EventHandler.Instance.Subscribe<EventHandler.OnFinishEncounter>(FinishEncounter);
        SceneLoader.onSceneLoading += ExitScene;
    }

    private void ExitScene()
    {
        // ExitScene also removes itself from the loading hook, so one OnEnable leads to at most
        // one cleanup.
        SceneLoader.onSceneLoading -= ExitScene;

        EventHandler.Instance.Unsubscribe<EventHandler.OnFinishEncounter>(FinishEncounter);
    }

    /// <summary>
    /// Unity runs an IEnumerator Start as a coroutine, so the steps after the tutorial yield wait
    /// until that sequence finishes.
    /// </summary>
    private IEnumerator Start()
    {
        SceneLoader.Instance.SetLevel(Level.Camp);
        
        SessionController.API.VisitCamp();

        this.QuestUI.Initialize();
        
        LeaveCampWindow.SetActive(false);

        if (SessionController.DlcHumblewoodIsActive && SoundController.Instance.optionsData.HumblewoodDLCContentActive)
        {
            // This track is used only when both the session DLC flag and the options flag are
            // true. Random.Range with ints excludes the upper bound, so with 3 clips the index is
            // 0, 1 or 2.
            SoundController.Instance.PlayMusic(MusicCampHumblewood[UnityEngine.Random.Range(0, MusicCampHumblewood.Length)], 1.5f);
        }
        else
        {
            SoundController.Instance.PlayMusic(CampMusic, 1.5f);
        }
        SoundController.Instance.NarrationController.ResetNarrationAmount();
        SetupBuildings(SessionController.API.AllBuildings);
        yield return StartCoroutine(Tutorial.TutorialSequence());
        // This coroutine is started but not awaited, so the wisdom hint and the completion check
        // below run at once, before its half-second delay ends.
        StartCoroutine(StartDialogueDelay());

        ShowAvailableWisdomArtefacts();

        // A session that is already complete on entering camp closes the quest log and goes
        // straight to the run level. FinishEncounter repeats the same check.
        if (SessionController.CurrentSession.IsComplete)
        {
            CharacterUI.Instance.QuestUI.ToggleQuestLog(false);
            SceneLoader.Instance?.LoadLevel(Level.Run);
        }
    }

    /// <summary>
    /// The artefact hint needs more than one artefact: 1 artefact shows nothing for artefacts, 2
    /// shows it. The upgrade hint needs at least one upgrade. When both apply, the two lines are
    /// joined with a newline. When neither applies, the text object is not activated here.
    /// </summary>
    private void ShowAvailableWisdomArtefacts()
    {
        var textDescription = "";

        if (this.SessionController.API.GetArtefacts() > 1 && this.SessionController.API.GetUpgrades() > 0)
        {
             textDescription = "<color=green>" + LocalizationHandler.Localize("upgradesAvailable")
                                                                            + "\n" +
                                                                            LocalizationHandler.Localize("artefactsAvailable") + "</color >";

            AvailableWisdomArtefactsText.text = textDescription;
            AvailableWisdomArtefactsObject.SetActive(true);
            return;
        }

        if (this.SessionController.API.GetArtefacts() > 1)
        {
            textDescription = "<color=green>" + LocalizationHandler.Localize("artefactsAvailable") + "</color >";
            AvailableWisdomArtefactsText.text = textDescription;
            AvailableWisdomArtefactsObject.SetActive(true);

            return;
        }

        if (this.SessionController.API.GetUpgrades() > 0)
        {
            textDescription = "<color=green>" + LocalizationHandler.Localize("upgradesAvailable") + "</color >";
            AvailableWisdomArtefactsText.text = textDescription;
            AvailableWisdomArtefactsObject.SetActive(true);
        }
    }

    /// <summary>
    /// The half-second wait comes before narration starts. In non-campaign sessions one random
    /// dialogue is then opened.
    /// </summary>
    private IEnumerator StartDialogueDelay()
    {
        yield return new WaitForSeconds(0.5f);
        
        //Start narration here
        StartCoroutine(SoundController.Instance.NarrationController.PlayNarration(BuildCorrectNarrationList(), 0f));

        if (SessionController.isCampaign) 
            yield break;
        
        // A camp dialogue is always rolled first. When a boss can be fought, that pick is replaced
        // by a roll from the boss array.
        var selectedDialogue = RandomCampDialogues[UnityEngine.Random.Range(0, RandomCampDialogues.Length)];
        if (SessionController.API.CanFightBoss())
        {
            selectedDialogue = RandomBossDialogues[UnityEngine.Random.Range(0, RandomBossDialogues.Length)];
        }
        
        // A null entry in the chosen array skips the dialogue and only logs a warning.
        if (selectedDialogue == null)
        {
            Debug.LogWarning("[Adventure] No dialogue or event found for random boss. Not opening Dialogue.");
            yield break;
        }
        
        DialogueCanvas.SetActive(true);
        DialogueController.SetupDialogue(selectedDialogue);
    }

    /// <summary>
    /// The intro category always comes first. After it, each unlocked NPC whose BuildingName
    /// matches one of the five names adds its category, in NPCs array order. Locked or unmatched
    /// NPCs add nothing, and two matching NPCs with the same name add the same category twice.
    /// </summary>
    private List<VoiceOverCategory> BuildCorrectNarrationList()
    {
        var newList = new List<VoiceOverCategory>();
        newList.Add(VoiceOverCategory.TownIntro_MAI);
        foreach (var npc in NPCs)
        {
            if (npc.unlocked && npc.BuildingName == "Baldur")
            {
                newList.Add(VoiceOverCategory.TownQuestGiver_Baldur);
            }
            else if (npc.unlocked && npc.BuildingName == "Lynn") 
            {
                newList.Add(VoiceOverCategory.TownQuestGiver_Lynn);
            }
            else if (npc.unlocked && npc.BuildingName == "Mo'Gara") 
            {
                newList.Add(VoiceOverCategory.TownQuestGiver_MOGara);
            }
            else if (npc.unlocked && npc.BuildingName == "Mortimer") 
            {
                newList.Add(VoiceOverCategory.TownQuestGiver_Mortimer);
            }
            else if (npc.unlocked && npc.BuildingName == "Greycoat") 
            {
                newList.Add(VoiceOverCategory.TownQuestGiver_Greycoat);
            }
        }
        return newList;
    }


    /// <summary>
    /// Runs on Start and again after every finished encounter. It first resets the throne room and
    /// turns off every atmosphere so each rebuild starts from the same state.
    /// </summary>
    private void SetupBuildings(List<Building> buildings)
    {
        CampThroneRoom.DisableThroneRoom();

        Atmospheres.ToList().ForEach(x => x.SetActive(false));
        
        foreach (var buildingDesign in buildings)
        {
            // A design is matched to an active CampNPC whose BuildingId equals the design's
            // DisplayName. Designs with no active match are skipped.
            var building = NPCs.FirstOrDefault(x => x.BuildingId == buildingDesign.DisplayName && x.gameObject.activeSelf);

            if (building == null)
            {
                continue;
            }

            building.CampController = this;
            building.SetupBuilding(buildingDesign);
            
            // The chest is hidden if the party already looted it or the camp's tribute list is
            // null or empty. The || order ensures the null test runs before Count is read.
            if (building.BuildingName == "Tribute Chest" &&
                (SessionController.API.ActiveParty.HasLootedTribute ||
                 SessionController.API.Camp.TributeChest == null ||
                 SessionController.API.Camp.TributeChest.Count == 0))
            {
                building.HideBuilding();
            }
        }

        // Set before the early return below, so leavability is updated on every path.
        ExitCampInteractable.SetCampLeavable(CanLeaveCamp());

        // In this chapter the three objects are hidden, each only if assigned. In all other cases
        // only the Greycoat object is shown.
        if (SessionController.isCampaign && SessionController.API.Campaign.ActiveChapter.DisplayName == "Chapter IV: Vengeance")
        {
            if (GreycoatObject)
            {
                GreycoatObject.SetActive(false);
            }
            
            if (FrogKingObject)
            {
                FrogKingObject.SetActive(false);
            }

            if (FrogKingMaceObject)
            {
                FrogKingMaceObject.SetActive(false);
            }
        }
        else
        {
            GreycoatObject.SetActive(true);
        }

        if (SessionController.isCampaign && SessionController.API.ActiveQuest != null)
        {
            // For these three campaign quests the throne room takes over and the method returns.
            // That skips the lighting roll and leaves every atmosphere switched off.
            if (SessionController.API.ActiveQuest.DisplayName == "Unpleasant Reunion" ||
                SessionController.API.ActiveQuest.DisplayName == "Reinforcements" ||
                SessionController.API.ActiveQuest.DisplayName == "Vengeance")
            {
                CampThroneRoom.ExitCampInteractable.SetCampLeavable(CanLeaveCamp());
                CampThroneRoom.SetupThroneRoom();
                return;
            }
        }

        if (!hasChangedLighting)
        {
            hasChangedLighting = true;
            // The int range 0..2 yields 0 or 1, so day and night are equally likely.
            int rand = UnityEngine.Random.Range(0, 2);
            if (rand == 0)
            {
                LightingNight.SetActive(false);
                SoundController.Instance.PlayAmbience(AmbientSoundDay, 2f);
                LightingDay.SetActive(true);
            }
            else
            {
                LightingNight.SetActive(true);
                SoundController.Instance.PlayAmbience(AmbientSoundNight, 2f);
                LightingDay.SetActive(false);
            }

            selectedAtmosphere = UnityEngine.Random.Range(0, Atmospheres.Length);
        }

        // Turns the stored atmosphere back on after all of them were switched off at the top of
        // the method.
        Atmospheres[selectedAtmosphere].SetActive(true);
    }

    public bool CanLeaveCamp()
    {
        // Leaving is allowed when there is no current quest, or when the current quest names a
        // region.
        return SessionController.CurrentQuest == null || !string.IsNullOrEmpty(SessionController.CurrentQuest.RegionName);
    }

    /// <summary>
    /// Exactly one branch runs, in this order. A building with a quest opens its dialogue even if
    /// it is also the forge, the wall, the chest or a vendor.
    /// </summary>
    public void SelectBuilding(CampNPC building)
    {
        if (SoundController.Instance)
        {
            SoundController.Instance.PlayEffect(ClickSound, 1f);
        }
            
        if (building.HasQuest)
        {
            CurrentQuestGiver = building;
            // The session's current encounter is selected before the dialogue opens, so that
            // FinishEncounter later completes that same encounter.
            SessionController.SelectEncounter(SessionController.API.CurrentEncounter);

            DialogueCanvas.SetActive(true);
            DialogueController.SetupDialogue(building.EventEncounter);
        }
        else if (building.BuildingName == "Arcane Forge")
        {
            AltarOfMysteries.Open();
            if (this.SessionController.UsesController)
            {
                campNavigationController.controllerSuportButtonHolder.SetActive(false);
            }
        }
        else if (building.BuildingName == "Wall of Wisdom")
        {
            MirrorOfMemories.SetActive(true);
            if (this.SessionController.UsesController)
            {
                campNavigationController.controllerSuportButtonHolder.SetActive(false);
            }
        }
        else if (building.BuildingName == "Tribute Chest")
        {
            // The chest is made non-interactable before looting starts. The looted flag is saved
            // before the chest is hidden, so SetupBuildings keeps it hidden after a reload.
            building.Interactable = false;
            StartCoroutine(CharacterUI.Instance.Loot(SessionController.API.Camp.TributeChest));
            SessionController.API.ActiveParty.HasLootedTribute = true;
            SessionController.SaveSession();
            building.HideBuilding();
        }
        else if (building.Building.HasVendor)
        {
            Vendor.SetupVendor(building.Building.Vendor);
            if (this.SessionController.UsesController)
            {
                campNavigationController.controllerSuportButtonHolder.SetActive(false);
            }
        }
        else
        {
            building.PlayBark();
        }
    }

    /// <summary>
    /// The API and the session complete the encounter, then the quest giver is notified and
    /// cleared. The quest UI is refreshed and buildings are rebuilt so their states update, and
    /// only then is session completion checked.
    /// </summary>
    private void FinishEncounter()
    {
        SessionController.API.CompleteCampEncounter();
        SessionController.CompleteCurrentEncounter();
        CurrentQuestGiver.CompleteEncounter();
        CurrentQuestGiver = null;
        CharacterUI.Instance?.QuestUI?.Initialize();
        SetupBuildings(SessionController.API.AllBuildings);

        if (SessionController.CurrentSession.IsComplete)
        {
            CharacterUI.Instance.QuestUI.ToggleQuestLog(false);
            SceneLoader.Instance?.LoadLevel(Level.Run);
        }
    }

    public void ConfirmLeaveCampButton()
    {
        SoundController.Instance.PlayEffect(ClickSound, 1f);
        SoundController.Instance.PlayEffect(LeaveCampSound, 1f);
        // The world map load is requested before the confirmation window is hidden.
        SceneLoader.Instance.LoadLevel(Level.WorldMap);
        LeaveCampWindow.SetActive(false);
    }

    public void CancelLeaveCamp()
    {
        SoundController.Instance.PlayEffect(ClickSound, 1f);
        LeaveCampWindow.SetActive(false);
    }
    
    public void CloseAllUIWindows()
    {
        CloseWindowsNoActionMap();
    }

    public void CloseWindowsNoActionMap()
    {
        CharacterScreen.CloseCharacterScreen();
        Vendor.CloseVendorScreen();
        RuneLootingUI.CloseScreen();
        GemLootingUI.CloseScreen();
        ItemLootingUI.CloseScreen();
        LeaveCampWindow.SetActive(false);
    }
}
