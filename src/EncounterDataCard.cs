/*
 * Base for encounter cards: subclasses supply an Encounter, which becomes the card's DataObject
 * instance, plus the regions it may appear in.
 */
using UntamedTactics.Domain.Ability;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.WorldSetup;

public abstract class EncounterDataCard : DataCard
{
    public abstract Encounter Encounter { get; }
    public System.Collections.Generic.List<RegionDataCard> AvailableInRegions;
    protected override DataObject Instance => Encounter;
}
