/*
 * An asset made from the editor's Design menu that holds achievement data cards.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UntamedTactics.Overworld.Domain.Other;

[CreateAssetMenu(menuName = "Design/Achievements")]
public class AchievementsHandler : ScriptableObject
{
    #region Variables
    public List<AchievementDataCard> Achievements = new List<AchievementDataCard>();
    #endregion
    /// <summary>
    /// Built anew on each read, and a card whose data object is not an Achievement gives a null
    /// entry.
    /// </summary>
    public List<Achievement> AchievementsList => Achievements.Select(a => a.DataObject as Achievement).ToList();
}
