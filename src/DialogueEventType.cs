/// <summary>
/// The kinds of event a dialogue node can carry. DialogueEvent.EType holds one of these names,
/// parsed by DialogueParser with Enum.Parse.
/// </summary>
public enum DialogueEventType
{
    UnlockChoice,
    LootItem,
    LootRune,
    LootGem,
    LootTome,
    IncreaseRandomAttribute,
    ChangeGold,
    PlaySound,
    EndDialogue,
    Parley,
    BattleEffect,
    StartEncounter,
    LeftSpeakerSwitch,
    RightSpeakerSwitch,
    SpecialText,
    LoadWorldMap,
    Campaign_LoadThroneRoomCamp,
    Campaign_StopEncounterCompletion
}
