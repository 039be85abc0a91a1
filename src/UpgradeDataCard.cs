/*
 * Progression card that builds an Upgrade, taking its unlock and flavor text from a linked
 * localisation card.
 */
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign;

[CreateAssetMenu(menuName = "Design/Progression/Upgrade")]
public class UpgradeDataCard : DataCard
{
    /// <summary>
    /// Both properties read the localisation card on each call, and Instance copies the current
    /// strings, so LocalisationTextDatacard must be assigned first.
    /// </summary>
    public string UnlockText => LocalisationTextDatacard.LocalizedDisplayName;
    public string FlavorText => LocalisationTextDatacard.LocalizedDescription;

    [Header("Node")]
    public Upgrade.UpgradeEffect Effect;
    public DataCard CustomUnlock;
    [Tooltip("Display name is Unlock text, Description is Flavor text")]
    public LocalisationDataCard LocalisationTextDatacard;
    public string Type;
    public int Cost;
    public bool IsUnlocked;
    public bool IsSpecial;

    /// <summary>
    /// UnlockId is the custom unlock card's Name, or an empty string when none is set.
    /// </summary>
    protected override DataObject Instance => new Upgrade()
    {
        Name = Name,
        DisplayName = DisplayName,
        Effect = Effect,
        UnlockText = LocalisationTextDatacard.LocalizedDisplayName,
        Type = Type,
        Cost = Cost,
        IsSpecial = IsSpecial,
        FlavorText = LocalisationTextDatacard.LocalizedDescription,
        UnlockId = CustomUnlock?.Name ?? "",
    };
}
