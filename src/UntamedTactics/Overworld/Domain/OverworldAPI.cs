using System;
using System.Collections.Generic;
using System.Linq;
using Nest.Core.SaveLoad;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;
using UntamedTactics.Overworld.Domain.GameDesign.Camp;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using UntamedTactics.Overworld.Domain.GameDesign.Quests;
using UntamedTactics.Overworld.Domain.GameDesign.Region;
using UntamedTactics.Overworld.Domain.GameDesign.WorldSetup;
using UntamedTactics.Overworld.Domain.SaveState;
using Camp = UntamedTactics.Overworld.Domain.GameDesign.Camp.Camp;
using Campaign = UntamedTactics.Overworld.Domain.GameDesign.Campaign.Campaign;

namespace UntamedTactics.Overworld.Domain
{
    /// <summary>
    /// The rules of the overworld: the run's state, travel, encounters, currencies, heroes and
    /// loot. It reads the account and the run through the session controller each time, so it
    /// always works on the loaded ones; Initialize must be called after a new run is placed there.
    /// All costs are paid in gold (the Depth currency).
    /// </summary>
    public class OverworldAPI
    {
        /// <summary>
        /// The highest Order and Chaos values.
        /// </summary>
        public const int MaxAlignmentLevel = 100;

        /// <summary>
        /// Gift track experience per gift track level.
        /// </summary>
        public const int GiftTrackExperiencePerLevel = 100;

        private readonly ISessionController sessionController;
        private readonly IGameDataController gameDataController;
        private readonly IWorldBuilder worldBuilder;
        private readonly BaseAchievementsController achievementsController;

        //! EVENTS

        /// <summary>
        /// Gold gained (negative when spent) and the new total.
        /// </summary>
        public Action<int, int> OnGainGold;

        /// <summary>
        /// Upgrades gained (negative when spent) and the new total.
        /// </summary>
        public Action<int, int> OnGainUpgrades;

        /// <summary>
        /// Artefacts gained (negative when spent) and the new total.
        /// </summary>
        public Action<int, int> OnGainArtefacts;

        /// <summary>
        /// Experience gained, the party's experience towards the next level, and the party level.
        /// </summary>
        public Action<int, int, int> OnChangeExperience;

        /// <summary>
        /// Order added (negative when lost) and the new value.
        /// </summary>
        public Action<int, int> OnChangeStealthLevel;

        /// <summary>
        /// Chaos added (negative when lost) and the new value.
        /// </summary>
        public Action<int, int> OnChangeThreatLevel;

        public OverworldAPI(ISessionController sessionController, IGameDataController gameDataController,
            IContentController contentController, IWorldBuilder worldBuilder,
            BaseAchievementsController achievementsController)
        {
            this.sessionController = sessionController;
            this.gameDataController = gameDataController;
            this.contentController = contentController;
            this.worldBuilder = worldBuilder;
            this.achievementsController = achievementsController;

            Initialize();
        }

        /// <summary>
        /// Binds the API to the run now loaded: the loot controller starts afresh for it.
        /// </summary>
        public void Initialize()
        {
            LootController = new LootController(contentController);
        }

        #region STATE

        /// <summary>
        /// The unlocked content of the account.
        /// </summary>
        public IContentController contentController { get; }

        public ILootController LootController { get; private set; }

        private Account Account => sessionController.Account;

        /// <summary>
        /// The account's campaign.
        /// </summary>
        public Campaign Campaign => Account?.Campaign;

        public Progression Progression => Account?.Progression;

        public Session ActiveSession => sessionController.CurrentSession;

        public Party ActiveParty => ActiveSession?.Party;

        public Story ActiveStory => ActiveSession?.Story;

        /// <summary>
        /// The campaign's active quest in a campaign run, the story's generated quest otherwise;
        /// null when there is none.
        /// </summary>
        public Quest ActiveQuest
        {
            get
            {
                var session = ActiveSession;
                if (session == null)
                {
                    return null;
                }

                return session.IsCampaign ? Campaign?.ActiveQuest : session.Story?.PGQuest;
            }
        }

        public List<Region> Regions => ActiveSession?.World?.Regions;

        /// <summary>
        /// The region whose Name or DisplayName is the given one, or null.
        /// </summary>
        public Region GetRegionByName(string name)
        {
            return Regions?.FirstOrDefault(r => r != null && (r.Name == name || r.DisplayName == name));
        }

        /// <summary>
        /// The region being visited, or null on the map.
        /// </summary>
        public Region CurrentRegion
        {
            get
            {
                var regionName = ActiveParty?.RegionName;
                if (string.IsNullOrEmpty(regionName))
                {
                    return null;
                }

                return Regions?.FirstOrDefault(r => r != null && r.Name == regionName);
            }
        }

