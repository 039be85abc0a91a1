/*
 * Drives one region on the world map. It reacts to pointer and controller hover, select and click
 * while interactable and no region is selected, and it runs a callback supplied by
 * EnableForSelection. After SetRegion, DrawEncounters places one encounter visual on each
 * RegionPoints anchor named by the region data, then joins follow-up encounters with random curved
 * lines. HighlightEncounters enables chosen encounters and rebuilds controller navigation between
 * them. SelectRegion locks the region and starts its music, ambience and narration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nest.Core.Domain.Data;
using Nest.Core.Util.Math;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UntamedTactics.Overworld.Domain.GameDesign.Region;
using Random = Nest.Core.Util.RNG;

public class RegionVisual : MonoBehaviour, IPointerEnterHandler, IDeselectHandler, IPointerExitHandler, IPointerClickHandler, ISelectHandler
{
    public UntamedTactics.Overworld.Domain.GameDesign.Region.Region Region { get; private set; }

    public bool Enabled { get; private set; }

    public GameObject                   EncounterVisualPrefab;

    /// <summary>
    /// Keyed by encounter location; when two encounters share a location, only the first visual is
    /// kept here.
    /// </summary>
    private IDictionary<string, EncounterMapVisual> encounters
                                        = new Dictionary<string, EncounterMapVisual>();

    public MapController                MapController;
    public RegionPoints                 RegionPoints;
    public Camera                       Camera;

    public GameObject                   QuestMarker;
    public GameObject                   Visual;
    public GameObject                   Normal;

    // High Light States
    public GameObject                   Highlight;

    public Color32                      QuestColor;
    public Color32                      SidequestColor;

    public string                       RegionId;

    public RegionDataCard               regionDataCard;

    public BossEncounterMapVisual       BossEncounterObject;

    public GameObject                   RegionInfoObject;
    public TMPro.TextMeshProUGUI        RegionInfoTitle;
    public TMPro.TextMeshProUGUI        RegionInfoText;
    private bool                        interactable        = true;

    public GameObject                   PathVisualPrefab;

    public GameObject                   Points;

    public Sprite                       MainQuestSprite;
    public Sprite                       SideQuestSprite;

    public GameObject                   RewardWisdomObject;
    public GameObject                   RewardArtefactObject;

    [Header("Sound")]
    public AudioClip                    SoundRegionAmbience;
    public AudioClip                    SoundHover;
    public AudioClip                    SoundClick;

    private Action                      OnClickCallback;

    [Header("Controller Support")]
    [Tooltip("the higher the number, the more to the right this region is")]
    public int                          priorityOrder;
    public Button                       button;

    /// <summary>
    /// Returns the inspector RegionId, which SelectRegion matches against fixed names to pick
    /// narration.
    /// </summary>
    public string RegionName => RegionId;
    public string RegionDescription => Region.ValueOf<string>("Description");

    /// <summary>
    /// A null region is ignored and leaves the previous region and Enabled state in place. The
    /// wisdom reward stays hidden once all wisdom upgrades are unlocked.
    /// </summary>
    public void SetRegion(UntamedTactics.Overworld.Domain.GameDesign.Region.Region region)
    {
        if (region == null)
        {
            return;
        }

        RewardArtefactObject.SetActive(false);
        RewardWisdomObject.SetActive(!MapController.SessionController.Account.Progression.UnlockedAllWisdomUpgrades);

        Region  = region;
        Enabled = true;
    }



    private void DrawRegionEncounters(List<RegionEncounter> regionEncounters)
    {
        encounters.Clear();
        regionEncounters.ForEach(e =>
        {
            // Each encounter's Location must match an id created by RegionPoints.CreatePoints,
            // such as "Choke" or "P2.7".
            Transform parent = RegionPoints.GetLocation(e.Location);

            if(parent == null)
            {
                Debug.LogError($"[Map] Location {e.Location} is not setup.");
            }


            // A missing anchor is logged but still gets a visual, placed at the world origin with
            // no parent.
            EncounterMapVisual   go      = Instantiate(EncounterVisualPrefab, parent?.position ?? Vector3.zero, Quaternion.identity, parent).GetComponent<EncounterMapVisual>();
            go.MapController     = MapController;
            go.Setup(e);

            // Later visuals at a duplicate location are still created but are not tracked, so they
            // get no paths, navigation, refresh or disabling.
            if (!encounters.ContainsKey(e.Location))
            {
                encounters.Add(e.Location, go);
            }
        });
    }

    private void SetupNavigation()
    {
        if(MapController.SessionController.UsesController == false)
        {
            return;
        }

        // Enabled encounters are ordered left to right by map x, so stick directions follow screen
        // order.
        List<EncounterMapVisual> activeEncounterList = encounters.Select(x => x.Value).Where(x => x.enabled).ToList().OrderBy(o => o.GetMapXPosition()).ToList();

        if (activeEncounterList.Count() > 0)
        {
            // Builds an explicit chain: left and down go to the previous encounter, right and up
            // to the next. E.g. for A, B, C, B links left to A and right to C, while A has no left
            // neighbour and C has no right.
            for (int i = 0; i < activeEncounterList.Count; i++)
            {
                Navigation newNav       = new Navigation();
                newNav.mode             = Navigation.Mode.Explicit;

                if(i>0)
                {
                    newNav.selectOnLeft = activeEncounterList[i-1].selectable;
                    newNav.selectOnDown = activeEncounterList[i - 1].selectable;
                }
                if (i < activeEncounterList.Count-1)
                {
                    newNav.selectOnRight= activeEncounterList[i+1].selectable;
                    newNav.selectOnUp   = activeEncounterList[i + 1].selectable;
                }
                activeEncounterList[i].selectable.navigation = newNav;
            }
        }

        // The state is set even when no encounter is enabled.
        MapController.navigationController.currentState = WorldmapNavigationController.worldmapState.insideRegion;

    }

    public void SetFirstSellected()
    {
        var eventSystem = UnityEngine.EventSystems.EventSystem.current;

        eventSystem.SetSelectedGameObject(null);

        // Unlike SetupNavigation, this list is not sorted, so the first entry follows dictionary
        // order rather than map x.
        List<EncounterMapVisual> activeEncounterList = encounters.Select(x => x.Value).Where(x => x.enabled).ToList();

        if (activeEncounterList == null || activeEncounterList.Count() == 0)
            return;
        if( MapController.SessionController.UsesController)
        PersistentInputManager.SetFirstSelected(activeEncounterList[0].selectable.gameObject);

        activeEncounterList[0].OnSelect(null);
        activeEncounterList[0].OnHover();
        MapController.navigationController.currentSelected = activeEncounterList[0].gameObject;
    }

    private void DrawPaths()
    {
        // Needs DrawRegionEncounters to have filled encounters first; follow-ups without a tracked
        // visual get no line.
        foreach (var encounter in encounters.Values) 
        { 
            encounter.RegionEncounter.FollowupEncounters.ForEach(q =>
        {
            if (!encounters.ContainsKey(q)) return;

            var to = encounters[q];
            DrawLine(encounter, to);
            });
        }
    }

    /// <summary>
    /// Draws a random line between the two encounters, to do so it randomly places points between them and uses beziers to draw the line
    /// </summary>
    /// <param name="from">The encounter to draw the line from</param>
    /// <param name="to">The encounter to draw the line to</param>

    private void DrawLine(EncounterMapVisual from, EncounterMapVisual to)
    {
        var path   = Instantiate(PathVisualPrefab, from.transform);
        path.name = $"Link {@from.RegionEncounter.Location} to {to.RegionEncounter.Location}";
        var rectT  = path.GetComponent<RectTransform>();
        rectT.SetParent(@from.transform);
        // Placed as first sibling so the line is drawn before, and therefore behind, the
        // encounter's other UI children.
        rectT.SetAsFirstSibling();
        rectT.sizeDelta = Vector3.zero;
        rectT.localPosition = Vector3.zero;
        rectT.localScale = Vector3.one;

        var line   = path.GetComponent<UILineRenderer>();

        var points      = new List<Vector3>();
        var fromPos     =  from.transform.localPosition;
        // The end point is the offset between the two anchor points' local positions, and the
        // start is the encounter's own offset within its anchor.
        var toPos       = (to.transform.parent.localPosition - from.transform.parent.localPosition);

        var normalPoint     = toPos - fromPos;
        // Generates a random number of inner points, the max is purely so the "inner points" work in the for loop
        int numPoints       = Random.Range(4, 10);
        points.Add(fromPos);

        for (int i = 0; i < numPoints; i++)
        {
            // Integer division makes a tent shape peaking mid-path, e.g. numPoints 6 gives 0, 1,
            // 2, 3, 2, 1 for i = 0..5.
            var modifier    = (numPoints / 2) - Mathf.Abs((numPoints / 2) - i);
            // Each inner point is pushed sideways, perpendicular to the path, by a random amount
            // whose upper bound is min(modifier+1, 10)*10 (e.g. 10 at the ends, 40 at modifier 3)
            // and with a random sign.
            var point1      = Quaternion.Euler(0, 0, 90) * normalPoint.normalized * (Random.Range(5, (Mathf.Min(modifier + 1, 10) * 10))) * (Random.Range(0, 2) == 0 ? 1 : -1);
            // Inner points sit at (i+0.5)/numPoints of the way, e.g. 1/12 for i 0 with six points.
            var point2      = fromPos + (normalPoint * ((i + 0.5f) / numPoints)) + point1;

            points.Add(point2);
        }

        points.Add(toPos);

        var toVertices = Bezier.GetBezier3D(points, 15);

        // The curve is flattened to 2D by dropping z for the UI line renderer.
        line.Points     = toVertices.Select(p => new Vector2(p.x, p.y)).ToArray();
    }

    public void DrawEncounters()
    {
        // The order matters, because DrawPaths reads the encounters dictionary that this call
        // fills.
        DrawRegionEncounters(Region.RegionEncounters);
        DrawPaths();
        MapController.navigationController.currentState = WorldmapNavigationController.worldmapState.insideRegion;

    }

    public EncounterMapVisual GetEncounterByLocation(string location)
    {
        if (!encounters.ContainsKey(location)) return null;

        return encounters[location];
    }

    public void HighlightEncounters(List<RegionEncounter> re, Action<EncounterMapVisual> callback)
    {
        re.ForEach(q =>
        {
            // The indexer throws if an encounter's location has no tracked visual.
            encounters[q.Location].EnableForSelection(a =>
            {
                callback?.Invoke(a);
            });
        });
        
        // Navigation is rebuilt after enabling so it covers the encounters that are now enabled.
        SetupNavigation();
    }

    public void DisableRegion()
    {
        Enabled = false;

        interactable = false;

        RegionInfoObject.SetActive(false);
        Highlight.SetActive(false);
        QuestMarker.SetActive(false);
    }

    public void SelectRegion()
    {
        // Clearing interactable makes every hover, select and click handler return early from now
        // on.
        interactable = false;

        RegionInfoObject.SetActive(false);
        if (Normal != null)
        {
            Normal.SetActive(false);
        }

        QuestMarker.SetActive(false);

        SoundController.Instance.PlayMusic(regionDataCard.GetRegionMapEnvironment(false).BackgroundMusic, 1f);
        SoundController.Instance?.PlayAmbience(SoundRegionAmbience, 2f);

        // Only these four names start a narration; any other RegionId plays music and ambience
        // alone.
        switch (RegionName)
        {
            case "Stranglevine Ridge":
                StartCoroutine(
                    SoundController.Instance.NarrationController.PlayNarration(VoiceOverCategory.Region_Stranglevine_Ridge)
                );
                break;
            case "Murkfall":
                StartCoroutine(
                    SoundController.Instance.NarrationController.PlayNarration(VoiceOverCategory.Region_Murkfall)
                );
                break;
            case "Shattered Coast":
                StartCoroutine(
                    SoundController.Instance.NarrationController.PlayNarration(VoiceOverCategory.Region_Shattered_Coast)
                );
                break;
            case "New Gizmodan":
                StartCoroutine(
                    SoundController.Instance.NarrationController.PlayNarration(VoiceOverCategory.Region_New_Gizmodan)
                );
                break;
        }
    }

    private void HoverRegion()
    { 
        // Besides showing the highlight, this hands the region to MapController for its info
        // display and reports the localized name to the navigation controller.
        MapController.ShowRegionInfo(this);
        RegionInfoObject.SetActive(true);
        Highlight.SetActive(true);

        SoundController.Instance?.PlayEffect(SoundHover, 0.5f);
        MapController.navigationController.ShowCurrentSellected(regionDataCard.LocalizedDisplayName);
    }

    private void UnhoverRegion()
    {
        RegionInfoObject.SetActive(false);
        Highlight.SetActive(false);

        MapController.HideRegionInfo();
    }

    public void ResetRegion()
    {
        // Unhovering after clearing interactable hides the info panel and highlight directly,
        // since the handlers would now ignore the event.
        interactable = false;
        QuestMarker.SetActive(false);

        UnhoverRegion();
    }

    #region Event System Stuff
    public void OnPointerClick(PointerEventData eventData)
    {
        ButtonPressed();
    }
    #endregion

    public void ButtonPressed()
    {
        // Clicks are ignored while locked or once any region on the map is selected.
        if (!interactable || (MapController.RegionIsSelected))
        {
            return;
        }

        if(OnClickCallback != null)
        {
            OnClickCallback();
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Pointer hover also waits for loadingReady, while controller select and deselect do not
        // check it.
        if (!interactable || (MapController.RegionIsSelected) || !MapController.loadingReady)
        {
            return;
        }

        HoverRegion();
    }

    public void OnSelect(BaseEventData eventData)
    {
        if (!interactable || (MapController.RegionIsSelected))
        {
            return;
        }

        HoverRegion();    
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!interactable || (MapController.RegionIsSelected) || !MapController.loadingReady)
        {
            return;
        }

        UnhoverRegion();
    }

    public void OnDeselect(BaseEventData eventData)
    {
        if (!interactable || (MapController.RegionIsSelected))
        {
            return;
        }

        UnhoverRegion();
    }

    #region Encounter Stuff

    public void EnableForSelection(Action callback)
    {
        // Re-opens interaction and replaces any earlier click callback with this one.
        interactable    = true;
        QuestMarker.SetActive(true);

        this.OnClickCallback      = callback;
    }

    public void DisableEncounters()
    {
        foreach (var s in encounters.Values)
        {
            s.Disable();
        }
    }

    public void StartBossBattle()
    {
        MapController.StartBossBattle();
    }

    public void EnableBossBattle()
    {
        MapController.SelectedBossEncounter = BossEncounterObject;
        BossEncounterObject.gameObject.SetActive(true);

        // Hides the Points container when the boss encounter is shown.
        Points.SetActive(false); 
    }


    #endregion

    public enum HighlightType
    {
        QuestSelection, 
        Encounter,
        Reward
    }

    public void RefreshEncounters()
    {
        // Only tracked visuals are refreshed, so untracked duplicates keep their old look.
        foreach (var q in encounters.Values)
        {
            q.RefreshVisual();
        }    
    }

}
