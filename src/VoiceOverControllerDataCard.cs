/*
 * Holds voice-over cards and picks clips or cards by category, and can localise every held card.
 * GetVoiceOver needs a card with the category to exist, which CanGetVoiceOver tests.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.Sound;
using Nest.Core.Util;
using System;

[CreateAssetMenu(menuName = "Sound/VoiceOver Controller")]
public class VoiceOverControllerDataCard : DataCard
{
    public List<VoiceOverDataCard> VoiceOvers = new List<VoiceOverDataCard>();
    public List<VoiceOverDataCard> PlayedVoiceOvers = new List<VoiceOverDataCard>();

    protected override DataObject Instance => new VoiceOverController();

    public VoiceClip GetVoiceOver(VoiceOverCategory category)
    {
        // Takes the first card in list order with the category, then a random clip from it; with
        // no match FirstOrDefault gives null.
        return VoiceOvers.Where(x => x.Category == category).FirstOrDefault().GetRandomVoiceClip();
    }

    /// <summary>
    /// Returns true as soon as any listed category has a card; an empty list returns false.
    /// </summary>
    public bool CanGetVoiceOver(List<VoiceOverCategory> categories)
    {
        for (int i = 0; i < categories.Count; i++)
        {
            if (VoiceOvers.Exists(x => x.Category == categories[i]))
            {
                return true;
            }
        }
        return false;
    }

    public bool CanGetVoiceOver(VoiceOverCategory category)
    {
        if (VoiceOvers.Exists(x => x.Category == category))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Chooses at random among all cards matching any listed category, or null when none match.
    /// </summary>
    public VoiceOverDataCard GetVoiceOverDataCard(List<VoiceOverCategory> categories)
    {
        return VoiceOvers.Where(x => categories.Contains(x.Category)).Randomize().FirstOrDefault();
    }

    /// <summary>
    /// A card present in both lists is localised twice, rebuilding the same text.
    /// </summary>
    public void LocaliseAllVoiceOverCards()
    {
        foreach(VoiceOverDataCard card in VoiceOvers)
        {
            card.LocalizeDialogues();
        }

        foreach(VoiceOverDataCard card in PlayedVoiceOvers)
        {
            card.LocalizeDialogues();
        }
    }
}
