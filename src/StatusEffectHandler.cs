/*
 * Shows a unit's status effects in one of two ways. DrawStatusEffects instantiates a detailed icon
 * prefab under Content for each effect. DrawStatusEffectIcons recolors a fixed pool of buff and
 * debuff indicator images and switches their GameObjects on or off. Both can first call
 * ClearStatusEffects, which destroys Content's children, hides every indicator and empties Icons
 * and ExistingBuffs. Both store the input in CurrentStatusEffects, which GetStatusEffectCount
 * searches later. An effect counts as a buff only when Beneficial is true and Stacks is above -1;
 * the icon classes use the same test.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using General.Colors;
using Nest.Core.Domain.Messages;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UntamedTactics.Domain.StatusEffect;

public class StatusEffectHandler : MonoBehaviour
{
    public GameObject StatusEffectItemPrefab;
    public RectTransform Content;
    public List<GameObject> BuffIndicator;
    public List<Image> BuffIndicatorImages;
    public List<Image> BuffFrameImages;
    public List<GameObject> DebuffIndicator;
    public List<Image> DebuffIndicatorImages;
    public List<Image> DebuffFrameImages;
    public GameDesignDataCard GameDesign;

    [Header("Sleep Status")]
    public StatusEffectIconUI sleepStatusPrefab;
    private GameObject sleepStatusObject;

    [Header("Icons")] public Sprite AttackIcon;
    public Sprite DefenseIcon;
    public Sprite PoisonIcon;
    public Sprite BurnIcon;
    public Sprite TormentIcon;
    public Sprite BleedIcon;
    public Sprite MoveIcon;
    public Sprite DodgeIcon;
    public Sprite SpeedIcon;
    public Sprite CritHitIcon;
    public Sprite StunnedIcon;
    public Sprite PositiveIcon;
    public Sprite NegativeIcon;

    /// <summary>
    /// Maps an id to its icon so RemoveStatusEffect can destroy that one entry; ClearStatusEffects
    /// empties it without destroying anything itself.
    /// </summary>
    public IDictionary<int, StatusEffectIconUI> ExistingBuffs = new ConcurrentDictionary<int, StatusEffectIconUI>();
    /// <summary>
    /// Every icon created by AddStatusEffectDetailed, kept so ExpandStatusEffectInfo can reach them
    /// all; clearing only drops references, because the objects die with Content's children.
    /// </summary>
    public List<StatusEffectIconUI> Icons = new List<StatusEffectIconUI>();
    public List<DataBucketData> CurrentStatusEffects = new List<DataBucketData>();

    public void Start()
    {
        // Clearing here also hides any indicators left enabled in the scene and removes children
        // placed under Content before play.
        ClearStatusEffects();
    }

    public void DrawStatusEffects(List<DataBucketData> data, bool clear = true)
    {
        if (clear)
        {
            ClearStatusEffects();
        }

        // Stored before the empty check, so a null or empty call still resets the list and
        // GetStatusEffectCount then returns 0.
        CurrentStatusEffects = data ?? new List<DataBucketData>();

        if (data == null || !data.Any())
        {
            return;
        }

        // GroupBy yields groups in the order their key first appears, so debuffs are drawn first
        // when data starts with one. Example durations [debuff 3, buff 1, debuff 2] draw as debuff
        // 2, debuff 3, buff 1.
        data.GroupBy(d => d.ValueOf<bool>(StatusAttr.Beneficial.ToString()) &&
                          d.ValueOf<int>(StatusAttr.Stacks.ToString()) > -1).ToList().ForEach(buffs =>
        {
            // OrderBy is stable, so effects with equal Duration keep their input order.
            buffs
                .OrderBy(b => b.ValueOf<int>(StatusAttr.Duration.ToString()))
                .ToList()
                .ForEach(AddStatusEffectDetailed);
        });
    }

    public void DrawStatusEffectIcons(List<DataBucketData> data, bool clear = true)
    {
        if (clear)
        {
            ClearStatusEffects();
        }

        CurrentStatusEffects = data ?? new List<DataBucketData>();

        if (data == null || !data.Any())
        {
            return;
        }

        var countBuffs = 0;
        var countDebuffs = 0;

        data.ForEach(d =>
        {
            // Effects without a design card are neither drawn nor counted, since SetIcon looks up
            // that card.
            if (!GameDesign.HasDataCard(d.Name))
            {
                return;
            }

            if (d.ValueOf<bool>(StatusAttr.Beneficial.ToString()) &&
                d.ValueOf<int>(StatusAttr.Stacks.ToString()) > -1)
            {
                // Counting continues past the pool size but only existing slots are filled; with 5
                // buffs and 3 images, slots 0 to 2 are drawn and the final loop shows 3
                // indicators.
                if (countBuffs < BuffIndicatorImages.Count)
                {
                    BuffIndicatorImages[countBuffs].color = Colors.Green;
                    // Default sprite; SetIcon overwrites it only when the display name matches one
                    // of its cases.
                    BuffIndicatorImages[countBuffs].sprite = PositiveIcon;
                    // Frame images are optional; when present they are indexed by the same slot as
                    // the indicator images.
                    if (BuffFrameImages.Count > 0)
                    {
                        BuffFrameImages[countBuffs].color = Colors.Green;
                    }

                    SetIcon(BuffIndicatorImages[countBuffs], d);
                }

                countBuffs++;
            }
            else
            {
                if (countDebuffs < DebuffIndicatorImages.Count)
                {
                    DebuffIndicatorImages[countDebuffs].color = Colors.Red;
                    DebuffIndicatorImages[countDebuffs].sprite = NegativeIcon;
                    if (DebuffFrameImages.Count > 0)
                    {
                        DebuffFrameImages[countDebuffs].color = Colors.Red;
                    }


                    SetIcon(DebuffIndicatorImages[countDebuffs], d);
                }

                countDebuffs++;
            }
        });

        // Indicator objects are matched to image slots by index; indexes at or beyond the count
        // stay hidden.
        for (var i = 0; i < BuffIndicator.Count; i++)
        {
            var item = BuffIndicator[i];
            item.SetActive(i < countBuffs);
        }

        for (var i = 0; i < DebuffIndicator.Count; i++)
        {
            var item = DebuffIndicator[i];
            item.SetActive(i < countDebuffs);
        }
    }

    public void ShowSleepStatus()
    {
        // Only one sleep icon exists at a time; ClearStatusEffects nulls the reference, so the
        // next call creates a new one.
        if (sleepStatusObject == null)
        {
            var sleepObj = Instantiate(sleepStatusPrefab, Content);
            // The parameterless overload styles the icon as negative without needing effect data.
            sleepObj.SetStatusEffect();
            sleepStatusObject = sleepObj.gameObject;
        }
    }

    public void ClearStatusEffects()
    {
        // Unity's bool conversion is false when Content is unassigned or destroyed. Destroy is
        // deferred to the end of the frame, so iterating the children while destroying them is
        // fine.
        if (Content)
        {
            foreach (Transform item in Content)
            {
                Destroy(item.gameObject);
            }
        }

        BuffIndicator.ForEach(g => { g.SetActive(false); });
        DebuffIndicator.ForEach(g => { g.SetActive(false); });


        // The sleep icon was a child of Content and was destroyed above.
        sleepStatusObject = null;

        Icons.Clear();
        ExistingBuffs.Clear();
    }


    private void AddStatusEffectDetailed(DataBucketData data)
    {
        // The position passed here is world space, so the local rotation and scale are reset next
        // to match the parent's layout.
        var statusEffect =
            Instantiate(StatusEffectItemPrefab, Vector3.zero, Quaternion.identity, Content.transform);
        statusEffect.gameObject.transform.localRotation = Quaternion.identity;
        statusEffect.gameObject.transform.localScale = Vector3.one;
        var icon = statusEffect.GetComponent<StatusEffectIconUI>();
        // Added before SetStatusEffect so the icon is tracked even if filling it fails.
        Icons.Add(icon);
        icon.SetStatusEffect(data);
    }

    public void RemoveStatusEffect(int id)
    {
        // Unknown ids are ignored.
        if (!ExistingBuffs.ContainsKey(id))
        {
            return;
        }

        var status = ExistingBuffs[id];
        ExistingBuffs.Remove(id);
        Destroy(status.gameObject);
    }

    public void ExpandStatusEffectInfo(bool status)
    {
        Icons.ForEach(x => { x.ShowStatusEffect(); });
    }

    /// <summary>
    /// Returns the Stacks of the first effect whose design card DisplayName, not the localized
    /// name, equals name; returns 0 when nothing matches. The result may be negative.
    /// </summary>
    public int GetStatusEffectCount(string name)
    {
        if (CurrentStatusEffects.Count == 0)
        {
            return 0;
        }

        for (var i = 0; i < CurrentStatusEffects.Count; i++)
        {
            if (!GameDesign.HasDataCard(CurrentStatusEffects[i].Name))
            {
                continue;
            }

            var statusName = GameDesign.GetDataCard(CurrentStatusEffects[i].Name).DisplayName;
            if (name == statusName)
            {
                return CurrentStatusEffects[i].ValueOf<int>(StatusAttr.Stacks.ToString());
            }
        }

        return 0;
    }

    /// <summary>
    /// Maps the card's display name to a sprite; unmatched names keep the sprite the caller already
    /// set. "Restore" maps to PositiveIcon.
    /// </summary>
    private void SetIcon(Image sprite, DataBucketData data)
    {
        var name = GameDesign.GetDataCard(data.Name).DisplayName;
        switch (name)
        {
            case "Attack":
                sprite.sprite = AttackIcon;
                break;
            case "Defense":
                sprite.sprite = DefenseIcon;
                break;
            case "Restore":
                sprite.sprite = PositiveIcon;
                break;
            case "Move":
                sprite.sprite = MoveIcon;
                break;
            case "Speed":
                sprite.sprite = SpeedIcon;
                break;
            case "Dodge":
                sprite.sprite = DodgeIcon;
                break;
            case "Bleed":
                sprite.sprite = BleedIcon;
                break;
            case "Torment":
                sprite.sprite = TormentIcon;
                break;
            case "Poison":
                sprite.sprite = PoisonIcon;
                break;
            case "Burn":
                sprite.sprite = BurnIcon;
                break;
            case "Stunned":
                sprite.sprite = StunnedIcon;
                break;
            case "Critical":
                sprite.sprite = CritHitIcon;
                break;
        }
    }
}