        /// <summary>
        /// The node of the current region the party stands on, or null.
        /// </summary>
        public RegionEncounter CurrentRegionEncounter
        {
            get
            {
                var location = ActiveParty?.RegionLocation;
                if (string.IsNullOrEmpty(location))
                {
                    return null;
                }

                return CurrentRegion?.RegionEncounters?.FirstOrDefault(e => e != null && e.Name == location);
            }
        }

        /// <summary>
        /// At the camp with no encounter current (the last camp quest just done), the next quest
        /// waiting at a building makes its encounter the current one.
        /// </summary>
        public Encounter CurrentEncounter
        {
            get
            {
                if (ActiveSession?.CurrentEncounter == null && ActiveParty?.Location == PartyLocation.Camp)
                {
                    SelectCampQuestEncounter();
                }

                return ActiveSession?.CurrentEncounter;
            }
        }

        public Camp Camp => ActiveSession?.Camp;

        public List<Building> AllBuildings => Camp?.Buildings;

        /// <summary>
        /// The run's boss battle once generated, else null.
        /// </summary>
        public BattleEncounter BossEncounter => ActiveSession?.World?.LastBossEncounter as BattleEncounter;

        #endregion

        #region NAVIGATION

        public void VisitMap()
        {
            RequireParty().Location = PartyLocation.Map;
        }

        /// <summary>
        /// Goes to the camp; a pending camp visit is used up. Arriving restocks the camp's vendors,
        /// the tribute chest is filled for the run (until it is looted), and a quest waiting at a
        /// camp building makes its encounter the current one.
        /// </summary>
        public void VisitCamp()
        {
            var party = RequireParty();
            var arriving = party.Location != PartyLocation.Camp;
            party.Location = PartyLocation.Camp;
            party.CampVisitPending = false;

            var camp = Camp;
            if (arriving)
            {
                // The camp's vendors stock up for each visit; their wares then stay until the
                // party leaves.
                foreach (var building in AllBuildings ?? new List<Building>())
                {
                    if (building != null && building.HasVendor && building.Vendor != null)
                    {
                        building.Vendor.RefreshStock(LootController, 0, 0, 0, 0, 0);
                    }
                }
            }

            if (camp != null && !party.HasLootedTribute && (camp.TributeChest == null || camp.TributeChest.Count == 0))
            {
                camp.TributeChest = TributeLoot();
            }

            SelectCampQuestEncounter();
        }

        /// <summary>
        /// The tribute of the run: the active chapter's rewards in a campaign, otherwise one
        /// rune, gem, item or tome of the content pool.
        /// </summary>
        private List<LootItem> TributeLoot()
        {
            var names = ActiveSession.IsCampaign ? Campaign?.ActiveChapter?.Rewards ?? new List<string>() : new List<string>();
            if (names.Count == 0)
            {
                var pool = (contentController.LootItemPool ?? new List<LootItem>())
                    .Where(l => l is Rune || l is Gem || l is Item || l is Tome).ToList();
                if (pool.Count > 0)
                {
                    names = new List<string> { pool[Nest.Core.Util.RNG.Range(0, pool.Count)].Name };
                }
            }

            return names.Select(n => gameDataController.GetDefaultLoot(n)).Where(l => l != null).ToList();
        }

        /// <summary>
        /// The open active quest that is played at a camp building, or null.
        /// </summary>
        private Quest CampQuest
        {
            get
            {
                var quest = ActiveQuest;
                return quest != null && !quest.IsComplete && !string.IsNullOrEmpty(quest.BuildingName) ? quest : null;
            }
        }

        /// <summary>
        /// Makes the camp quest's encounter the current one (once); returns the quest or null.
        /// </summary>
        private Quest SelectCampQuestEncounter()
        {
            var quest = CampQuest;
            var session = ActiveSession;
            if (quest == null || string.IsNullOrEmpty(quest.EncounterName))
            {
                return null;
            }

            if (session.CurrentEncounter == null || session.CurrentEncounter.Name != quest.EncounterName)
            {
                session.CurrentEncounter = gameDataController.GetDefaultObjectEncounter(quest.EncounterName) as Encounter;
            }

            return quest;
        }

        public void VisitBattle()
        {
            RequireParty().Location = PartyLocation.Battle;
        }

        /// <summary>
        /// Enters the region with that Name (or DisplayName): its encounters are generated on the
        /// first visit, and the party stands on its "Start" node.
        /// </summary>
        public void VisitRegion(string regionName)
        {
            var party = RequireParty();
            var region = Regions?.FirstOrDefault(r => r != null && r.Name == regionName) ?? GetRegionByName(regionName);
            if (region == null)
            {
                throw new ArgumentException($"No region named {regionName} in this run", nameof(regionName));
            }

            if (region.RegionEncounters == null || region.RegionEncounters.Count == 0)
            {
                worldBuilder.PopulateRegion(region);
            }

            party.RegionName = region.Name;
            party.RegionLocation = "Start";
            party.Location = PartyLocation.Region;
        }

