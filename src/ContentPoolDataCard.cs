/*
 * Holds designer-authored default and locked content lists and turns them into runtime pools of
 * domain objects, plus name lists of content that is still locked. Initialize builds every pool
 * from the serialized lists, then replays any unlocked ids through ProcessContent. ProcessContent
 * resolves each id via GameDesignCard and, depending on the card type, moves it out of a locked
 * list into a pool, records an upgrade, or adds a crafting recipe. LoadContent and the Generate
 * methods call Initialize on first use, and the Generate and RandomLocked members draw from the
 * current pools with RNG.Range.
 */
using Nest.Core.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using UntamedTactics.Overworld.Domain.GameDesign.Quests;
using UntamedTactics.Overworld.Domain.GameDesign.WorldSetup;
using UntamedTactics.Overworld;
using UnityEngine;


[CreateAssetMenu(menuName = "Design/PG/Content")]
public class ContentPoolDataCard : ScriptableObject, IContentController
{
    /// <summary>
    /// ProcessContent looks up every unlocked id here, and an id it does not know is silently
    /// ignored.
    /// </summary>
    public GameDesignDataCard GameDesignCard;

    [Header("Default Pools")]

    public List<EncounterDataCard> DefaultBattleEncounterPool;
    public List<EncounterDataCard> DefaultEventEncounterPool;
    public List<EncounterDataCard> DefaultTravellerEncounterPool;

    public List<GemDataCard> DefaultGemPool;
    public List<RuneDataCard> DefaultRunePool;
    public List<ItemDataCard> DefaultItemPool;
    public List<TomeDataCard> DefaultTomePool;

    public List<AbilityDataCard> DefaultAbilityPool;
    public List<HeroDataCard> DefaultHeroPool;
    public List<RuneDataCard> DefaultEliteRunePool;
    public List<LootItemDataCard> DefaultResourcePool;
    public List<QuestDataCard> DefaultPGQuests;
    public List<QuestDataCard> DefaultPGBossQuests;

    [Header("Locked Pools")]

    public List<HeroDataCard> LockedHeroPool;
    public List<LootItemDataCard> LockedItemPool;
    public List<AbilityDataCard> LockedAbilityPool;
    public List<EncounterDataCard> LockedEncounterPool;

    [Header("Recipes")]

    public List<LootItemDataCard> DefaultCraftingRecipes;


    public List<Quest> PGQuestPool { get; private set; }
    public List<Quest> PGBossQuestPool { get; private set; }

    public List<AbilityData> NeutralAbilityPool { get; private set; }

    /// <summary>
    /// Rebuilt on every read by unioning the four encounter pools, so Union's default equality
    /// drops duplicates and the returned list is a fresh copy; adding to it does not change any
    /// pool.
    /// </summary>
    public List<Encounter> EncounterPool => BattleEncounterPool.Cast<Encounter>().Union(EventEncounterPool).Union(TravellerEncounterPool).Union(CharacterEventEncounterPool).ToList();
    public List<BattleEncounter> BattleEncounterPool { get; private set; }
    public List<EventEncounter> EventEncounterPool { get; private set; }
    public List<CharacterEventEncounter> CharacterEventEncounterPool { get; private set; }
    public List<TravellerEncounter> TravellerEncounterPool { get; private set; }
    public List<string> LockedAbilities { get; private set; }
    public List<string> LockedEncounters { get; private set; }
    public List<string> LockedLootItems { get; private set; }
    public List<LootItem> UnlockedCraftingRecipes { get; private set; }

    /// <summary>
    /// Rebuilt on each read from five pools; EliteRunePool is not part of it, so GenerateLootItem
    /// only returns an elite rune if that rune is also in RunePool.
    /// </summary>
    public List<LootItem> LootItemPool => ResourcePool.Union(GemPool).Union(RunePool).Union(ItemPool).Union(TomePool).ToList();
    public List<Gem> GemPool { get; private set; }
    public List<Rune> RunePool { get; private set; }
    public List<Item> ItemPool { get; private set; }
    public List<Tome> TomePool { get; private set; }
    public List<Rune> EliteRunePool { get; private set; }
    public List<LootItem> ResourcePool { get; private set; }
    


