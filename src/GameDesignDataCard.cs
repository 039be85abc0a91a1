/*
 * Holds the design cards in one asset list and serves them by type or by name. The typed
 * properties filter AllDataCards on each read and allocate a new list. Name lookups use a
 * dictionary built lazily on first use and not rebuilt by this class, so later changes to
 * AllDataCards are missed. The GameDesign property turns the ability, unit, item, rune and loot
 * cards into freshly built domain objects.
 */
using System.Collections.Generic;
using System.Linq;
using Nest.Core.Util;
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using UntamedTactics.Overworld.Domain.GameDesign.WorldSetup;

[CreateAssetMenu(menuName = "Design/Game Design")]
public class GameDesignDataCard : ScriptableObject
{
    public List<DataCard> AllDataCards;

    public List<AbilityDataCard> Abilities
    {
        get { return AllDataCards.OfType<AbilityDataCard>().ToList(); }
    }
    public List<UnitDataCard> Units
    {
        get { return AllDataCards.OfType<UnitDataCard>().ToList(); }
    }
    public List<RuneDataCard> Runes
    {
        get { return AllDataCards.OfType<RuneDataCard>().ToList(); }
    }
    public List<GemDataCard> Gems
    {
        get { return AllDataCards.OfType<GemDataCard>().ToList(); }
    }
    public List<ItemDataCard> Items
    {
        get { return AllDataCards.OfType<ItemDataCard>().ToList(); }
    }
    public List<TomeDataCard> Tomes
    {
        get { return AllDataCards.OfType<TomeDataCard>().ToList(); }
    }

    public List<LootItemDataCard> AllLoot
    {
        get { return AllDataCards.OfType<LootItemDataCard>().ToList(); }
    }

    // for quicker lookup, used in GetDataCard
    IDictionary<string, DataCard> dataCardLookupTable;

    private bool HasLookupTables
    {
        get { return dataCardLookupTable != null; }
    }

    /// <summary>
    /// Null entries are skipped and keys come from both Name and DisplayName; the first card to
    /// claim a key wins, so a later card with a clashing Name or DisplayName cannot be found by
    /// that key.
    /// </summary>
    private void CreateLookupTables()
    {
        dataCardLookupTable = new Dictionary<string, DataCard>();
        AllDataCards.ForEach(d =>
        {
            if (d == null) return;
            if (!dataCardLookupTable.ContainsKey(d.Name)) dataCardLookupTable.Add(d.Name, d);
            if (!dataCardLookupTable.ContainsKey(d.DisplayName)) dataCardLookupTable.Add(d.DisplayName, d);
        });
    }

    public bool HasDataCard(string id)
    {
        if (!HasLookupTables) CreateLookupTables();
        if (dataCardLookupTable.ContainsKey(id)) return true;
        return false;
    }

    /// <summary>
    /// Unknown ids log a warning and give null.
    /// </summary>
    public DataCard GetDataCard(string id)
    {
        if (!HasLookupTables) CreateLookupTables();

        if (!HasDataCard(id))
        {
            Debug.LogWarning($"Data Card {id} is not registered in Game Design.");
            return null;
        }

        if (dataCardLookupTable.ContainsKey(id)) return dataCardLookupTable[id];

        return null;
    }

    /// <summary>
    /// GetSprite and both description helpers dereference GetDataCard's result, so they need a
    /// registered id.
    /// </summary>
    public Sprite GetSprite(string id)
    {
        return GetDataCard(id).Sprite;
    }

    public string GetFormattedDescription(string id)
    {
        return GetDataCard(id).GetFormattedLocalisedDescriptionNoRange();
    }

    public string GetFormattedDescriptionRange(string id)
    {
        return GetDataCard(id).GetFormattedLocalisedDescription();
    }

    /// <summary>
    /// Each conversion reads DataObject, so every card yields a newly built instance; the as cast
    /// leaves null for a card whose object is of another type.
    /// </summary>
    public GameDesign GameDesign => new GameDesign
    {
        Abilities = Abilities.Select(a => a.DataObject as AbilityData).ToList(),
        Units = Units.Select(a => a.DataObject as Unit).ToList(),
        Items = Items.Select(a => a.DataObject as Item).ToList(),
        Runes = Runes.Select(a => a.DataObject as Rune).ToList(),
        AllLoot = AllLoot.Select(a => a.DataObject as LootItem).ToList(),
    };
}
