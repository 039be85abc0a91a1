/*
 * Icon variant that tints Background instead of Icon and title, and takes its description from the
 * effect data. Its SetIcon and ShowStatusEffect are empty, so the sprite and frame stay as in the
 * prefab and the panel opens only through Expand.
 */
using Nest.Core.Domain.Messages;
using UnityEngine;
using UnityEngine.UI;
using UntamedTactics.Domain.StatusEffect;

public class StatusEffectIconInGame : StatusEffectIconUI
{
    public override void SetStatusEffect(DataBucketData data)
    {
        StatsEffectData = data;
        var isBeneficial = data.ValueOf<bool>(StatusAttr.Beneficial.ToString()) &&
                           data.ValueOf<int>(StatusAttr.Stacks.ToString()) > -1;
        Background.color = isBeneficial ? PositiveColor : NegativeColor;
        SetIcon(Icon, data);
        InfoTitle.text = GameDesignData.GetDataCard(data.Name).LocalizedDisplayName + " ";

        var stackValue = data.ValueOf<int>(StatusAttr.Stacks.ToString());

        // A stack count of 2 or more in either sign is appended, for example -3 gives "Poison
        // -3".
        if (Mathf.Abs(stackValue) > 1)
        {
            InfoTitle.text += string.Format(" {0}", stackValue);
        }

        InfoDescription.text = data.GetFormattedDescription();

        InfoObject.SetActive(false);
    }

    public override void ShowStatusEffect()
    {
    }

    public override void SetIcon(Image sprite, DataBucketData data)
    {
    }
}