    //--------- IContentController -------------------------------------------------
    public List<string> UnlockedContent { get; private set; } = new List<string>();
    public List<string> UnlockedUpgrades { get; private set; }
    public List<string> LockedHeroes { get; private set; }
    public List<string> UnlockedHeroes { get; private set; }

    /// <summary>
    /// Set by Initialize and checked by LoadContent and the Generate methods to build the pools
    /// lazily; the RandomLocked properties do not check it.
    /// </summary>
    private bool initialized = false;

    /// <summary>
    /// Each call rebuilds all pools from the serialized defaults, so unlocks applied earlier are
    /// discarded unless they are passed in again through unlockedContent.
    /// </summary>
    public void Initialize(List<string> unlockedContent = null)
    {
        initialized = true;
        UnlockedContent = new List<string>();
        UnlockedUpgrades = new List<string>();

        // Each "as" cast yields null when a card's DataObject is of another type, and that null is
        // still added to the pool.
        PGQuestPool = DefaultPGQuests.Select(q => q.DataObject as Quest).ToList();
        PGBossQuestPool = DefaultPGBossQuests.Select(q => q.DataObject as Quest).ToList();
        UnlockedHeroes = DefaultHeroPool.Select(h => h.Name).ToList();
        LockedHeroes = LockedHeroPool.Select(h => h.Name).ToList();
        NeutralAbilityPool = DefaultAbilityPool.Select(a => a.DataObject as AbilityData).ToList();
        BattleEncounterPool = DefaultBattleEncounterPool.Select(b => b.DataObject as BattleEncounter).ToList();
        // Event defaults are split by type: SPECIAL encounters go to CharacterEventEncounterPool
        // and all others to EventEncounterPool, the same split ProcessContent applies to later
        // unlocks.
        EventEncounterPool = DefaultEventEncounterPool.Where(b => !(b.Encounter.Type == Encounter.EncounterType.SPECIAL)).Select(b => b.DataObject as EventEncounter).ToList();
        CharacterEventEncounterPool = DefaultEventEncounterPool.Where(b => b.Encounter.Type == Encounter.EncounterType.SPECIAL).Select(b => b.DataObject as CharacterEventEncounter).ToList();
        TravellerEncounterPool = DefaultTravellerEncounterPool.Select(b => b.DataObject as TravellerEncounter).ToList();
        GemPool = DefaultGemPool.Select(g => g.DataObject as Gem).ToList();
        RunePool = DefaultRunePool.Select(r => r.DataObject as Rune).ToList();
        ItemPool = DefaultItemPool.Select(i => i.DataObject as Item).ToList();
        TomePool = DefaultTomePool.Select(i => i.DataObject as Tome).ToList();
        EliteRunePool = DefaultEliteRunePool.Select(e => e.DataObject as Rune).ToList();
        ResourcePool = DefaultResourcePool.Select(r => r.DataObject as LootItem).ToList();
        // Locked lists store card names, while ProcessContent removes entries by the looked-up id,
        // so an entry only leaves its list when its name equals that id.
        LockedAbilities = LockedAbilityPool.Select(a => a.Name).ToList();
        LockedEncounters = LockedEncounterPool.Select(e => e.Name).ToList();
        LockedLootItems = LockedItemPool.Select(l => l.Name).ToList();
        UnlockedCraftingRecipes = DefaultCraftingRecipes.Select(r => r.DataObject as LootItem).ToList();


        // A null or empty list skips the replay. Ids are recorded before they are processed, and
        // nothing here removes duplicates, so an id listed twice is processed twice.
        if(unlockedContent != null && unlockedContent.Any())
        {
            UnlockedContent.AddRange(unlockedContent);
            unlockedContent.ForEach(ProcessContent);
        }
    }

