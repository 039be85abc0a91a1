/*
 * Drives one camp NPC or building. The first SetupBuilding call binds the game-design building and
 * decides visibility, collider, quest marker, indicator and hero skin; later calls only refresh
 * the quest state. Once visible with movement targets, the NPC wanders between them through the
 * WalkAround and MoveToTarget coroutines, facing each target via TurnCharacterToTile. Mouse,
 * pointer and controller-selection events funnel into shared OnEnter, OnExit and OnClick handlers,
 * which check Interactable before highlighting or passing the NPC to the CampController. PlayBark
 * animates, plays a voice line and shows a localized bark in a speech bubble for a fixed time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CampNPC : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    #region References

    /// <summary>
    /// Key passed to the localization handler when GetBark looks up bark text.
    /// </summary>
    public string BuildingId;
    /// <summary>
    /// When UnlockID is non-empty, SetupBuilding makes the NPC usable only if the campaign reports
    /// this id together with UnlockChoice as unlocked. An empty UnlockID skips that check.
    /// </summary>
    public string UnlockID;
    public string UnlockChoice;
    /// <summary>
    /// Gates hover highlighting, and together with Building.Unlocked it also gates clicks and
    /// controller selection. It is set by SetupBuilding, UnlockBuilding and HideBuilding.
    /// </summary>
    public bool Interactable;

    public bool HasQuest;
    public GameObject ActiveMarker;

    public GameObject HighlightImage;
    public AudioClip HoverSound;

    /// <summary>
    /// Handle of the running bark coroutine, kept so a new bark can stop the previous one before
    /// that one hides the bubble.
    /// </summary>
    private Coroutine BarkRoutine;
    /// <summary>
    /// Text of the previous bark, used by GetBark to redraw once when the same line comes up again.
    /// </summary>
    private string lastBark;
    /// <summary>
    /// Seconds the speech bubble stays visible.
    /// </summary>
    private float barkTimer = 2f;
    public AudioClip InteractSound;

    public EventEncounterDataCard EventEncounter;
    public TextMeshProUGUI InteractableName;

    public GameObject SpeechBubble;
    public TextMeshProUGUI SpeechText;

    /// <summary>
    /// Assigned only on the first SetupBuilding call. The display-name, description, bark, click
    /// and localization members all read it, so they need that setup to have run.
    /// </summary>
    public UntamedTactics.Overworld.Domain.GameDesign.Camp.Building Building
    {
        get;
        private set;
    }

    public GameObject VisualObject;
    public GameObject CharacterObject;
    public Animator Animator;

    public CampController CampController
    {
        get;
        set;
    }

    public string BuildingName
    {
        get { return Building.DisplayName; }
    }

    public string BuildingDescription
    {
        get { return Building.ValueOf<string>("Description"); }
    }

    /// <summary>
    /// Marks that SetupBuilding has done its one-time binding. After that, calls only refresh the
    /// quest state.
    /// </summary>
    public bool unlocked = false;

    private bool isWalking;
    /// <summary>
    /// Points the NPC wanders between; with an empty list no wandering starts.
    /// </summary>
    public List<GameObject> MovementTargets;
    /// <summary>
    /// Divides the base 0.9-second walk: a value of 2 makes each leg take 0.45 seconds, and 0.5
    /// makes it take 1.8 seconds.
    /// </summary>
    public float MovementModifier;

    public GameObject ActiveIndicator;

    /// <summary>
    /// One visual per hero kit, in the same order as the hero data card's kit list.
    /// </summary>
    public GameObject[] Skins;

    #endregion

    [Header("controller support")]
    [Tooltip("The highter the number the later it will be in the navigation order")]
    public int navigationPriority = 0;
    /// <summary>
    /// Receives this NPC when controller selection lands on it, or null when selection leaves or
    /// lands on an unusable NPC.
    /// </summary>
    [SerializeField] private CampNavigationController campNavigationController;

    private void OnDisable()
    {
        // Unsubscribe from event to prevent errors after closing game
        LocalizationManager.OnUpdateLocalization -= UpdateLocalisation;
    }

    #region Movement

    /// <summary>
    /// Loops for the life of the coroutine: it walks to a randomly picked target, then idles for a
    /// random 1 to 4 seconds before picking again. The same target can be picked twice in a row.
    /// </summary>
    private IEnumerator WalkAround()
    {
        while (true)
        {
            var randomizedWait = Random.Range(1f, 4f);
            yield return MoveToTarget(MovementTargets[Random.Range(0, MovementTargets.Count)].transform);

            yield return new WaitForSeconds(randomizedWait);
        }
    }

    private IEnumerator MoveToTarget(Transform target)
    {
        // A target at the same world x is skipped outright, so no turn or walk animation plays for
        // it.
        if (target.position.x == this.transform.position.x) yield break;

        TurnCharacterToTile(target);

        var movementDuration = .9f;
        // Elapsed time starts at one frame's delta rather than zero, so the first frame already
        // moves slightly.
        var totalTime = Time.deltaTime;

        var originalPos = transform.localPosition;

        Animator.SetBool("IsWalking", true);
        while (totalTime < movementDuration / MovementModifier)
        {
            // Fraction of the walk completed, clamped to 1. With MovementModifier 1 and 0.45
            // seconds elapsed it is 0.45 / 0.9 = 0.5, halfway.
            var done = Mathf.Min(totalTime / (movementDuration / MovementModifier), 1f);
            this.transform.localPosition = Vector3.Lerp(originalPos, target.localPosition, done);

            totalTime += Time.deltaTime;

            yield return null;
        }

        // Snaps exactly onto the target, because the loop exits before the fraction reaches 1.
        transform.localPosition = target.localPosition;
        Animator.SetBool("IsWalking", false);
    }

    /// <summary>
    /// Faces the model right (local Y rotation 180) or left (0) depending on where the target lies
    /// in x and z relative to this NPC. A target with both x and z equal matches no branch and
    /// leaves the facing unchanged.
    /// </summary>
    public void TurnCharacterToTile(Transform targetTile)
    {
        if (CharacterObject == null) return;
        var right = new Vector3(0, 180f, 0);
        var left = new Vector3(0, 0, 0);
        if ((targetTile.position.x) > this.transform.position.x && targetTile.position.z > this.transform.position.z)
        {
            CharacterObject.transform.localEulerAngles = right;
        }
        else if ((targetTile.position.x) == this.transform.position.x && targetTile.position.z > this.transform.position.z)
        {
            CharacterObject.transform.localEulerAngles = right;
        }
        else if ((targetTile.position.x) > this.transform.position.x && targetTile.position.z == this.transform.position.z)
        {
            CharacterObject.transform.localEulerAngles = left;
        }
        else if ((targetTile.position.x) < this.transform.position.x && targetTile.position.z < this.transform.position.z)
        {
            CharacterObject.transform.localEulerAngles = left;

        }
        else if ((targetTile.position.x) == this.transform.position.x && targetTile.position.z < this.transform.position.z)
        {
            CharacterObject.transform.localEulerAngles = left;

        }
        else if ((targetTile.position.x) < this.transform.position.x && targetTile.position.z == this.transform.position.z)
        {
            CharacterObject.transform.localEulerAngles = right;

        }
        else if ((targetTile.position.x) < this.transform.position.x && targetTile.position.z > this.transform.position.z)
        {
            CharacterObject.transform.localEulerAngles = right;
        }
        else if ((targetTile.position.x) > this.transform.position.x && targetTile.position.z < this.transform.position.z)
        {
            CharacterObject.transform.localEulerAngles = left;

        }

    }
    #endregion

    #region Building

    /// <summary>
    /// Runs in two modes keyed on unlocked. The first call binds the building, sets the name,
    /// marker, visibility, indicators, achievements, skin and wandering, and subscribes to language
    /// changes. Any later call only re-checks whether the current quest points at this building.
    /// </summary>
    public void SetupBuilding(UntamedTactics.Overworld.Domain.GameDesign.Camp.Building building)
    {
        if (unlocked)
        {
            var currentQuest = CampController.SessionController.CurrentQuest;

            // Unlike the first-time branch below, this refresh also requires the quest to be
            // incomplete, so a finished quest clears the marker.
            if (currentQuest != null && !currentQuest.IsComplete && currentQuest.BuildingName == building.Name)
            {
                // Forces the building unlocked, which OnClick requires before the NPC can be
                // selected.
                building.Unlocked = true;
                HasQuest = true;
                SetQuestMarker(true);

                EventEncounter = CampController.SessionController.GetDataCard(currentQuest.EncounterName) as EventEncounterDataCard;
            }
            else
            {
                SetQuestMarker(false);
            }

            // Returns early so the one-time visual, skin, coroutine and subscription setup is not
            // repeated.
            return;
        }

        unlocked = true;
        if (ActiveIndicator != null)
        {
            ActiveIndicator.SetActive(false);
        }

        // Starts hidden and unclickable; the unlock check below turns both back on only when
        // allowed.
        VisualObject.SetActive(false);
        GetComponent<BoxCollider>().enabled = false;

        Building = building;

        InteractableName.text = CampController.SessionController.GetDataCard(building.Name).LocalizedDisplayName;

        var quest = CampController.SessionController.CurrentQuest;
        if (quest != null && quest.BuildingName == building.Name)
        {
            building.Unlocked = true;
            HasQuest = true;
            SetQuestMarker(true);
            EventEncounter = CampController.SessionController.GetDataCard(quest.EncounterName) as EventEncounterDataCard;
        }
        else
        {
            SetQuestMarker(false);
        }

        // Defaults to true, so NPCs without an UnlockID depend only on building.Unlocked.
        var choiceUnlocked = true;
        if (UnlockID != "")
        {
            choiceUnlocked = CampController.SessionController.Account.Campaign.IsChoiceUnlocked(UnlockID, UnlockChoice);
        }

        // Both the building flag (possibly forced by the quest above) and the campaign choice must
        // hold for the NPC to become visible and clickable.
        if (building.Unlocked && choiceUnlocked)
        {
            Interactable = true;
            GetComponent<BoxCollider>().enabled = true;
            // Adding to indicate an artefact is avaliable 
            if (BuildingName == "Arcane Forge" && CampController.SessionController.API.GetArtefacts() > 1)
            {
                ActiveIndicator.SetActive(true);
            }
            else if (BuildingName == "Wall of Wisdom" && CampController.SessionController.API.GetUpgrades() > 0)
            {
                ActiveIndicator.SetActive(true);
            }
            if (BuildingName == "Runesmith Lorraine")
            {
                SessionController.AchievementsController.ProgressAchievement(UntamedTactics.Overworld.Domain.Other.Achievement.AchievementType.RunesmithLorraine, 1);
            }
            else if (BuildingName == "Merchant Dorian")
            {
                SessionController.AchievementsController.ProgressAchievement(UntamedTactics.Overworld.Domain.Other.Achievement.AchievementType.MerchantDorian, 1);
            }
            //Should be a reliable way to check that the npc is a hero, which would mean we should set its skin
            else if (CampController.SessionController.CurrentSession.Party.Heroes.Exists(h => h.DisplayName == BuildingName))
            {
                // Hides every skin first so that exactly the one picked below stays active.
                if (Skins.Count() > 0)
                {
                    Skins.ToList().ForEach(x => x.SetActive(false));
                }

                var hero = CampController.SessionController.CurrentSession.Party.Heroes.First(h => h.DisplayName == BuildingName);

                var heroDataCard = CampController.SessionController.GameDesignCard.GetDataCard(hero.Name) as HeroDataCard;

                // Picks the skin at the position of the hero's current kit in the data card's kit
                // list; a hero on the second listed kit shows Skins[1]. A kit that is not found
                // gives -1 and falls back to Skins[0].
                var index = heroDataCard.HeroKits.FindIndex(h => h.Name == hero.HeroKit);
                if (index >= 0 && index < heroDataCard.HeroKits.Count())
                {
                    Skins[index].SetActive(true);
                    CharacterObject = Skins[index];
                    Animator = Skins[index].GetComponent<ObjectVisualHandler>().CharacterAnimator;
                }
                else
                {
                    CharacterObject = Skins[0];
                    Skins[0].SetActive(true);
                    Animator = Skins[0].GetComponent<ObjectVisualHandler>().CharacterAnimator;
                }
            }

            VisualObject.SetActive(true);
        }
        else
        {
            GetComponent<BoxCollider>().enabled = false;
            VisualObject.SetActive(false);
        }

        // Wandering starts only when the NPC ended up visible and has somewhere to go.
        if (VisualObject.activeSelf && MovementTargets.Count > 0)
        {
            StartCoroutine(WalkAround());
        }

        // Subscribe on event that gets trigger every time user changes language
        LocalizationManager.OnUpdateLocalization += UpdateLocalisation;
    }

    // Recalled every time when user changes language
    private void UpdateLocalisation()
    {
        // If CampController is null, the whole chain yields null and the name text is cleared
        // instead of throwing.
        InteractableName.text = CampController?.SessionController.GetDataCard(Building.Name).LocalizedDisplayName;
    }

    /// <summary>
    /// Clears the quest marker, flag and encounter card. Building.Unlocked keeps its value, so the
    /// NPC stays clickable.
    /// </summary>
    public void CompleteEncounter()
    {
        SetQuestMarker(false);
        HasQuest = false;

        EventEncounter = null;
    }

    /// <summary>
    /// The marker is optional; a missing one is skipped.
    /// </summary>
    private void SetQuestMarker(bool status)
    {
        if (ActiveMarker)
        {
            ActiveMarker.SetActive(status);
        }
    }

    public void UnlockBuilding()
    {
        Interactable = true;
    }

    private void HoverBuilding()
    {
        HighlightImage.SetActive(true);
        InteractableName.gameObject.SetActive(true);
    }

    private void UnhoverBuilding()
    {
        HighlightImage.SetActive(false);
        InteractableName.gameObject.SetActive(false);
    }

    public void HideBuilding()
    {
        Interactable = false;
        VisualObject.SetActive(false);
        GetComponent<BoxCollider>().enabled = false;
    }

    /// <summary>
    /// Triggers the attack animation only while the base layer's current clip is named Idle. It
    /// then plays the voice line and, if the building has barks, restarts the bark bubble.
    /// </summary>
    public void PlayBark()
    {
        if (Animator != null && Animator.GetCurrentAnimatorClipInfo(0) != null &&
            Animator.GetCurrentAnimatorClipInfo(0).Count() >= 1 &&
            Animator.GetCurrentAnimatorClipInfo(0)[0].clip.name == "Idle")
        {
            Animator.SetTrigger("Attack");
        }

        if (InteractSound)
        {
            SoundController.Instance.PlayVoiceTrack(InteractSound, 0.75f);
        }

        if (Building.Barks.Count == 0)
        {
            return;
        }

        // Stopping the earlier bark keeps its pending hide from closing the new bubble early.
        if (BarkRoutine != null)
        {
            StopCoroutine(BarkRoutine);
        }

        BarkRoutine = StartCoroutine(Bark());
    }

    private IEnumerator Bark()
    {
        SpeechText.text = GetBark();

        SpeechBubble.SetActive(true);
        yield return new WaitForSeconds(barkTimer);
        SpeechBubble.SetActive(false);
    }

    /// <summary>
    /// Returns an empty string when there are no barks and the only bark when there is one;
    /// otherwise it returns a random bark. If that pick localizes to the previous text it redraws
    /// once, which can still land on the same bark. Null text is stored and returned as an empty
    /// string.
    /// </summary>
    public string GetBark()
    {
        if (Building.Barks.Count == 0)
        {
            return "";
        }

        if (Building.Barks.Count == 1)
        {
            return LocalizationHandler.Instance.GetBuildingBarksText(BuildingId, 0, Building.Barks[0]);
        }

        var id = UnityEngine.Random.Range(0, Building.Barks.Count);
        var text = LocalizationHandler.Instance.GetBuildingBarksText(BuildingId, id, Building.Barks[id]);
        if (text == lastBark)
        {
            id = UnityEngine.Random.Range(0, Building.Barks.Count);
            text = LocalizationHandler.Instance.GetBuildingBarksText(BuildingId, id, Building.Barks[id]);
        }

        lastBark = text;
        if (lastBark == null)
        {
            lastBark = "";
        }

        return lastBark;
    }

    #endregion

    #region Mouse

    public void OnPointerClick(PointerEventData eventData)
    {
        OnClick();
    }

    /// <summary>
    /// Collider clicks that land while the pointer is over UI are dropped, so clicking a menu above
    /// the NPC does not also select it.
    /// </summary>
    public void OnMouseDown()
    {
        if (EventSystem.current.IsPointerOverGameObject())
        {
            return;
        }

        OnClick();
    }

    /// <summary>
    /// Selection needs both the NPC's Interactable flag and the building's own unlocked flag.
    /// </summary>
    private void OnClick()
    {
        if (Interactable && Building.Unlocked)
        {
            CampController.SelectBuilding(this);
        }
    }

    #endregion

    #region Hover

    public void OnPointerEnter(PointerEventData eventData)
    {
        OnEnter();
    }
    
    /// <summary>
    /// Acts only while a controller is active. It highlights like a hover and hands this NPC to
    /// navigation when usable, or null otherwise, so navigation never targets a locked building.
    /// </summary>
    public void OnSelect()
    {
        if (PersistentInputManager.IsControllerActive)
        {
            OnEnter();
            if (Interactable && Building.Unlocked)
            {
                campNavigationController.CampNPCSelected(this);
            }
            else
            {
                campNavigationController.CampNPCSelected(null);
            }
        }
    }

    public void OnMouseEnter()
    {
        if (EventSystem.current.IsPointerOverGameObject())
        {
            return;
        }

        OnEnter();
    }

    private void OnEnter()
    {
        if (Interactable)
        {
            HoverBuilding();
            SoundController.Instance?.PlayEffect(HoverSound, 0.1f);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        OnExit();
    }

    public void OnMouseExit()
    {
        OnExit();
    }
    
    /// <summary>
    /// Clears the navigation selection without checking whether a controller is active, unlike
    /// OnSelect.
    /// </summary>
    public void OnDeselect()
    {
        OnExit();
        campNavigationController.CampNPCSelected(null);
    }

    private void OnExit()
    {
        if (Interactable)
        {
            UnhoverBuilding();
        }
    }

    #endregion
}
