/*
 * Builds a new overworld Session (party, world regions, story, camp, setup) from
 * inspector-assigned data cards, then fills regions and their path nodes with quests, encounters
 * and rewards drawn from the SessionController's content pools. Generation branches on campaign
 * versus adventure mode: campaign reads regions, paths and quests from the active chapter, while
 * adventure mode reads them from the prologue or full adventure card. Pool pickers filter by
 * region and skip names already listed in the active session's UsedPGAssets, recording each new
 * pick there so later calls avoid it. When nothing unused is left they log a warning and reuse an
 * entry instead of failing. PopulateRegion lays out a region's encounter slots, and
 * PopulateRegionEncounter later resolves one slot into a concrete encounter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nest.Core.Util;
using UnityEngine;
using UntamedTactics.Overworld.Domain;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using UntamedTactics.Overworld.Domain.GameDesign.Quests;
using UntamedTactics.Overworld.Domain.GameDesign.Region;
using UntamedTactics.Overworld.Domain.GameDesign.WorldSetup;
using UntamedTactics.Overworld.Domain.GameDesign.Camp;
using UntamedTactics.Overworld.Domain.SaveState;

/// <summary>
///     Holds information that the game may use in a session
/// </summary>
[CreateAssetMenu(menuName = "Design/PG/Session")]
public class PGSessionDataCard : SessionDataCard, IWorldBuilder
{
    /// <summary>
    /// Needed by nearly every member: it supplies the API, content pools, data card lookup, the
    /// campaign and full-version flags, and the current session.
    /// </summary>
    public SessionController SessionController;

    [Header("PG Settings")]
    public IntReference StartingGold;
    /// <summary>
    /// Hero data cards whose DataObjects, cast to Hero, become the starting party.
    /// </summary>
    public List<HeroDataCard> Party;

    [Header("World")]
    public CampDataCard Camp;
    /// <summary>
    /// Chosen by the Adventure property: the prologue card when the build is not the full version,
    /// the full card otherwise.
    /// </summary>
    public AdventureDataCard AdventurePrologue;
    public AdventureDataCard AdventureFull;
    /// <summary>
    /// Path names already handed out by GetRandomPath. It is local to this asset, cleared at the
    /// start of every Instance build, and separate from the session-stored list that the encounter
    /// and quest pickers use.
    /// </summary>
    private List<string> usedAssets = new List<string>();

    [HideInInspector]
    public AdventureDataCard Adventure
    {
        get
        {
            return !SessionController.IsFullVersion ? AdventurePrologue : AdventureFull;
        }
    }

    /// <summary>
    /// Each read builds a fresh Session. Party, World, Story, Camp and Setup are produced in
    /// initializer order, and the party location is set afterwards because it depends on the
    /// story's campaign.
    /// </summary>
    protected override DataObject Instance
    {
        get
        {
            // Resets path tracking so a new session can reuse paths that an earlier build took.
            usedAssets.Clear();
            var session = new Session
            {
                Party = GetParty(),
                World = GenerateWorld(),
                Story = GenerateStory(),
                Camp = GenerateCamp(),
                DisplayName = DisplayName,
                Name = Name,
                Setup = GenerateSetup()
            };

            var activeChapter = session.Story.Campaign.ActiveChapter;
            // A campaign with an unfinished active chapter starts the party at that chapter's
            // default location. Adventure mode, a missing chapter or a finished chapter all start
            // on the overworld.
            if (SessionController.isCampaign && activeChapter is not null && activeChapter.IsComplete == false)
            {
                session.Party.Location = activeChapter.DefaultPartyLocation;
            }
            else
            {
                session.Party.Location = PartyLocation.Overworld;
            }

            return session;
        }
    }

    private OverworldAPI API
    {
        get
        {
            return SessionController.API;
        }
    }

    /// <summary>
    /// Exclusion list for events, travellers, battles, maps and PG quests. It lives on the API's
    /// active session world, not on the World that Instance builds, so marks persist with the
    /// session that is currently active.
    /// </summary>
    private List<string> syncedUsedAssets
    {
        get
        {
            return API.ActiveSession.World.UsedPGAssets;
        }
    }

    private SessionSetup GenerateSetup()
    {
        // In campaign mode with an active chapter, the chapter's requirement wins; otherwise the
        // adventure's RequiredRegions value is used.
        var setup = new SessionSetup
        {
            RegionsRequired = (SessionController.isCampaign && API.Campaign.ActiveChapter != null)
                ? API.Campaign.ActiveChapter.RegionsRequired : Adventure.RequiredRegions,
        };

        return setup;
    }

    private EventEncounter GenerateRandomEventEncounter(Region region)
    {
        // Only events available in the region's Name are kept. The list passes through Randomize
        // before the unused filter, so First below takes the head of that order.
        var eventEncounters = SessionController.ContentPool.EventEncounterPool.Where(x => x.AvailableInRegion(region.Name)).ToList().Randomize().ToList();
        
        var unusedEvents = eventEncounters.Where(q => !this.syncedUsedAssets.Contains(q.Name)).ToList();

        // When every candidate is already used, the head of the region-filtered list is reused and
        // nothing new is recorded. If no event is available in the region at all, indexing the
        // empty list throws.
        if (!unusedEvents.Any())
        {
            UnityEngine.Debug.LogWarning("[PG] Using duplicate optional event quest");
            return eventEncounters[0];
        }
        else
        {
            var q = unusedEvents.First();
            
            syncedUsedAssets.Add(q.Name);

            return q;
        }
    }

    private CharacterEventEncounter GenerateRandomCharacterEventEncounter(Region region)
    {
        // Candidates are limited to events whose Hero name matches someone in the current
        // session's party.
        var heroes = SessionController.CurrentSession.Party.Heroes.Select(h => h.Name).ToList();

        var encounters = SessionController.ContentPool.CharacterEventEncounterPool.Where(x => heroes.Contains(x.Hero.Name)).ToList().Randomize().ToList();
        var charEventEncounters = encounters.Where(q => !syncedUsedAssets.Contains(q.Name)).ToList();

        // Null comes back only when the whole pool is empty. GeneratePGEncounter treats null as a
        // request for a plain event instead.
        if (!charEventEncounters.Any())
        {
            if (SessionController.ContentPool.CharacterEventEncounterPool.Count == 0)
            {
                Debug.LogWarning("[PG] No Character Events found");
                return null;
            }

            Debug.LogWarning("[PG] Using default Character Event");
            // This fallback is the first pool entry regardless of party membership or region.
            return SessionController.ContentPool.CharacterEventEncounterPool[0];
        }
        else
        {
            var q = charEventEncounters.First();

            syncedUsedAssets.Add(q.Name);

            return q;
        }
    }

    private TravellerEncounter GenerateRandomTravellerEncounter(Region region)
    {
        // Same filter-then-exclude steps as the event picker, applied to the traveller pool. An
        // empty region-filtered list makes the fallback index throw.
        var eventEncounters = SessionController.ContentPool.TravellerEncounterPool.Where(x => x.AvailableInRegion(region.Name)).ToList().Randomize().ToList();
        var unusedEvents = eventEncounters.Where(q => !syncedUsedAssets.Contains(q.Name)).ToList();

        if (!unusedEvents.Any())
        {
            Debug.LogWarning("[PG] Using duplicate optional event quest");
            return eventEncounters[0];
        }
        else
        {
            var q = unusedEvents.First();
            this.syncedUsedAssets.Add(q.Name);

            return q;
        }
    }

    private BattleEncounter GenerateRandomMysteryBattleEncounter(Region region)
    {
        // Mystery battles always ask for the DefeatAllEnemies win condition.
        return GenerateRandomBattleEncounterOfWinCondition(region, WinCondition.DefeatAllEnemies);
    }

    private BattleEncounter GenerateRandomBattleEncounterOfWinCondition(Region region, WinCondition winCondition)
    {
        // Battles must match both the requested win condition and the region.
        var encounters = SessionController.ContentPool.BattleEncounterPool.Where(b => b.WinCondition == winCondition && b.AvailableInRegion(region.Name))
            .ToList().Randomize().ToList();

        if (!encounters.Any())
        {
            // With no match, the whole battle pool becomes the candidate list, ignoring both
            // region and win condition and in pool order.
            encounters = SessionController.ContentPool.BattleEncounterPool;
        }

        var unusedBattleEncounters = encounters.Where(q => !syncedUsedAssets.Contains(q.Name)).ToList();

        if (!unusedBattleEncounters.Any())
        {
            Debug.LogWarning($"[PG] Using duplicate battle for Region {region.DisplayName} and win condition {winCondition}");
            return encounters[0];
        }
        else
        {
            var q = unusedBattleEncounters.First();

            syncedUsedAssets.Add(q.Name);
            // The map name is marked too, keeping it in the same exclusion list as encounter
            // names.
            syncedUsedAssets.Add(q.Map.Name);

            return q;
        }

    }

    private PathDataCard GetPath(string name)
    {
        return SessionController.GetDataCard(name) as PathDataCard;
    }

    private PathDataCard GetRandomPath(int questCount = 0, Region region = null)
    {
        // Adventure mode offers the adventure's paths; campaign mode offers the active chapter's
        // AvailablePaths names, each resolved through GetPath.
        var pNames = SessionController.isCampaign is false
            ? Adventure.Paths.Select(p => p.Name).ToList()
            : API.Campaign.ActiveChapter.AvailablePaths.ToList();

        // Keeps paths with room for at least questCount quest nodes. Example: questCount 3 drops a
        // path with QuestPositions 2.
        var dataCards = pNames.Select(GetPath).Where(p => p.QuestPositions >= questCount).ToList().Randomize().ToList();

        if (!dataCards.Any())
        {
            Debug.LogWarning($"There is no path with at least {questCount} quest positions.");
            // If no path is large enough, any listed path is returned, so the caller must cope
            // with fewer quest positions than it asked for.
            return pNames.Select(GetPath).ToList().Randomize().ToList().First();
        }

        // Region-specific selection applies only in campaign mode and bypasses usedAssets, so such
        // paths are neither excluded nor recorded.
        if (region != null && SessionController.isCampaign)
        {
            // get the path only in this region
            var pathsForThisRegionOnly = dataCards.Where(p => p.AvailableInRegion(region.Name)).ToList();

            if (!pathsForThisRegionOnly.Any())
            {
                Debug.LogWarning($"There is no path specific to the {region.DisplayName} Region in this Chapter of the Campaign.");
                // The fallback redraws from every large-enough path. That list equals dataCards
                // and is known to be non-empty here, so First cannot fail.
                return pNames.Select(GetPath).Where(p => p.QuestPositions >= questCount).ToList().Randomize().ToList().First();
            }

            return pathsForThisRegionOnly.First();
        }

        // Adventure mode and region-less calls prefer a path not yet handed out during this
        // Instance build.
        var unusedPaths = dataCards.Where(p => !usedAssets.Contains(p.Name)).ToList();

        if (!unusedPaths.Any())
        {
            Debug.LogWarning("[PG] Reusing path");
            return dataCards.First();
        }
        else
        {
            var p = unusedPaths.First();
            usedAssets.Add(p.Name);

            return p;
        }
    }

    private Party GetParty()
    {
        // New parties always start at level 1 with zero experience, stealth and threat, a 100
        // experience cap and gold taken from StartingGold.
        var party = new Party
        {
            Experience = 0,
            Gold = StartingGold.Value,
            Level = 1,
            Stealth = 0,
            Threat = 0,
            MaxExperience = 100,
            Heroes = Party.Select(h => h.DataObject as Hero).ToList(),
            DisplayName = "PG Generated Session"
        };

        return party;
    }

    private Camp GenerateCamp()
    {
        return Camp.DataObject as Camp;
    }

    private List<Region> GenerateRegions()
    {
        // Reads the active chapter first, then discards it outside campaign mode so that adventure
        // mode never uses chapter regions.
        Chapter activeChapter = API.Campaign.ActiveChapter;
        if (SessionController.isCampaign is false)
        {
            activeChapter = null;
        }

        List<string> regionsInAdventureMode = new();

        if (activeChapter is not null)
        {
            regionsInAdventureMode = activeChapter.AvailableRegions.ToList();
        }
        else
        {
            regionsInAdventureMode = Adventure.Regions.Select(r => r.DataObject.Name).Randomize().ToList();
        }

        // Each region name is resolved through its data card into a Region, and the resulting list
        // is passed through Randomize again.
        return regionsInAdventureMode.Select(r => SessionController.GetDataCard(r).DataObject as Region).Randomize().ToList();
    }

    private World GenerateWorld()
    {
        var world = new World
        {
            Regions = GenerateRegions(),
            UsedPGAssets = new List<string>()
        };

        return world;
    }

    private Story GenerateStory()
    {
        var story = new Story
        {
            Campaign = SessionController.API.Campaign
        };

        return story;
    }

    private Encounter GeneratePGEncounter(Region region, Encounter.EncounterType type)
    {
        switch (type)
        {
            case Encounter.EncounterType.Event:
                return GenerateRandomEventEncounter(region);
            case Encounter.EncounterType.Battle:
                return GenerateRandomMysteryBattleEncounter(region);
            case Encounter.EncounterType.Traveler:
                // The traveller counter on the current session rises before the pick, and it rises
                // even when the pick falls back to a reused traveller.
                SessionController.CurrentSession.World.TravelersEncountered++;
                return GenerateRandomTravellerEncounter(region);
            case Encounter.EncounterType.CharacterEvent:
                var charEvent = GenerateRandomCharacterEventEncounter(region);
                // A null character event, which happens only when that pool is empty, is replaced
                // by a regular event for the same region.
                return (charEvent != null ? charEvent : (Encounter)GenerateRandomEventEncounter(region));
            case Encounter.EncounterType.None:
            default:
                return GenerateRandomMysteryBattleEncounter(region);
        }
    }

    // Generate the quest from the stated DataBuckets and stated Region
    public Quest GeneratePGQuest(Region region)
    {
        Debug.Log($"[PG] Generating PG quest for Region {region.DisplayName}");

        // Quests are matched on RegionName equal to the region's Name. An empty match list makes
        // the random fallback fail, because it indexes preQuests with a count of zero.
        var preQuests = SessionController.ContentPool.PGQuestPool.Where(q => q.RegionName == region.Name).ToList();
        var allQuests = preQuests.Where(q => !syncedUsedAssets.Contains(q.Name)).ToList();

        Quest quest;
        if (!allQuests.Any())
        {
            Debug.LogWarning($"[PG] Using duplicate optional event quest (total:{preQuests.Count})");
            quest = preQuests[RNG.Range(0, preQuests.Count)];
        }
        else
        {
            quest = allQuests.First();
            syncedUsedAssets.Add(quest.Name);
        }

        // Writes onto the pooled Quest object itself, so the region name stays on that object.
        quest.RegionName = region.Name;

        return quest;
    }

    // Generate the boss encounter.
    public BattleEncounter GenerateBossEncounter()
    {
        Debug.Log($"[Quest] Boss quest being generated");

        // Will create the boss encounters differently if Campaign mode
        var bossQuest = API.Campaign.ActiveQuest ?? SessionController.CurrentSession.Story.Campaign.ActiveQuest;
        if (SessionController.isCampaign == false)
        {
            bossQuest = null;
        }
        
        // An existing quest is kept only if it is present, unfinished and already flagged as the
        // last boss; anything else is rebuilt below.
        if (bossQuest == null || bossQuest.IsComplete || bossQuest.IsLastBoss == false)
        {
            Debug.Log("[Quest] Active quest is null, complete or not LastBoss");

            var ch = API.Campaign.ActiveChapter;
            if (SessionController.isCampaign) // campaign mode boss encounters.
            {
                Debug.Log($"[Boss] Quest completion error. Completing all Regions and Quests, and providing last Boss encounter.");

                SessionController.API.CompleteAllRegions();
                // Chapters are force-completed only when the broken quest is not one of the last
                // two; a missing active quest counts as not being one of them.
                if (bossQuest?.Name != ch.Quests.Last().Name && (ch.Quests.Count < 2 || bossQuest?.Name != ch.Quests[ch.Quests.Count - 2].Name))
                {
                    ch.CompleteChapterUntilLastBoss();
                }
                // The chapter's final quest becomes the boss and is reopened if it was already
                // marked complete.
                bossQuest = ch.Quests.Last();
                if (bossQuest.IsComplete)
                {
                    bossQuest.IsComplete = false;
                }
            }
            else // adventure mode
            {
                Debug.Log($"[Quest] Generating Adventure Mode Boss.");
                bossQuest = SessionController.ContentPool.PGBossQuestPool[RNG.Range(0, SessionController.ContentPool.PGBossQuestPool.Count)];
            }

            // Storing the result in PGQuest and flagging it IsLastBoss lets the next call keep it
            // instead of rebuilding it.
            API.ActiveStory.PGQuest = bossQuest;
            API.ActiveStory.PGQuest.IsLastBoss = true;
        }

        Debug.Log($"[Quest] Generated Boss quest: {bossQuest.DisplayName}");
        // Return the associated quest
        return SessionController.GetDataCard(bossQuest.EncounterName).DataObject as BattleEncounter;
    }

    private Encounter.EncounterType DetermineEncounterType(Region region, PathNode node)
    {
        switch (node.EncounterType)
        {
            case PathNode.PGEncounterType.Auto:
                // Battle is listed twice, so an index draw over these four entries picks Battle
                // twice as often as Event or CharacterEvent. Traveler is never produced by Auto.
                var types = new List<Encounter.EncounterType>
                { Encounter.EncounterType.Battle, Encounter.EncounterType.Battle, Encounter.EncounterType.Event, 
                    Encounter.EncounterType.CharacterEvent };
                
                return types[RNG.Range(0, types.Count)];
            case PathNode.PGEncounterType.Event:
                return Encounter.EncounterType.Event;
            case PathNode.PGEncounterType.Battle:
                return Encounter.EncounterType.Battle;
            case PathNode.PGEncounterType.Traveller:
                return Encounter.EncounterType.Traveler;
            case PathNode.PGEncounterType.CharacterEvent:
                return Encounter.EncounterType.CharacterEvent;
            case PathNode.PGEncounterType.None:
                return Encounter.EncounterType.None;
        }

        // Any node type not handled above falls through to Battle.
        return Encounter.EncounterType.Battle;
    }

    private WinCondition DetermineWinCondition(RegionEncounter regionEncounter)
    {
        // Bands of 20: for example 7 gives EscapeSurvive, 35 gives SurviveEnemyReinforcements, 55
        // gives DefeatElites, and 60 or more gives DefeatAllEnemies.
        var x = RNG.Range(0, 100);
        WinCondition wc;

        if (x < 20)
        {
            wc = WinCondition.EscapeSurvive;
        }
        else if (x >= 20 && x < 40)
        {
            wc = WinCondition.SurviveEnemyReinforcements;
        }
        else if (x >= 40 && x < 60)
        {
            wc = WinCondition.DefeatElites;
        }
        else
        {
            wc = WinCondition.DefeatAllEnemies;
        }

        // The chosen condition is also written into the region encounter, where
        // PopulateRegionEncounter later reads it to pick a matching battle.
        regionEncounter.WinCondition = wc;
        return wc;
    }

    private RegionEncounter GenerateRegionEncounter(Region region, PathNode node)
    {
        var encounter = new RegionEncounter()
        {
            FollowupEncounters = node.Connections.ToList(),
            IsHidden = node.IsHidden,
            Location = node.Location,
            Name = node.Location,
            DisplayName = node.Location,
            IsRewarded = false,
            EncounterType = DetermineEncounterType(region, node)
        };

        // Exit nodes and the node located at "End" get a None-type common reward up front.
        // GenerateRegionEncounterRewards then leaves them alone because Reward is already set.
        if (node.IsExitPoint || encounter.Location == "End")
        {
            encounter.Reward = API.LootController.GenerateEncounterReward(EncounterReward.EncounterRewardType.None, Rarity.Common);
        }

        return encounter;
    }

    private void GenerateRegionEncounterRewards(RegionEncounter encounter)
    {
        // An existing reward is never replaced.
        if (encounter.Reward != null)
        {
            return;
        }

        // Only battles receive a reward here; other encounter types stay without one.
        if (encounter.EncounterType == Encounter.EncounterType.Battle)
        {
            var winCondition = DetermineWinCondition(encounter);

            // Reinforcement battles give an uncommon character pick and every other battle gives a
            // common one. DetermineWinCondition does not return DefeatBoss.
            if (winCondition == WinCondition.DefeatBoss || winCondition == WinCondition.SurviveEnemyReinforcements)
            {
                encounter.Reward = API.LootController.GenerateEncounterReward(EncounterReward.EncounterRewardType.CharacterPick, Rarity.Uncommon);
                return;
            }

            encounter.Reward = API.LootController.GenerateEncounterReward(EncounterReward.EncounterRewardType.CharacterPick, Rarity.Common);
        }
    }

    public void PopulateRegion(Region region)
    {
        // The region's quest chain from the API is padded below with a single quest when it is
        // empty.
        var questChain = API.GetQuestChainInRegion(region.Name);

        // if the quest chain is 0, get current quest instead (assumes if there is a quest, it should be in this region)
        if (questChain.Count == 0)
        {
            // An existing story PGQuest is reused; otherwise one is drawn from the region's quest
            // pool and stored back in PGQuest.
            var bossQuest = API.ActiveStory.PGQuest;

            // If no quest set, generate new one
            if (bossQuest == null)
            {
                // In case no quest chain, load a quest from the pool
                bossQuest = GeneratePGQuest(region);
                API.ActiveStory.PGQuest = bossQuest;
            }

            questChain.Add(bossQuest);
        }

        // Example: a chain of 12 quests asks for a path with 10 positions. If the returned path
        // offers only 6, the second clamp gives min(6, 12) = 6, so only 6 quests are placed.
        var questChainLength = Mathf.Clamp(questChain.Count, 1, 10); // cap the number of quests
        var path = GetRandomPath(questChainLength, region);
        questChainLength = Mathf.Clamp(questChainLength, 1, Math.Min(path.QuestPositions, questChain.Count));

        Debug.Log($"[PG] Quest chain in region {region.DisplayName}: {questChainLength}/{questChain.Count}");

        // The path name is stored and the encounter list rebuilt, so repeat calls replace earlier
        // layouts instead of adding to them.
        region.AssignedPath = path.Name;
        region.RegionEncounters = new List<RegionEncounter>();

        var pathGen = path.Nodes;

        // Nodes are visited by descending Priority, so higher-priority quest nodes are filled
        // first.
        pathGen.OrderByDescending(n => n.Priority).ToList().ForEach(n =>
        {
            var encounter = GenerateRegionEncounter(region, n);

            if (encounter.EncounterType != Encounter.EncounterType.None)
            {
                // Quest nodes consume the chain from its end: with three quests, the first quest
                // node gets index 2, then 1, then 0. Later quest nodes get no quest once the count
                // reaches zero.
                if (n.IsQuestNode && questChainLength > 0)
                {
                    encounter.IsQuest = true;

                    var encounterFromQuest = SessionController.GetDataCard(questChain[--questChainLength].EncounterName).DataObject as Encounter;
                    encounter.Encounter = encounterFromQuest;

                    if (encounterFromQuest is BattleEncounter)
                    {
                        encounter.EncounterType = Encounter.EncounterType.Battle;

                        encounter.WinCondition = (encounterFromQuest as BattleEncounter).WinCondition;
                    }
                    else
                    {
                        // Any non-battle quest encounter is labelled Event, including character or
                        // traveller encounters.
                        encounter.EncounterType = Encounter.EncounterType.Event;
                    }
                }
            }

            // Rewards are decided after the quest override, so a quest node resolved as a battle
            // is treated as a battle here.
            GenerateRegionEncounterRewards(encounter);

            region.RegionEncounters.Add(encounter);
        });
    }

    public void PopulateRegionEncounter(Region region, RegionEncounter re)
    {
        // Nothing is done for missing arguments, slots that already have an encounter, or slots
        // typed None.
        if (region is null || re is null)
        {
            return;
        }
        if (re.Encounter != null)
        {
            return;
        }

        // ignore unknown ones...
        if (re.EncounterType == Encounter.EncounterType.None)
        {
            return;
        }

        var quest = API.ActiveQuest;
        if (quest != null && quest.IsComplete && SessionController.isCampaign)
        {
            // quest is complete.  therefore find the next quest
            quest = SessionController.Account.Campaign.ActiveQuest;
        }

        // The slot takes the quest encounter only when it is a quest slot and the quest belongs to
        // this region and is unfinished. Otherwise it falls through to random generation.
        if (re.IsQuest == true && quest != null && quest.RegionName == region.Name && quest.IsComplete == false)
        {
            // this is the quest node
            // Quest Generation

            re.Encounter = SessionController.GetDataCard(quest.EncounterName).DataObject as Encounter;
            switch (re.Encounter)
            {
                case BattleEncounter:
                    re.EncounterType = Encounter.EncounterType.Battle;
                    break;
                case CharacterEventEncounter:
                    re.EncounterType = Encounter.EncounterType.CharacterEvent;
                    break;
                case EventEncounter:
                    re.EncounterType = Encounter.EncounterType.Event;
                    break;
                case TravellerEncounter:
                    re.EncounterType = Encounter.EncounterType.Traveler;
                    break;
                default:
                    // Reached for a null cast result or any other Encounter type; since
                    // BattleEncounter is caught above, this always gives Event.
                    re.EncounterType = re.Encounter is BattleEncounter
                        ? Encounter.EncounterType.Battle
                        : Encounter.EncounterType.Event;
                    break;
            }

            return;
        }

        // Encounter generation
        var encounter = re.EncounterType == Encounter.EncounterType.Battle
            ? GenerateRandomBattleEncounterOfWinCondition(region, re.WinCondition)
            : GeneratePGEncounter(region, re.EncounterType);

        // A null result stops here with an exception instead of leaving the slot without an
        // encounter.
        if (encounter == null)
        {
            throw new InvalidOperationException("Generated encounter is null");
        }

        re.Encounter = encounter;
    }
}
