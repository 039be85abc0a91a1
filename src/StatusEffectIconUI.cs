/*
 * Shows one status effect. SetStatusEffect(data) classifies it, tints Icon and InfoTitle, picks
 * the sprite and frame through SetIcon, fills the title and description from the design card, and
 * hides the info panel. The parameterless overload styles a data-less negative icon. Expand,
 * Shrink and ShowStatusEffect toggle InfoObject. SetIcon reads isBeneficial, so it must run after
 * one of the SetStatusEffect overloads has set that field.
 */
using Nest.Core.Domain.Messages;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UntamedTactics.Domain.StatusEffect;

public class StatusEffectIconUI : MonoBehaviour
{
    public DataBucketData StatsEffectData { get; set; }
    public Color PositiveColor;
    public Color NegativeColor;
    public Image Frame;
    public Image Icon;
    public Image Background;

    public Sprite DefaultIcon;

    public GameDesignDataCard GameDesignData;
    public GameObject InfoObject;
    public TMP_Text InfoTitle;
    public TMP_Text InfoDescription;

    private bool isBeneficial;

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

    public Sprite FramePositive;
    public Sprite FrameNegative;


    public virtual void SetStatusEffect(DataBucketData data)
    {
        StatsEffectData = data;
        // A Stacks value of -1 or lower makes the effect negative even when Beneficial is true.
        isBeneficial = data.ValueOf<bool>(StatusAttr.Beneficial.ToString()) &&
                       data.ValueOf<int>(StatusAttr.Stacks.ToString()) > -1;
        Icon.color = isBeneficial ? PositiveColor : NegativeColor;
        InfoTitle.color = isBeneficial ? PositiveColor : NegativeColor;

        SetIcon(Icon, data);
        InfoTitle.text = GameDesignData.GetDataCard(data.Name).LocalizedDisplayName + " ";

        var stackValue = data.ValueOf<int>(StatusAttr.Stacks.ToString());

        // With stacks 1 the title is just the name plus a space; with -2 it becomes "Poison  -2".
        if (Mathf.Abs(stackValue) > 1)
        {
            InfoTitle.text += string.Format(" {0}", stackValue);
        }

        // Unlike the in-game variant, the text comes from the design card with argument 1, not
        // from the effect's own values.
        InfoDescription.text = GameDesignData.GetDataCard(data.Name).GetFormattedLocalisedDescriptionNoRange(1);

        InfoObject.SetActive(false);
    }

    /// <summary>
    /// Leaves StatsEffectData, the Icon sprite and the title text as they were, changing only
    /// colors, frame and panel.
    /// </summary>
    public void SetStatusEffect()
    {
        isBeneficial = false;
        Icon.color = NegativeColor;
        InfoTitle.color = NegativeColor;
        Frame.sprite = FrameNegative;
        InfoObject.SetActive(false);
    }

    public void Expand()
    {
        InfoObject.SetActive(true);
    }

    public void Shrink()
    {
        InfoObject.SetActive(false);
    }

    public virtual void ShowStatusEffect()
    {
        InfoObject.SetActive(true);
    }

    public virtual void SetIcon(Image sprite, DataBucketData data)
    {
        // Sets the default sprite and frame from isBeneficial; the switch below replaces only the
        // sprite, so the frame keeps this choice.
        if (isBeneficial)
        {
            sprite.sprite = PositiveIcon;
            Frame.sprite = FramePositive;
        }
        else
        {
            sprite.sprite = NegativeIcon;
            Frame.sprite = FrameNegative;
        }

        var name = GameDesignData.GetDataCard(data.Name).DisplayName;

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