        /// <summary>
        /// Moves the party to the node of the current region with that name and makes its
        /// encounter (generated on the first visit) the current one.
        /// </summary>
        public void VisitRegionPoint(string nodeName)
        {
            var party = RequireParty();
            var region = CurrentRegion;
            if (region == null)
            {
                throw new InvalidOperationException("The party is not in a region");
            }

            var regionEncounter = region.RegionEncounters?.FirstOrDefault(e => e != null && e.Name == nodeName);
            if (regionEncounter == null)
            {
                throw new ArgumentException($"Region {region.Name} has no node named {nodeName}", nameof(nodeName));
            }

            worldBuilder.PopulateRegionEncounter(region, regionEncounter);

            party.RegionLocation = regionEncounter.Name;
            ActiveSession.CurrentEncounter = regionEncounter.Encounter;
        }

        /// <summary>
        /// Whether the party may (or must) visit the camp now.
        /// </summary>
        public bool CanVisitCamp
        {
            get
            {
                var session = ActiveSession;
                if (session?.Party == null)
                {
                    return false;
                }

                if (session.IsCampaign && Campaign?.ActiveChapter != null && Campaign.ActiveChapter.DisableCampVisit)
                {
                    return false;
                }

                return session.Party.CampVisitPending;
            }
        }

        public void ChangeStealthLevel(int amount)
        {
            var party = RequireParty();
            var old = party.Stealth;
            party.Stealth = Math.Max(0, Math.Min(MaxAlignmentLevel, old + amount));
            OnChangeStealthLevel?.Invoke(party.Stealth - old, party.Stealth);
        }

        public void ChangeThreatLevel(int amount)
        {
            var party = RequireParty();
            var old = party.Threat;
            party.Threat = Math.Max(0, Math.Min(MaxAlignmentLevel, old + amount));
            OnChangeThreatLevel?.Invoke(party.Threat - old, party.Threat);
        }

        public int GetStealthLevel()
        {
            return ActiveParty?.Stealth ?? 0;
        }

        public int GetThreatLevel()
        {
            return ActiveParty?.Threat ?? 0;
        }

        #endregion

        #region ENCOUNTERS AND QUESTS

        /// <summary>
        /// Completes the current encounter: grants its experience and advances its quest.
        /// </summary>
        public void CompleteCurrentEncounter()
        {
            var session = ActiveSession;
            var encounter = session?.CurrentEncounter;
            if (encounter == null)
            {
                return;
            }

            encounter.IsComplete = true;
            if (encounter.ExperienceValue > 0)
            {
                GainExperience(encounter.ExperienceValue);
            }

            var boss = session.World?.LastBossEncounter;
            var lastBoss = boss != null && (ReferenceEquals(boss, encounter) || boss.Name == encounter.Name);
            if (lastBoss)
            {
                boss.IsComplete = true;
                session.IsComplete = true;
            }

            var quest = QuestOf(encounter);
            if (quest != null)
            {
                CompleteQuest(session, quest);
                lastBoss |= quest.IsLastBoss;
            }

            // The last boss ends the run and, in the campaign, its chapter, as the debug menu's
            // Complete chapter does: the run hub then counts the chapter done.
            if (lastBoss && session.IsCampaign)
            {
                Campaign?.ActiveChapter?.CompleteChapter();
            }
        }

        private void CompleteQuest(Session session, Quest quest)
        {
            quest.IsComplete = true;
            if (!string.IsNullOrEmpty(quest.ChoiceUnlock))
            {
                Campaign?.AddChoice(quest.ChoiceUnlock);
            }

            if (quest.FinishesRegion && CurrentRegion != null)
            {
                CurrentRegion.IsComplete = true;
            }

            if (quest.FinishesRun || quest.IsLastBoss)
            {
                session.IsComplete = true;
            }
            else if (!session.IsCampaign && ReferenceEquals(session.Story?.PGQuest, quest))
            {
                // The next region gets a quest of its own.
                session.Story.PGQuest = null;
            }
        }

        /// <summary>
        /// The open quest that the encounter plays: the active quest first, then (campaign) any
        /// open quest of the chapter naming that encounter; null when none does.
        /// </summary>
        private Quest QuestOf(Encounter encounter)
        {
            var active = ActiveQuest;
            if (active != null && !active.IsComplete && active.EncounterName == encounter.Name)
            {
                return active;
            }

            if (ActiveSession.IsCampaign)
            {
                return Campaign?.ActiveChapter?.Quests?.FirstOrDefault(q => q != null && !q.IsComplete && q.EncounterName == encounter.Name);
            }

            return null;
        }

