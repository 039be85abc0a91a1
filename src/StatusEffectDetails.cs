/*
 * Builds rich-text ability descriptions by replacing {key} placeholders with damage ranges,
 * status-effect lists or raw attribute values. It also shows a short-lived panel with the full
 * text of the effects found. GetFormattedDescription drives the work: ConstructKeys finds the
 * placeholders, and the {buffs} case runs GetBuffKeyDescription, which also refills
 * StatusEffectFullText. ShowStatusEffectText then shows that list, so it displays whatever the
 * latest formatting call left there. Each display restarts a timer that hides the panel after 0.75
 * seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UntamedTactics;
using UntamedTactics.Domain;
using UntamedTactics.Overworld.Domain.GameDesign;
using General.Colors;
using Ability = UntamedTactics.Domain.Ability;

public class StatusEffectDetails : MonoBehaviour
{
	/// <summary>
	/// Within this class only GetBuffKeyDescription writes to this list, and it clears the list
	/// first, so the list holds the full texts of the last ability formatted.
	/// </summary>
	public List<string> StatusEffectFullText = new List<string>();
	public GameObject StatusEffectDetailsVisuals;
	public TextMeshProUGUI DescriptionText;
    public SessionController SessionController;

	private string abilityDescription;
	private AbilityData abilityData;
	private DataCard abilityDataCard;
	private Coroutine statusEffectDetailHover;
	public void ShowStatusEffectDetails(AbilityDataCard data)
    {
        ShowStatusEffectDetails(data.DataObject as UntamedTactics.Overworld.Domain.GameDesign.Battle.AbilityData);

    }
    /// <summary>
    /// Stores the ability's data card when one exists, or null otherwise, then shows the current
    /// effect list; it does not rebuild that list from the given ability.
    /// </summary>
    public void ShowStatusEffectDetails(UntamedTactics.Overworld.Domain.GameDesign.Battle.AbilityData data)
    {
        if (SessionController.GameDesignCard.HasDataCard(data.Name))
		{
			abilityDataCard = SessionController.GameDesignCard.GetDataCard(data.Name);
		}
		else
		{
			abilityDataCard = null;
		}
		ShowStatusEffectText();
	}
	public void ShowStatusEffectText()
	{
		// An empty list shows nothing and leaves any running close timer alone.
		if (StatusEffectFullText.Count > 0)
		{
			// Stopping the earlier timer means repeated calls keep the panel open until 0.75
			// seconds after the last one.
			if (statusEffectDetailHover != null)
			{
				StopCoroutine(statusEffectDetailHover);
			}
			statusEffectDetailHover = StartCoroutine(StatusEffectDetailsClose());
			DescriptionText.text = "";
			for (int i = 0; i < StatusEffectFullText.Count; i++)
			{
				DescriptionText.text += StatusEffectFullText[i];
			}
			StatusEffectDetailsVisuals.SetActive(true);
		}
	}
	private IEnumerator StatusEffectDetailsClose()
	{
		yield return new WaitForSeconds(0.75f);
		StatusEffectDetailsVisuals.SetActive(false);
	}
	public string GetFormattedDescription(string description, AbilityData data)
	{
		if (data == null || description == "" || data == null)
		{
			return "";
		}

		string desc = description;
		if (string.IsNullOrEmpty(desc)) { return desc; }
		// Appending the placeholder means every non-empty description gets its effect list, and
		// StatusEffectFullText is refilled for this ability.
		if (!desc.Contains("{buffs}")) { desc += "\n{buffs}"; }

		ConstructKeys(desc)
		.ForEach(k =>
		{


			// For example, {Range} becomes the lookup key Range. The damage and buffs keys match
			// in any letter case, while any other key is looked up as written; when the ability
			// lacks that key, the placeholder is replaced with an empty string.
			var key = k.Replace("{", "").Replace("}", "");
			var value = "";
			switch (key.ToLower())
			{
				case "damage" when data != null:
					value = GetDamageKeyDescription(data);
					break;
				case "buffs" when data != null:
					value = GetBuffKeyDescription(data);
					break;
				default:
					if (data.HasAttribute(key))
					{
						var val = data != null ? data.GetValue<object>(key) : "";
						value = val != null ? val.ToString() : null;

					}
					break;
			}

			// Replace changes every copy, so a key listed twice is already filled on its first
			// pass.
			desc = desc.Replace(k, value);
		});

		return desc;
	}
	private string GetDamageKeyDescription(AbilityData data)
	{
		if (data == null) { return ""; }
		const int level = 1;
		const int pierce = 1;
		int _PhysMax = 0;
		int _ElemMax = 0;
		int _MentMax = 0;
		string desc = "";
		// Physical, elemental and mental damage are checked in that order, and only the first with
		// a maximum above zero is shown. So an ability with both physical and elemental damage
		// shows only the physical range. Both ends of the range go through GameAPI.CalculateDamage
		// at level 1 and pierce 1.
		if (data.HasAttribute(Ability.Attr.DamagePhysical.ToString()))
		{
			_PhysMax = data.GetValue<int>("DamageMaxPhysical");
		}
		if (_PhysMax > 0)
		{
			int minDmg = data.GetValue<int>("DamageMinPhysical");
            desc += string.Format("<color={0}>{1}-{2}  <sprite=2 tint => </color>", Colors.GetHexCode(Colors.Orange),
            GameAPI.CalculateDamage(level, minDmg, pierce),
            GameAPI.CalculateDamage(level, _PhysMax, pierce));
			return desc;
		}
		if (data.HasAttribute(Ability.Attr.DamageElemental.ToString()))
		{
			_ElemMax = data.GetValue<int>("DamageMaxElemental");
		}
		if (_ElemMax > 0)
		{
			int minDmg = data.GetValue<int>("DamageMinElemental");
            desc += string.Format("<color={0}>{1}-{2} <sprite=1 tint => </color>", Colors.GetHexCode(Colors.Purple),
            GameAPI.CalculateDamage(level, minDmg, pierce),
            GameAPI.CalculateDamage(level, _ElemMax, pierce));
			return desc;
		}
		if (data.HasAttribute(Ability.Attr.DamageMental.ToString()))
		{
			_MentMax = data.GetValue<int>("DamageMaxMental");
		}
		if (_MentMax > 0)
		{
			int minDmg = data.GetValue<int>("DamageMinMental");
			desc += string.Format("<color={0}>{1}-{2} <sprite=3 tint => </color>", Colors.GetHexCode(Colors.Blue),
            GameAPI.CalculateDamage(level, minDmg, pierce),
            GameAPI.CalculateDamage(level, _MentMax, pierce));
			return desc;
		}
		return desc;
	}
	private static List<string> ConstructKeys(string desc)
	{
		var keys = new List<string>();

		// Parse brace-pairs.
		for (var i = 0; i < desc.Length; i++)
		{
			// Each brace pair becomes one entry, braces included, kept in order and with
			// duplicates. A '{' with no closing '}' before the end adds nothing.
			if (desc[i] == '{')
			{
				var key = "";
				i++;
				for (; i < desc.Length; i++)
				{
					if (desc[i] == '}')
					{
						keys.Add("{" + key + "}");
						break;
					}
					if (desc[i] == '{')
					{
						key = "";
					}
					key += desc[i];
				}
			}
		}

		return keys;
	}
	private string GetBuffKeyDescription(AbilityData data)
	{
		// Clear StatusEffectFullText list
		StatusEffectFullText.Clear();

		List<UntamedTactics.Overworld.Domain.GameDesign.StatusEffectInflict> appliedEffects = new List<UntamedTactics.Overworld.Domain.GameDesign.StatusEffectInflict>();
		List<UntamedTactics.Overworld.Domain.GameDesign.StatusEffectInflict> selfEffects = new List<UntamedTactics.Overworld.Domain.GameDesign.StatusEffectInflict>();
		if (data.HasAttribute("AppliedStatusEffects"))
        {
            appliedEffects = data.GetValue<List<UntamedTactics.Overworld.Domain.GameDesign.StatusEffectInflict>>("AppliedStatusEffects");
        }
        if (data.HasAttribute("StatusEffectsSelf"))
        {
            selfEffects = data.GetValue<List<UntamedTactics.Overworld.Domain.GameDesign.StatusEffectInflict>>("StatusEffectsSelf");
        }

        // A null list counts as empty; nothing is returned when both lists are empty.
        if ((appliedEffects == null || appliedEffects.Count == 0) && (selfEffects == null || selfEffects.Count == 0))
		{
			return "";
		}

		// Layout example: two target effects and one self effect give "Applies:", the two effects
		// on separate lines, then a new line with "On self:" and the self effect. With only self
		// effects, a space replaces that new line, giving "Applies On self:".
		var desc = LocalizationHandler.Localize("Applies");
		var count = 0;
		var isTargetBuffed = false;
		// Target Buffs
		if (appliedEffects != null && appliedEffects.Any())
		{
			isTargetBuffed = true;
			desc += ":\n";
			count = 0;
			appliedEffects.ForEach(e =>
			{
				if (count > 0)
				{
					desc += "\n";
				}
				count++;
				desc += GetEffectDescription(e);
				StatusEffectFullText.Add(GetStatusEffectFullText(e));

			});
		}
		// Self Buffs
		if (selfEffects != null && selfEffects.Any())
		{
			desc += (isTargetBuffed ? "\n" : " ") + LocalizationHandler.Localize("On self") + ":\n";
			count = 0;
			selfEffects.ForEach(e =>
			{
				if (count > 0)
				{
					desc += "\n";
				}
				count++;
				desc += GetEffectDescription(e);
				StatusEffectFullText.Add(GetStatusEffectFullText(e));

			});
		}
		return desc;
	}
	private string GetEffectDescription(UntamedTactics.Overworld.Domain.GameDesign.StatusEffectInflict effect)
	{
		if (effect == null) { return ""; }

		var desc = "<color=" + Colors.GetHexCode(Colors.Yellow) + ">" + LocalizationHandler.Instance.GetSODisplayName(SessionController.GetDataCard(effect.StatusEffect.DisplayName)) + "</color>";
		var stacks = effect.StatusEffect.GetValue<bool>("CanStack");
		var turns = effect.StatusEffect.GetValue<int>("Duration");
		const int pierce = 1;
		// Named damage-over-time effects have their duration passed through CalculateDoTStacks,
		// and named buffs through CalculateBuffStacks, both with pierce 1. All other effects keep
		// the raw Duration.
		if (effect.StatusEffect.DisplayName == "Poison" || effect.StatusEffect.DisplayName == "Bleed" || effect.StatusEffect.DisplayName == "Burn"     //Damage Over Time
			|| effect.StatusEffect.DisplayName == "Torment" || effect.StatusEffect.DisplayName == "Restore")
		{
			turns = GameAPI.CalculateDoTStacks(pierce, turns);
		}
		else if (effect.StatusEffect.DisplayName == "Attack" || effect.StatusEffect.DisplayName == "Defense" || effect.StatusEffect.DisplayName == "Speed") //Buffs
		{
			turns = GameAPI.CalculateBuffStacks(pierce, turns);
		}
		// A result of zero adds nothing after the name. Stackable effects get the bare number, and
		// others get a small grey count followed by "turn" or "turns"; any value up to 1,
		// negatives included, takes the singular.
		if (Mathf.Abs(turns) > 0)
		{
			if (stacks)
			{
				desc += $" {turns}";
			}
			else
			{
				desc += string.Format("<color={0}><size=14> {1} {2}</size></color>", Colors.GetHexCode(new Color32(180, 180, 180, 200)), turns, turns <= 1 ? (LocalizationHandler.Localize("turn") ?? "") : (LocalizationHandler.Localize("turns") ?? ""));
			}
		}
		return desc;
	}
	private string GetStatusEffectFullText(UntamedTactics.Overworld.Domain.GameDesign.StatusEffectInflict effect)
	{
		if (effect == null) { return ""; }

		// Each entry ends with a blank line, so the joined list in the panel stays separated.
		var fullDesc = "<color=" + Colors.GetHexCode(Colors.Yellow) + ">" + SessionController.GetDataCard(effect.StatusEffect.DisplayName).LocalizedDisplayName + "</color>" + "\n"
		+ SessionController.GetDataCard(effect.StatusEffect.DisplayName).GetFormattedLocalisedDescriptionNoRange(1) + "\n\n";
		return fullDesc;
	}
}
