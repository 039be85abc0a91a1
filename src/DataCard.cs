/*
 * Turns designer-authored ScriptableObject cards into runtime DataObjects and renders their
 * descriptions for display. A subclass supplies Instance, and the DataObject property reads it on
 * every access and stamps it with RNG.NextId, the card's Name, DisplayName and Description.
 * Formatting takes the localized text, optionally appends a grey range line, finds each {key}
 * placeholder with ConstructKeys and fills it with damage, buff or attribute text drawn from
 * DataObject. Each such lookup reads DataObject again, so one formatted description builds several
 * separate instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Nest.Core.Domain.Data;
using Nest.Core.Util;
using UnityEngine;
using UntamedTactics;
using UntamedTactics.Domain.Ability;
using General.Colors;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;

public abstract class DataCard : ScriptableObject
{
    /// <summary>
    /// Hidden identifier that feeds LocalizationId and is one of the keys in GameDesignDataCard's
    /// lookup table.
    /// </summary>
    [HideInInspector] public string Name;
    [Header("Object Data")] public string DisplayName = "DesignObjectName";
    [TextArea] public string Description = "";
    [HideInInspector] public string FlavorDescription = "";
    [HideInInspector] public string Class = "";
    public Sprite Sprite;
    [Header("Localization")] public bool IgnoreLocalization;
    /// <summary>
    /// Subclasses return the domain object the card describes; DataObject decorates it unless
    /// AddMetaData is false.
    /// </summary>
    protected abstract DataObject Instance { get; }
    protected virtual bool AddMetaData => true;

    /// <summary>
    /// Strips all whitespace from Name and keeps the first six characters, so "Fire Bolt Strike"
    /// becomes "FireBo"; a Name with fewer than six non-whitespace characters makes Substring
    /// throw.
    /// </summary>
    public string LocalizationId => Regex.Replace(Name, @"\s+", "").ToString().Substring(0, 6);
    public string LocalizedDisplayName => LocalizationHandler.Instance.GetSODisplayName(this);
    public string LocalizedDescription => LocalizationHandler.Instance.GetSODescription(this);
    public string LocalizedFlavorText => LocalizationHandler.Instance.GetSOFlavorText(this);
    public string LocalisedClass => LocalizationHandler.Instance.GetSOClassText(this);

    public DataObject DataObject
    {
        get
        {
            var dataObject = Instance;
            // With AddMetaData false the subclass object comes back exactly as built, with no id
            // or name stamped.
            if (!AddMetaData) return dataObject;

            // Every read assigns a fresh RNG.NextId value, so two reads give objects with
            // different Id assignments.
            dataObject.Id = RNG.NextId;
            dataObject.Name = Name;
            dataObject.DisplayName = DisplayName;
            // Description is stored as a named attribute through UpdateValue rather than as a
            // property.
            dataObject.UpdateValue("Description", Description);

            return dataObject;
        }
    }
    
    public string GetFormattedDescription()
    {
        // Uses the DataObject's own formatter on the unlocalized data, unlike the localized
        // variants below.
        return DataObject.GetFormattedDescription();
    }

    /// <summary>
    /// Localized description with the grey range line from GetRangeData appended.
    /// </summary>
    public string GetFormattedLocalisedDescription(int modifier = 1)
    {
        return GetFormattedDescriptionString();
    }

    public string GetFormattedLocalisedDescriptionNoRange(int modifier = 1)
    {
        return GetFormattedDescriptionStringNoRange();
    }
    
    /// <summary>
    /// Null or empty text is returned unchanged. Each placeholder is stripped of braces and
    /// lowercased, so {Damage} and {damage} both get the damage text; any other key reads the
    /// DataObject attribute of that lowercased name, and a missing attribute or a null value erases
    /// the placeholder.
    /// </summary>
    private string GetFormattedDescriptionStringNoRange(int modifier = 1)
    {
        var desc = LocalizedDescription;
        if (string.IsNullOrEmpty(desc)) return desc;

        var keys = ConstructKeys(desc);
        for (var i = 0; i < keys.Count; i++)
        {
            var key = keys[i].Replace("{", "").Replace("}", "").ToLower();
            var val = "";
            switch (key)
            {
                case "damage":
                    val =  GetDamageKeyDescription(modifier);
                    break;
                case "buffs":
                    val =  GetBuffKeyDescription(modifier);
                    break;
                default:
                    val = DataObject.HasAttribute(key) ? DataObject.GetValue<object>(key)?.ToString() : "";
                    break;
            }

            // Replace swaps every occurrence, so a repeated key is filled on its first pass and
            // later passes find nothing.
            desc = desc.Replace(keys[i], val);
        }
        
        return desc;
    }

    private string GetFormattedDescriptionString(int modifier = 1)
    {
        var desc = LocalizedDescription;
        // The range line is appended before the emptiness check, so an empty localized description
        // still yields the range text.
        desc += GetRangeData();
        if (string.IsNullOrEmpty(desc)) return desc;

        var keys = ConstructKeys(desc);
        for (var i = 0; i < keys.Count; i++)
        {
            var key = keys[i].Replace("{", "").Replace("}", "").ToLower();
            var val = "";
            switch (key)
            {
                
                case "damage":
                    val =  GetDamageKeyDescription(modifier);
                    break;
                case "buffs":
                    val =  GetBuffKeyDescription(modifier);
                    break;
                default:
                    val = DataObject.HasAttribute(key) ? DataObject.GetValue<object>(key)?.ToString() : "";
                    break;
            }
            desc = desc.Replace(keys[i], val);
        }
        
        return desc;
    }

    /// <summary>
    /// Line and CardinalAreaOfEffect patterns return the pattern name plus EffectRange at once; for
    /// other patterns a card without a CastRange attribute gets an empty string. EffectRange
    /// defaults to 0 when absent, while PatternType is read without a presence check.
    /// </summary>
    private string GetRangeData()
    {
        var range = "";
        var effectRange = 0;
        if (DataObject.HasAttribute("EffectRange")) {
            effectRange = DataObject.GetValue<int>("EffectRange");
        }

        var pattern = DataObject.GetValue<PatternType>(Attr.PatternType.ToString());
        if (pattern == PatternType.Line) {
            range = $"{LocalizationHandler.Localize("Line")}, {LocalizationHandler.Localize("Range")} {effectRange}";
            if(range != "") {
                range = "\n<color=grey>" + range + "</color>";
            }
            return range;
        }
        if (pattern == PatternType.CardinalAreaOfEffect) {
            range = $"{LocalizationHandler.Localize("All Directions")}, {LocalizationHandler.Localize("Range")} {effectRange}";
            if(range != "") {
                range = "\n<color=grey>" + range + "</color>";
            }
            return range;
        }

        if (!DataObject.HasAttribute("CastRange")) {
            if(range != "") {
                range = "\n<color=grey>" + range + "</color>";
            }
            return range;
        }

        var castRange = DataObject.GetValue<int>("CastRange");

        // Branches are tried in order. With effect 2 and cast 3 the text is "Cast Range 3, Area
        // 2"; effect 0 with cast 1 stops at the melee branch before the cast-range one. Negative
        // values with no positive cast range match nothing and leave the line empty.
        if (effectRange == 0 && castRange == 0)
            range = LocalizationHandler.Localize("Targets Self");
        else if (effectRange == 0 && castRange == 1)
            range = LocalizationHandler.Localize("Single-Target Melee");
        else if (effectRange == 1 && castRange == 0)
            range = LocalizationHandler.Localize("Targets all in Melee Range");
        else if (effectRange > 1 && castRange == 0)
            range = $"{LocalizationHandler.Localize("Targets Self")}, {LocalizationHandler.Localize("Area")} {effectRange}";
        else if (castRange > 0) {
            range = $"{LocalizationHandler.Localize("Cast Range")} {castRange}";
            if (effectRange > 0)
                range += $", {LocalizationHandler.Localize("Area")} {effectRange}";
        }
        
        if(range != "") {
            range = "\n<color=grey>" + range + "</color>";
        }
        return range;
    }

    /// <summary>
    /// Starts with the localized "Applies"; target effects come from AppliedStatusEffects and
    /// caster effects from StatusEffectsSelf, one effect per line. With target effect A and self
    /// effect S the result is "Applies:\nA\n self :\nS"; with neither list it is just "Applies".
    /// </summary>
    private string GetBuffKeyDescription(int modifier = 1)
    {
        var desc = LocalizationHandler.Localize("Applies");
        List<StatusEffectInflict> applied = new List<StatusEffectInflict>();
        List<StatusEffectInflict> self = new List<StatusEffectInflict>();
        
        if (DataObject.HasAttribute("AppliedStatusEffects"))
        {
            applied = DataObject.GetValue<List<StatusEffectInflict>>("AppliedStatusEffects");
        }
        if (DataObject.HasAttribute("StatusEffectsSelf")) {
            self = DataObject.GetValue<List<StatusEffectInflict>>("StatusEffectsSelf");
        }

        var count = 0;
        var appContainment = false;

        if (applied != null && applied.Any())
        {
            appContainment = true;
            desc += ":\n";
            count = 0; 
            applied.ForEach(b =>
            {
                if (count > 0)
                    desc += "\n";
                
                desc += b.GetEffectDescription(modifier);
                count++;
            });
        }
        
        if (self != null && self.Any())
        {
            // A newline follows written target effects; otherwise a space follows the bare
            // "Applies".
            desc += (appContainment ? "\n" : " ") + " " + LocalizationHandler.Localize("self") + " :\n";
            count = 0; 
            self.ForEach(b =>
            {
                if (count > 0)
                    desc += "\n";
                
                desc += b.GetEffectDescription(modifier);
                count++;
            });
        }


        return desc;
    }

    /// <summary>
    /// Only the first damage type with a positive maximum is shown, checked physical, then
    /// elemental, then mental, each with its own colour and sprite. The minimum is read without a
    /// presence check, and both bounds pass through GameAPI.CalculateDamage with the same fixed
    /// arguments. With no positive maximum the result is a space and the localized word "damage".
    /// </summary>
    private string GetDamageKeyDescription(int modifier = 1)
    {
        var desc = "";

        var damageMaxPhysical = 0.0;
        if (DataObject.HasAttribute("DamageMaxPhysical")) {
            damageMaxPhysical = DataObject.GetValue<int>("DamageMaxPhysical");
        }

        if (damageMaxPhysical > 0) {
            var damageMinPhysical = (double) DataObject.GetValue<int>("DamageMinPhysical");
            desc +=
                $"<color={Colors.GetHexCode(Colors.Orange)}>{GameAPI.CalculateDamage(1, (int) damageMinPhysical, 0, 0)}-{GameAPI.CalculateDamage(1, (int) damageMaxPhysical, 0, 0)}  <sprite=2 tint => </color>";
            return desc + " " + LocalizationHandler.Localize("damage");
        }

        var damageMaxElemental = 0.0;
        if (DataObject.HasAttribute("DamageMaxElemental")) {
            damageMaxElemental = DataObject.GetValue<int>("DamageMaxElemental");
        }

        if (damageMaxElemental > 0) {
            var damageMinElemental = (double) DataObject.GetValue<int>("DamageMinElemental");
            desc +=
                $"<color={Colors.GetHexCode(Colors.Purple)}>{GameAPI.CalculateDamage(1, (int) damageMinElemental, 0, 0)}-{GameAPI.CalculateDamage(1, (int) damageMaxElemental, 0, 0)} <sprite=1 tint => </color>";
            return desc + " " + LocalizationHandler.Localize("damage");
        }

        var damageMaxMental = 0.0;
        if (DataObject.HasAttribute("DamageMaxMental")) {
            damageMaxMental = DataObject.GetValue<int>("DamageMaxMental");
        }

        if (damageMaxMental > 0) {
            var damageMinMental = (double) DataObject.GetValue<int>("DamageMinMental");
            desc +=
                $"<color={Colors.GetHexCode(Colors.Blue)}>{GameAPI.CalculateDamage(1, (int) damageMinMental, 0, 0)}-{GameAPI.CalculateDamage(1, (int) damageMaxMental, 0, 0)} <sprite=3 tint => </color>";
            return desc + " " + LocalizationHandler.Localize("damage");
        }

        return desc + " " + LocalizationHandler.Localize("damage");
    }

    /// <summary>
    /// Collects placeholders in order with braces kept, so "Deal {damage}, {buffs}" gives
    /// ["{damage}", "{buffs}"]. A '{' with no closing '}' adds nothing, and duplicates are kept.
    /// </summary>
    private static List<string> ConstructKeys(string desc)
    {
        var keys = new List<string>();
        for (var i = 0; i < desc.Length; i++) {
            if (desc[i] != '{') continue;

            var newValue = "";
            i++;
            for (; i < desc.Length; i++) {
                if (desc[i] == '}') {
                    keys.Add("{" + newValue + "}");
                    break;
                }

                if (desc[i] == '{') {
                    newValue = "";
                }

                newValue += desc[i];
            }
        }

        return keys;
    }

    [Serializable]
    public class ValueUpdate
    {
        public string ValueName;
        public object Value;
    }
}