        /// <summary>
        /// Completes the node the party stands on; the "End" node completes the region.
        /// </summary>
        /// <remarks>
        /// With the boss already available the party leaves the region whatever node it stands
        /// on; finishing a region makes a camp visit due.
        /// </remarks>
        public void CompleteCurrentRegionEncounter(bool canFightBoss)
        {
            var party = RequireParty();
            var region = CurrentRegion;
            var regionEncounter = CurrentRegionEncounter;
            if (region == null || regionEncounter == null)
            {
                return;
            }

            regionEncounter.IsComplete = true;
            regionEncounter.IsRewarded = true;

            var isEnd = regionEncounter.Location == "End";
            if (isEnd)
            {
                region.IsComplete = true;
                party.CampVisitPending = true;
            }

            if (isEnd || canFightBoss)
            {
                party.RegionName = "";
                party.RegionLocation = "";
                party.Location = PartyLocation.Map;
            }
        }

        /// <summary>
        /// Completes the camp building quest being played.
        /// </summary>
        public void CompleteCampEncounter()
        {
            // The encounter played is the quest's own, so completing the current encounter next
            // completes the quest rather than an encounter left over from the map.
            var quest = SelectCampQuestEncounter();
            if (quest == null)
            {
                return;
            }

            var building = AllBuildings?.FirstOrDefault(b => b != null && b.Name == quest.BuildingName);
            if (building != null)
            {
                building.Unlocked = true;
            }
        }

        /// <summary>
        /// The open campaign quests in that region, in order.
        /// </summary>
        public List<Quest> GetQuestChainInRegion(string regionName)
        {
            var session = ActiveSession;
            var chapter = session != null && session.IsCampaign ? Campaign?.ActiveChapter : null;
            if (chapter?.Quests == null)
            {
                return new List<Quest>();
            }

            return chapter.Quests.Where(q => q != null && !q.IsComplete && q.RegionName == regionName).ToList();
        }

        /// <summary>
        /// True when at least the run's required number of regions is complete.
        /// </summary>
        public bool AreAllRegionsComplete()
        {
            var regions = Regions ?? new List<Region>();
            var required = ActiveSession?.Setup?.RegionsRequired ?? 0;
            return regions.Count(r => r != null && r.IsComplete) >= required;
        }

        /// <summary>
        /// Marks every region of the run complete.
        /// </summary>
        public void CompleteAllRegions()
        {
            foreach (var region in Regions ?? new List<Region>())
            {
                if (region != null)
                {
                    region.IsComplete = true;
                }
            }
        }

        /// <summary>
        /// The boss may be fought once the required regions are complete; in a campaign the
        /// active quest must also be the chapter's last boss.
        /// </summary>
        public bool CanFightBoss()
        {
            var session = ActiveSession;
            if (session == null || !AreAllRegionsComplete())
            {
                return false;
            }

            return !session.IsCampaign || (ActiveQuest != null && ActiveQuest.IsLastBoss);
        }

        /// <summary>
        /// Generates the run's boss battle and keeps it as BossEncounter.
        /// </summary>
        public BattleEncounter GenerateBossEncounter()
        {
            var world = ActiveSession?.World;
            if (world == null)
            {
                throw new InvalidOperationException("No run is loaded");
            }

            var boss = worldBuilder.GenerateBossEncounter();
            world.LastBossEncounter = boss;
            return boss;
        }

        /// <summary>
        /// Binds the run to a campaign chapter; 999 keeps the current chapter. The run becomes a
        /// campaign run following the account's campaign, and needs as many regions as the chapter
        /// asks.
        /// </summary>
        public void StartCampaignSession(int chapter)
        {
            var session = ActiveSession;
            if (session == null)
            {
                throw new InvalidOperationException("No run is loaded");
            }

            var campaign = Campaign;
            if (campaign != null && chapter != 999)
            {
                campaign.CurrentChapterIndex = chapter;
            }

            session.IsCampaign = true;
            if (session.Story == null)
            {
                session.Story = new Story();
            }

            session.Story.Campaign = campaign;

            if (session.Setup == null)
            {
                session.Setup = new SessionSetup();
            }

            var activeChapter = campaign?.ActiveChapter;
            if (activeChapter != null)
            {
                session.Setup.RegionsRequired = activeChapter.RegionsRequired;
            }
        }

        /// <summary>
        /// Resets the account's campaign to its start.
        /// </summary>
        public void ResetCampaign()
        {
            Campaign?.Reset();
        }

        /// <summary>
        /// Finishes the run's map at once (a debug skip): every region and every region encounter
        /// counts as complete and no encounter is left in play, so only the boss remains.
        /// </summary>
        public void ForceCompleteSession()
        {
            var session = ActiveSession;
            if (session?.World?.Regions == null)
            {
                return;
            }

            foreach (var region in session.World.Regions)
            {
                region.IsComplete = true;
                region.RegionEncounters?.ForEach(e => e.IsComplete = true);
            }

            session.CurrentEncounter = null;
        }