    /// <summary>
    /// Switches on the runtime type of the resolved card. Card types that match no case leave every
    /// pool unchanged, although LoadContent has already recorded the id in UnlockedContent.
    /// </summary>
    private void ProcessContent(string id)
    {
        if (!GameDesignCard.HasDataCard(id)) return;

        DataCard data = GameDesignCard.GetDataCard(id);

        switch(data)
        {
            // Upgrades are only recorded by name and add nothing to any pool.
            case UpgradeDataCard upgrade:
                {
                    UnlockedUpgrades.Add(upgrade.Name);
                    break;
                }
            // Remove does nothing if the hero is absent, but Add always runs, so processing a hero
            // twice lists it twice in UnlockedHeroes.
            case HeroDataCard hero:
                {
                    LockedHeroes.Remove(hero.Name);
                    UnlockedHeroes.Add(hero.Name);
                    break;
                }
            // Gem and rune unlocks become crafting recipes rather than entries in GemPool or
            // RunePool, and the Contains check keeps each recipe in the list once.
            case GemDataCard gem:
                {
                    var loot = gem.DataObject as Gem;
                    if (!UnlockedCraftingRecipes.Contains(loot))
                        UnlockedCraftingRecipes.Add(loot);
                    break;
                }
            case RuneDataCard gem:
                {
                    var loot = gem.DataObject as Rune;
                    if (!UnlockedCraftingRecipes.Contains(loot))
                        UnlockedCraftingRecipes.Add(loot);
                    break;
                }
            // The item is unlocked by dropping its id from LockedLootItems and adding it to its
            // pool; no duplicate check happens here, so the same id could be added twice.
            case ItemDataCard item:
                {
                    LockedLootItems.Remove(id);
                    ItemPool.Add(item.DataObject as Item);
                    break;
                }
            case TomeDataCard item:
                {
                    LockedLootItems.Remove(id);
                    TomePool.Add(item.DataObject as Tome);
                    break;
                }
            // Artefact, gold and upgrade loot all go into ResourcePool, where GenerateArtefact,
            // GenerateGold and GenerateUpgrade pick them out again by runtime type.
            case ArtefactDataCard item:
                {
                    LockedLootItems.Remove(id);
                    ResourcePool.Add(item.DataObject as LootItem);
                    break;
                }
            case GoldDataCard item:
                {
                    LockedLootItems.Remove(id);
                    ResourcePool.Add(item.DataObject as LootItem);
                    break;
                }
            case UpgradesDataCard item:
                {
                    LockedLootItems.Remove(id);
                    ResourcePool.Add(item.DataObject as LootItem);
                    break;
                }
            case BattleEncounterDataCard encounter:
                {
                    // Boss fights are left in LockedEncounters and never enter BattleEncounterPool
                    // through an unlock.
                    if (encounter.IsBossFight) break;
                    LockedEncounters.Remove(id);
                    BattleEncounterPool.Add(data.DataObject as BattleEncounter);
                    break;
                }
            case EventEncounterDataCard encounter:
                {
                    LockedEncounters.Remove(id);
                    // Uses the same SPECIAL split as Initialize, so a special event unlocked later
                    // ends up in the same pool as a default one.
                    if (encounter.Encounter.Type == Encounter.EncounterType.SPECIAL)
                        CharacterEventEncounterPool.Add(data.DataObject as CharacterEventEncounter);
                    else
                        EventEncounterPool.Add(data.DataObject as EventEncounter);
                    break;
                }
            case TravellerEncounterDataCard encounter:
                {
                    LockedEncounters.Remove(id);
                    TravellerEncounterPool.Add(data.DataObject as TravellerEncounter);
                    break;
                }
            case AbilityDataCard encounter:
                {
                    LockedAbilities.Remove(id);
                    NeutralAbilityPool.Add(data.DataObject as AbilityData);
                    break;
                }
        }
    }

    /// <summary>
    /// A first call initializes with no replay. An id already in UnlockedContent returns early, so
    /// each id is processed at most once through this overload.
    /// </summary>
    public void LoadContent(string id)
    {
        if (!initialized)
            Initialize();
        if (UnlockedContent.Contains(id)) return;
        UnlockedContent.Add(id);
        ProcessContent(id);
    }

    public void LoadContent(List<string> ids)
    {
        if(!initialized)
        {
            // Before initialization the whole list goes through Initialize, which does not skip
            // duplicates; afterwards each id passes through the single-id overload, which does
            // skip them.
            Initialize(ids);
            return;
        }
        // Each id goes through the single-id overload, which skips ids already in UnlockedContent.
        ids.ForEach(id => LoadContent(id));
    }

    
    public LootItem GenerateLootItem(Rarity maxRarity = Rarity.Mythic)
    {
        if (!initialized)
            Initialize();

        // Compares the Rarity enum values, so declaration order decides what counts as "at most
        // maxRarity". The index pick assumes at least one item passes the filter.
        var items = LootItemPool.Where(r => r.Rarity <= maxRarity).ToArray();
        return items[RNG.Range(0, items.Length)];
    }

