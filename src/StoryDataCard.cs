/*
 * Builds a Story whose Campaign comes from SessionController.Account when Instance is read, so
 * SessionController must be assigned.
 */
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Quests;

[CreateAssetMenu(menuName = "Design/World/Story")]
public class StoryDataCard : DataCard
{
    public SessionController SessionController;

    protected override DataObject Instance => new Story()
    {
        Name = Name,
        DisplayName = DisplayName,
        Campaign = SessionController.Account.Campaign,
    };
}