        /// <summary>
        /// Grants the chapter achievement of every chapter finished so far (those within the
        /// account's unlocked chapter count, or complete in the campaign) and, once all are
        /// finished, the campaign achievement. Granting one already held does nothing.
        /// </summary>
        public void CheckForAllCampaignCompletionAchievements()
        {
            var campaign = Campaign;
            if (campaign?.Chapters == null || achievementsController == null)
            {
                return;
            }

            var unlocked = Progression?.CampaignChaptersUnlocked ?? 0;
            var finished = 0;
            for (var i = 0; i < campaign.Chapters.Count; i++)
            {
                var chapter = campaign.Chapters[i];
                if (i >= unlocked && (chapter == null || !chapter.IsComplete))
                {
                    continue;
                }

                finished++;
                if (Enum.TryParse("CampaignChapter" + (i + 1), out Other.Achievement.AchievementType type))
                {
                    achievementsController.ProgressAchievement(type, 1);
                }
            }

            if (campaign.Chapters.Count > 0 && finished == campaign.Chapters.Count)
            {
                achievementsController.ProgressAchievement(Other.Achievement.AchievementType.CampaignComplete, 1);
            }
        }

        /// <summary>
        /// Fills the generated placeholders of a dialogue line (heroes, region, words): {PC1}-{PC3}
        /// are the party's heroes, {region} the region being visited, {location} and {elite} a
        /// generated place and elite name, {word} a random entry of the word list with that
        /// PropertyName (PGWordDBDataCard of this run's generator), and a PhraseType name a hero
        /// phrase (PGHeroPhrasesDataCard). A placeholder with nothing to fill it stays as written.
        /// </summary>
        public string ReplacePGText(string text)
        {
            if (string.IsNullOrEmpty(text) || text.IndexOf('{') < 0)
            {
                return text;
            }

            var result = new System.Text.StringBuilder();
            var start = 0;
            while (start < text.Length)
            {
                var open = text.IndexOf('{', start);
                var close = open < 0 ? -1 : text.IndexOf('}', open + 1);
                if (open < 0 || close < 0)
                {
                    result.Append(text, start, text.Length - start);
                    break;
                }

                result.Append(text, start, open - start);
                var token = text.Substring(open + 1, close - open - 1);
                result.Append(PGValue(token.Trim()) ?? text.Substring(open, close - open + 1));
                start = close + 1;
            }

            return result.ToString();
        }

        /// <summary>
        /// The text for one placeholder, or null when there is none.
        /// </summary>
        private string PGValue(string token)
        {
            if (token.Length == 3 && token.StartsWith("PC") && char.IsDigit(token[2]))
            {
                var heroes = ActiveParty?.Heroes?.Where(h => h != null).ToList();
                var index = token[2] - '1';
                return heroes != null && index >= 0 && index < heroes.Count ? heroes[index].DisplayName : null;
            }

            if (token == "region")
            {
                return CurrentRegion?.DisplayName;
            }

            if (Enum.IsDefined(typeof(Nest.Core.Util.PhraseType), token))
            {
                var phrases = UnityEngine.Object.FindObjectsOfType<PGHeroPhrasesDataCard>()
                    .FirstOrDefault(p => p.HeroPhrases.Any(x => x.PhraseType.ToString() == token));
                return phrases?.GetPhrase(token);
            }

            var words = WordDB;
            if (words == null)
            {
                return null;
            }

            bool HasList(string property) => words.PGWords.Any(w => w != null && w.PropertyName == property && w.PropertyValue.Count > 0);

            if (token == "location")
            {
                return HasList("location-base") && HasList("location-prefix") ? words.GenerateLocationName() : null;
            }

            if (token == "elite")
            {
                return HasList("name") && HasList("title-prefix") && HasList("title-suffix") ? words.GenerateEliteName() : null;
            }

            var list = words.PGWords.FirstOrDefault(w => w != null && w.PropertyName == token && w.PropertyValue.Count > 0);
            return list?.GetRandomValue();
        }

        /// <summary>
        /// The word lists of this run's generator (the word DB naming it), else any loaded one.
        /// </summary>
        private PGWordDBDataCard WordDB
        {
            get
            {
                var all = UnityEngine.Object.FindObjectsOfType<PGWordDBDataCard>();
                return all.FirstOrDefault(db => ReferenceEquals(db.PGSessionDataCard, worldBuilder)) ?? all.FirstOrDefault();
            }
        }

        #endregion

        #region CURRENCIES AND EXPERIENCE

        public int GetGold()
        {
            return ActiveParty?.Gold ?? 0;
        }

