/*
 * Defines a campaign design asset that converts into a Campaign holding its name, display name and
 * the Chapter objects of its chapter cards, in list order.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Quests;
using Campaign = UntamedTactics.Overworld.Domain.GameDesign.Campaign.Campaign;

[CreateAssetMenu(menuName = "Design/Campaign/Campaign")]
public class CampaignDataCard : DataCard
{
    protected override DataObject Instance => new Campaign() {
        Name = Name,
        DisplayName = DisplayName,
        Chapters = Chapters.Select(c => c.DataObject as Chapter).ToList()
    };

    public List<ChapterDataCard> Chapters = new List<ChapterDataCard>();
}