    public LootItem GenerateLootItemOfRarity(Rarity rarity)
    {
        if (!initialized)
            Initialize();

        // Keeps only exact matches, so a rarity with no items in any loot pool leaves an empty
        // array to index.
        var items = LootItemPool.Where(r => r.Rarity == rarity).ToArray();
        return items[RNG.Range(0, items.Length)];
    }

    public Gem GenerateGem(Rarity minRarity = Rarity.Common, Rarity maxRarity = Rarity.Mythic)
    {
        if (!initialized)
            Initialize();

        // Both rarity bounds are inclusive; for example, passing the same value for minRarity and
        // maxRarity draws only gems of that exact rarity.
        var items = GemPool.Where(r => r.Rarity >= minRarity && r.Rarity <= maxRarity).ToArray();
        return items[RNG.Range(0, items.Length)];
    }

    public Rune GenerateRune(Rarity minRarity = Rarity.Common, Rarity maxRarity = Rarity.Mythic)
    {
        if (!initialized)
            Initialize();

        var items = RunePool.Where(r => r.Rarity >= minRarity && r.Rarity <= maxRarity).ToArray();
        return items[RNG.Range(0, items.Length)];
    }

    public Item GenerateItem(Rarity minRarity = Rarity.Common, Rarity maxRarity = Rarity.Mythic)
    {
        if (!initialized)
            Initialize();

        var items = ItemPool.Where(r => r.Rarity >= minRarity && r.Rarity <= maxRarity).ToArray();
        return items[RNG.Range(0, items.Length)];
    }

    public Tome GenerateTome(Rarity minRarity = Rarity.Common, Rarity maxRarity = Rarity.Mythic)
    {
        if (!initialized)
            Initialize();

        var items = TomePool.Where(r => r.Rarity >= minRarity && r.Rarity <= maxRarity).ToArray();
        return items[RNG.Range(0, items.Length)];
    }

    public GoldLoot GenerateGold(Rarity minRarity = Rarity.Common, Rarity maxRarity = Rarity.Mythic)
    {
        if (!initialized)
            Initialize();

        // Filters ResourcePool by runtime type alone, and the "as" cast cannot fail because every
        // element already passed the "is" test.
        var items = ResourcePool.Where(r => r is GoldLoot).ToArray();
        return items[RNG.Range(0, items.Length)] as GoldLoot;
    }

    public Artefact GenerateArtefact(Rarity minRarity = Rarity.Common, Rarity maxRarity = Rarity.Mythic)
    {
        if (!initialized)
            Initialize();

        // Like GenerateGold, this draws from the artefacts that sit in ResourcePool, either from
        // the defaults or added by ArtefactDataCard unlocks.
        var items = ResourcePool.Where(r => r is Artefact).ToArray();
        return items[RNG.Range(0, items.Length)] as Artefact;
    }

    public UpgradeLoot GenerateUpgrade(Rarity minRarity = Rarity.Common, Rarity maxRarity = Rarity.Mythic)
    {
        if (!initialized)
            Initialize();

        // Picks among the UpgradeLoot entries of ResourcePool, which UpgradesDataCard unlocks can
        // extend.
        var items = ResourcePool.Where(r => r is UpgradeLoot).ToArray();
        return items[RNG.Range(0, items.Length)] as UpgradeLoot;
    }

    /// <summary>
    /// These properties read lists that only Initialize creates and never trigger it themselves, so
    /// they need an earlier Initialize, LoadContent or Generate call.
    /// </summary>
    public string RandomLockedAbility => LockedAbilities[RNG.Range(0, LockedAbilities.Count)];
    public string RandomLockedItem => LockedLootItems[RNG.Range(0, LockedLootItems.Count)];
    public string RandomLockedEncounter => LockedEncounters[RNG.Range(0, LockedEncounters.Count)];
}