        /// <summary>
        /// Adds gold (removes it when negative); with notify the gain is announced.
        /// </summary>
        public void AwardGold(int amount, bool notify)
        {
            var party = RequireParty();
            party.Gold += amount;
            if (notify)
            {
                OnGainGold?.Invoke(amount, party.Gold);
            }
        }

        /// <summary>
        /// Pays out a price as it is, without bonuses.
        /// </summary>
        public void AwardCurrencyNoModifiers(Cost cost)
        {
            AwardGold(cost.Amount, true);
        }

        /// <summary>
        /// Whether the party can pay the price.
        /// </summary>
        public bool HasCurrency(Cost cost)
        {
            return GetGold() >= cost.Amount;
        }

        public int GetUpgrades()
        {
            return Progression?.Upgrades ?? 0;
        }

        public void AwardUpgrades(int amount)
        {
            var progression = RequireProgression();
            progression.Upgrades += amount;
            OnGainUpgrades?.Invoke(amount, progression.Upgrades);
        }

        public void SpendUpgrades(int amount)
        {
            var progression = RequireProgression();
            progression.Upgrades -= amount;
            OnGainUpgrades?.Invoke(-amount, progression.Upgrades);
        }

        public int GetArtefacts()
        {
            return ActiveParty?.Artefacts ?? 0;
        }

        public void AwardArtefacts(int amount)
        {
            var party = RequireParty();
            party.Artefacts += amount;
            OnGainArtefacts?.Invoke(amount, party.Artefacts);
        }

        public void SpendArtefacts(int amount)
        {
            var party = RequireParty();
            party.Artefacts -= amount;
            OnGainArtefacts?.Invoke(-amount, party.Artefacts);
        }

        /// <summary>
        /// Adds party experience; each MaxExperience reached raises the party level by one and
        /// carries the rest over.
        /// </summary>
        public void GainExperience(int amount)
        {
            var party = RequireParty();
            party.Experience += amount;
            while (party.MaxExperience > 0 && party.Experience >= party.MaxExperience)
            {
                party.Experience -= party.MaxExperience;
                party.Level++;
            }

            OnChangeExperience?.Invoke(amount, party.Experience, party.Level);
        }

        /// <summary>
        /// Adds gift track experience; every 100 points give a gift track level.
        /// </summary>
        public void GainGiftTrackExperience(int amount)
        {
            var progression = RequireProgression();
            progression.GiftTrackXpProgress += amount;
            while (progression.GiftTrackXpProgress >= GiftTrackExperiencePerLevel)
            {
                progression.GiftTrackXpProgress -= GiftTrackExperiencePerLevel;
                progression.GiftTrackLevels++;
            }
        }

        /// <summary>
        /// Spends one reroll of an encounter reward.
        /// </summary>
        public void RewardReroll()
        {
            if (!RewardRerollIsEnabled())
            {
                throw new InvalidOperationException("No reward reroll is left");
            }

            RequireParty().RewardRerollsUsed++;
        }

        /// <summary>
        /// Whether an encounter reward may be rerolled: each unlocked mirror upgrade with the
        /// RewardReroll effect gives one reroll a run.
        /// </summary>
        public bool RewardRerollIsEnabled()
        {
            var party = ActiveParty;
            if (party == null)
            {
                return false;
            }

            var unlocked = contentController.UnlockedUpgrades ?? new List<string>();
            var rerolls = UnityEngine.Object.FindObjectsOfType<UpgradeDataCard>()
                .Where(u => u != null && u.Effect == Upgrade.UpgradeEffect.RewardReroll)
                .Select(u => u.Name)
                .Distinct()
                .Count(unlocked.Contains);
            return party.RewardRerollsUsed < rerolls;
        }

        #endregion

        #region HEROES

        /// <summary>
        /// Raises the hero's level and returns the attributes that increased, with their gains.
        /// </summary>
        public Dictionary<string, int> LevelUpHeroSequence(int heroId)
        {
            var hero = GetHero(heroId);
            hero.Level++;

            var increases = new Dictionary<string, int>();
            var gains = hero.AttributeGainsOnLevelup?.AttributeGains ?? new List<LevelUp.AttributeGain>();
            foreach (var gain in gains.Where(g => g != null && !string.IsNullOrEmpty(g.Attribute) && g.Amount > 0))
            {
                hero.UpdateValue(gain.Attribute, hero.ValueOf<int>(gain.Attribute) + gain.Amount);
                increases.TryGetValue(gain.Attribute, out var sum);
                increases[gain.Attribute] = sum + gain.Amount;
            }

            return increases;
        }

        /// <summary>
        /// The number of choices a level-up offers.
        /// </summary>
        public const int LevelUpChoiceCount = 3;

