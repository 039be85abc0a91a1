/*
 * Builds an achievement data object from its type and maximum progress, using the type's enum name
 * as both Name and DisplayName.
 */
using Nest.Core.Util;
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.Other;

[CreateAssetMenu(menuName = "Design/Achievement")]
public class AchievementDataCard : DataCard
{
    public Achievement.AchievementType Type;
    public int MaxProgress;

    protected override bool AddMetaData => false;

    protected override DataObject Instance
    {
        get
        {
            var achievement = new Achievement
            {
                MaxProgress = MaxProgress,
                AchievementId = Type,
                Id = RNG.NextId,
                Name = Type.ToString(),
                DisplayName = Type.ToString(),
            };

            // The card's Description is stored as an extra value under the Description key.
            achievement.UpdateValue("Description", Description);
            return achievement;
        }
    }
}
