/*
 * Session card that assembles a Session from party, world, camp and story cards, converting each
 * card's DataObject to its domain type.
 */
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.SaveState;

[CreateAssetMenuAttribute(menuName = "Design/Session/Session (Story)")]
public class StorySessionDataCard : SessionDataCard
{
    public PartyDataCard Party;
    public WorldDataCard World;
    public CampDataCard Camp;
    public StoryDataCard Story;

    /// <summary>
    /// Story may be unset and then gives null; Party, World and Camp must be assigned, and a failed
    /// as-cast also gives null.
    /// </summary>
    protected override DataObject Instance => new Session
    {
        Party = Party.DataObject as UntamedTactics.Overworld.Domain.SaveState.Party,
        World = World.DataObject as UntamedTactics.Overworld.Domain.GameDesign.WorldSetup.World,
        Story = Story?.DataObject as UntamedTactics.Overworld.Domain.GameDesign.Quests.Story,
        DisplayName = DisplayName,
        Camp = Camp.DataObject as UntamedTactics.Overworld.Domain.GameDesign.Camp.Camp,
        Name = Name,
    };
}