        /// <summary>
        /// Three runes from the hero's class rune pools that it does not wear yet, filled up from
        /// the content's rune pool when the classes offer fewer.
        /// </summary>
        public List<Rune> GetHeroRuneChoices(int heroId)
        {
            var hero = GetHero(heroId);
            var worn = new HashSet<string>(hero.Runes.Where(r => r != null).Select(r => r.Name));
            var classRunes = hero.Classes.Where(c => c != null).SelectMany(c => c.RunePool).Where(r => r != null);
            return PickDistinct(classRunes, worn, LevelUpChoiceCount,
                ContentPool?.RunePool?.Where(r => r != null) ?? Enumerable.Empty<Rune>());
        }

        /// <summary>
        /// Three reactions: those of the hero's classes and kits first, then other reactions of the
        /// game's classes and kits. They are remembered for MakeReactionSelectionOnHero.
        /// </summary>
        public List<AbilityData> GetHeroReactionChoices(int heroId)
        {
            var hero = GetHero(heroId);
            var own = hero.Classes.Where(c => c != null).Select(c => c.Reaction)
                .Concat(hero.Kits.Where(k => k != null).Select(k => k.Reaction))
                .Where(r => r != null);
            var cards = ContentPool?.GameDesignCard?.AllDataCards ?? new List<DataCard>();
            var others = cards.OfType<ClassDataCard>().Select(c => c.Reaction)
                .Concat(cards.OfType<HeroKitDataCard>().Select(k => k.Reaction))
                .Where(c => c != null).Select(c => c.DataObject as AbilityData);
            var choices = PickDistinct(own, new HashSet<string>(), LevelUpChoiceCount, others);
            offeredReactions[heroId] = choices;
            return choices;
        }

        /// <summary>
        /// Abilities from the hero's class pools and the neutral pool that the hero does not have.
        /// </summary>
        public List<AbilityData> GetHeroAbilityChoices(int heroId, int count)
        {
            var hero = GetHero(heroId);
            var known = new HashSet<string>(hero.Abilities.Where(a => a != null).Select(a => a.Name));
            var pool = hero.Classes.Where(c => c != null).SelectMany(c => c.AbilityPool)
                .Concat(ContentPool?.NeutralAbilityPool ?? new List<AbilityData>())
                .Where(a => a != null);
            return PickDistinct(pool, known, count, Enumerable.Empty<AbilityData>());
        }

        private readonly Dictionary<int, List<AbilityData>> offeredReactions = new Dictionary<int, List<AbilityData>>();

        /// <summary>
        /// The content pools behind the content controller (the level-up pools are not part of
        /// IContentController).
        /// </summary>
        private ContentPoolDataCard ContentPool => contentController as ContentPoolDataCard;

        /// <summary>
        /// Up to count entries with distinct names not in excluded: the first source shuffled,
        /// then the fallback shuffled.
        /// </summary>
        private static List<T> PickDistinct<T>(IEnumerable<T> first, HashSet<string> excluded, int count, IEnumerable<T> fallback) where T : DataObject
        {
            var names = new HashSet<string>(excluded);
            var picked = new List<T>();
            foreach (var entry in Shuffled(first).Concat(Shuffled(fallback)))
            {
                if (picked.Count >= count) break;
                if (names.Add(entry.Name)) picked.Add(entry);
            }

            return picked;
        }

        private static IEnumerable<T> Shuffled<T>(IEnumerable<T> source)
        {
            var list = source.ToList();
            for (var i = list.Count - 1; i > 0; i--)
            {
                var j = Nest.Core.Util.RNG.Range(0, i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }

            return list;
        }

        public void AddAbilityOnHero(AbilityData ability, int heroId)
        {
            GetHero(heroId).Abilities.Add(ability);
        }

        public void ReplaceAbilityOnHero(AbilityData newAbility, AbilityData oldAbility, int heroId)
        {
            Replace(GetHero(heroId).Abilities, newAbility, oldAbility);
        }

        /// <summary>
        /// Makes the reaction with that Id, among those offered to the hero, its reaction.
        /// </summary>
        public void MakeReactionSelectionOnHero(int heroId, int abilityId)
        {
            var hero = GetHero(heroId);
            offeredReactions.TryGetValue(heroId, out var offered);
            var reaction = offered?.FirstOrDefault(a => a != null && a.Id == abilityId);
            if (reaction == null)
            {
                throw new ArgumentException($"No reaction with id {abilityId} was offered to hero {hero.Name}", nameof(abilityId));
            }

            hero.ReactAbility = reaction;
        }

        public void EquipRune(Rune rune, int heroId)
        {
            GetHero(heroId).Runes.Add(rune);
        }

        public void ReplaceRune(Rune newRune, Rune oldRune, int heroId)
        {
            Replace(GetHero(heroId).Runes, newRune, oldRune);
        }

        public void EquipItem(Item item, int heroId)
        {
            GetHero(heroId).Items.Add(item);
        }

        public void ReplaceItem(Item newItem, Item oldItem, int heroId)
        {
            Replace(GetHero(heroId).Items, newItem, oldItem);
        }

        /// <summary>
        /// Sockets the gem (by its card name) into the hero's ability with that display name.
        /// </summary>
        public void EquipGem(Gem gem, int heroId, string abilityDisplayName)
        {
            var hero = GetHero(heroId);
            var ability = hero.Abilities.FirstOrDefault(a => a != null && a.DisplayName == abilityDisplayName);
            if (ability == null)
            {
                throw new ArgumentException($"Hero {hero.Name} has no ability {abilityDisplayName}", nameof(abilityDisplayName));
            }

            ability.Gem = gem?.Name;
        }

        /// <summary>
        /// Applies the tome's attribute changes to the hero.
        /// </summary>
        public void LootTome(int heroId, Tome tome)
        {
            var hero = GetHero(heroId);
            foreach (var effect in tome.Effects.Where(e => e != null && !string.IsNullOrEmpty(e.ValueName)))
            {
                hero.UpdateValue(effect.ValueName, hero.ValueOf<int>(effect.ValueName) + effect.Value);
            }
        }

        #endregion

        #region LOOT AND META

        /// <summary>
        /// Makes the gem or rune craftable for the account. True when it was not craftable yet.
        /// </summary>
        public bool UnlockCraftingRecipe(LootItem lootItem)
        {
            if (lootItem == null)
            {
                return false;
            }

            var known = contentController.UnlockedCraftingRecipes?.Any(r => r != null && r.Name == lootItem.Name) ?? false;
            if (known)
            {
                return false;
            }

            Account.Unlock(lootItem.Name);
            contentController.LoadContent(lootItem.Name);
            return true;
        }

        /// <summary>
        /// Pays the item's price and takes it out of the vendor's stock; false when the party
        /// cannot pay or the vendor does not sell it.
        /// </summary>
        public bool BuyItem(Vendor vendor, LootItem item)
        {
            if (vendor == null || item == null || !HasCurrency(item.BuyPrice))
            {
                return false;
            }

            var stock = vendor.Items ?? new List<string>();
            var index = stock.IndexOf(item.Name);
            if (index < 0)
            {
                index = stock.IndexOf(item.DisplayName);
            }

            if (index < 0)
            {
                return false;
            }

            stock.RemoveAt(index);
            AwardGold(-item.BuyPrice.Amount, true);
            return true;
        }

        /// <summary>
        /// Unlocks the mirror upgrade for the account and applies its effect.
        /// </summary>
        public void UnlockUpgrade(Upgrade upgrade)
        {
            if (upgrade == null)
            {
                return;
            }

            var account = Account;
            account?.Unlock(upgrade.Name);
            contentController.LoadContent(upgrade.Name);

            var progression = RequireProgression();
            switch (upgrade.Effect)
            {
                case Upgrade.UpgradeEffect.AbilitySlot:
                    progression.AbilitySlotBonus++;
                    break;
                case Upgrade.UpgradeEffect.RuneSlot:
                    progression.RuneSlotBonus++;
                    break;
                case Upgrade.UpgradeEffect.UnlockContent:
                    if (!string.IsNullOrEmpty(upgrade.UnlockId))
                    {
                        account?.Unlock(upgrade.UnlockId);
                        contentController.LoadContent(upgrade.UnlockId);
                    }

                    break;
            }

            // RewardReroll needs no state: the unlocked node itself gives the reroll.
            sessionController.SaveAccount();
        }

        #endregion

        private Party RequireParty()
        {
            var party = ActiveParty;
            if (party == null)
            {
                throw new InvalidOperationException("No run is loaded");
            }

            return party;
        }

        private Progression RequireProgression()
        {
            var progression = Progression;
            if (progression == null)
            {
                throw new InvalidOperationException("No account is loaded");
            }

            return progression;
        }

        private Hero GetHero(int heroId)
        {
            var hero = ActiveParty?.Heroes?.FirstOrDefault(h => h != null && h.Id == heroId);
            if (hero == null)
            {
                throw new ArgumentException($"No hero with id {heroId} in the party", nameof(heroId));
            }

            return hero;
        }

        /// <summary>
        /// Puts the new entry in the place of the old one (matched by Id), or adds it when the old
        /// one is not in the list.
        /// </summary>
        private static void Replace<T>(List<T> list, T newEntry, T oldEntry) where T : DataObject
        {
            var index = oldEntry == null ? -1 : list.IndexOf(oldEntry);
            if (index < 0 && oldEntry != null)
            {
                index = list.FindIndex(e => e != null && e.Id == oldEntry.Id);
            }

            if (index < 0)
            {
                list.Add(newEntry);
            }
            else
            {
                list[index] = newEntry;
            }
        }
    }
}
