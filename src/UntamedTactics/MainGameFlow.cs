/*
 * Runs one tactical battle on the game thread. Run calls Setup unless it was already done, then
 * plays rounds: TurnOrder picks the living, awake units, RunTurn asks each unit's actor to choose
 * from ActionsOf and applies the choice, and CheckEnd decides after each turn whether the fight is
 * over. Every state change is written into a tile's or unit's NestObject and also wrapped in a
 * numbered Result (Created, Change, Event) that Send pushes to every receiver, so clients learn
 * the state only through those results. The tiles and units collections are guarded by stateLock
 * and handed out as copies. Actor answers arrive through an event into a blocking queue that Ask
 * polls.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Nest.Components.Grid;
using Nest.Core.Domain;
using Nest.Core.Domain.Messages;
using Nest.Core.Logging;
using Nest.Core.SaveLoad;
using Nest.Core.Util;
using UntamedTactics.Domain;
using UntamedTactics.Domain.Ability;
using UntamedTactics.Domain.Unit;
using UntamedTactics.Generation;
using UntamedTactics.Overworld;
using UntamedTactics.Overworld.Domain;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;
using UntamedTactics.Overworld.Domain.GameDesign.WorldSetup;
using UntamedTactics.Overworld.Domain.SessionReport;
using AbilityData = UntamedTactics.Domain.AbilityData;
using Attr = UntamedTactics.Domain.Ability.Attr;
using Player = Nest.Core.Domain.Player;

namespace UntamedTactics
{
    /// <summary>
    /// The flow of one battle: it sets the encounter up, runs the rounds and ends the fight. Built
    /// by GameHost and run by Nest.Game.Game on its own thread.
    /// </summary>
    public partial class MainGameFlow
    {
        /// <summary>
        /// The power a hero has at the start of each of its turns.
        /// </summary>
        public const int HeroPowerMax = 3;

        /// <summary>
        /// Action types that RunTurn compares against. EndTurn closes the turn loop,
        /// ActivateAbility covers both moving and abilities, and any other type is passed to
        /// AnswerBoardAction.
        /// </summary>
        public const string ActivateAbilityAction = "ActivateAbility";
        public const string EndTurnAction = "EndTurn";
        /// <summary>
        /// The AbilityId of the move action that ActionsOf builds on each call. RunTurn sends it to
        /// MoveUnit instead of UseAbility, so it never spends power, charges or the once-per-round
        /// slot.
        /// </summary>
        public const string MoveAbilityId = "Move";

        /// <summary>
        /// Only stores the collaborators and builds the factory and GameAPI; GameAPI receives this
        /// flow itself. No tiles, units or players exist until Setup runs.
        /// </summary>
        public MainGameFlow(Context context, ISessionController sessionController, IGameDataController dataController, OverworldAPI api, BattleEncounter encounter)
        {
            Context = context;
            SessionController = sessionController;
            DataController = dataController;
            API = api;
            Encounter = encounter;
            Factory = new ObjectFactory(dataController);
            GameApi = new GameAPI(this);
        }

        public Context Context { get; }

        public ISessionController SessionController { get; }

        public IGameDataController DataController { get; }

        public OverworldAPI API { get; }

        /// <summary>
        /// The encounter fought, with its map's selected layout.
        /// </summary>
        public BattleEncounter Encounter { get; }

        /// <summary>
        /// Builds the battle's runtime objects from the design data.
        /// </summary>
        public ObjectFactory Factory { get; }

        /// <summary>
        /// Grid helper built over this flow. AbilityTargets, AffectedTiles and SummonTargets use it
        /// to get square, circle and lane tile sets.
        /// </summary>
        public GameAPI GameApi { get; }

        #region State

        /// <summary>
        /// A tile of the battle map.
        /// </summary>
        public class BattleTile
        {
            /// <summary>
            /// Holds the tile's attributes as sent to clients. Id is read from it, so Setup creates
            /// Object before it stores the tile by Id.
            /// </summary>
            public NestObject Object;
            public int Id => Object.Id;
            public int X;
            public int Y;
            public string Type;
            public string Effect;
            /// <summary>
            /// Setup gives any tile with an empty map type the type "Hidden". TileAt treats such
            /// tiles as absent, so they are never neighbours, spawn points or walk targets.
            /// </summary>
            public bool IsHidden => Type == "Hidden";
        }

        /// <summary>
        /// A hero or minion in the battle; its values are the attributes of its object.
        /// </summary>
        public class BattleUnit
        {
            public NestObject Object;
            public int Id => Object.Id;
            public bool IsHero;
            public string CardName;
            /// <summary>
            /// Mirrored into the object's "TileId" attribute; AddUnit and MoveUnit write both the
            /// field and the attribute.
            /// </summary>
            public int TileId;
            /// <summary>
            /// Kill sets this to false, but the unit stays in the list. UnitById still finds it,
            /// while UnitOnTile and TurnOrder skip it.
            /// </summary>
            public bool Alive = true;
            /// <summary>
            /// The unit's placement index in the units list (0 for the first unit added), used as
            /// the last tie-breaker in TurnOrder.
            /// </summary>
            public int Order;
            public List<AbilityData> Abilities = new List<AbilityData>();
            /// <summary>
            /// AbilityIds used this round. ActionsOf hides these abilities, UseAbility adds to the
            /// set and EndRound clears it, so each ability can be used once per round.
            /// </summary>
            public HashSet<string> UsedThisRound = new HashSet<string>();
            public int OwnerId => Object.OwnerId;
            /// <summary>
            /// Reads "CurrentHealth". SetHealth writes both that attribute and Health, so the two
            /// stay equal.
            /// </summary>
            public int Health => Object.ValueOf<int>("CurrentHealth");
            public int MaxHealth => Object.ValueOf<int>(UnitAttr.MaxHealth.ToString());
            public int Initiative => Object.ValueOf<int>(UnitAttr.Initiative.ToString());
        }

        /// <summary>
        /// Guards tiles, tilesByCell and units, along with the writes to a unit's TileId and Alive.
        /// The public readers copy under it so other threads can enumerate while the game thread
        /// changes state.
        /// </summary>
        private readonly object stateLock = new object();
        /// <summary>
        /// tiles and tilesByCell are two indexes over the same BattleTile objects, by id and by (X,
        /// Y), and Setup fills both together.
        /// </summary>
        private readonly Dictionary<int, BattleTile> tiles = new Dictionary<int, BattleTile>();
        private readonly Dictionary<(int, int), BattleTile> tilesByCell = new Dictionary<(int, int), BattleTile>();
        private readonly List<BattleUnit> units = new List<BattleUnit>();
        /// <summary>
        /// Filled by the actors' OnActionAnswered handlers and drained only by Ask. Each entry
        /// holds the answering actor, the chosen action id and the payload.
        /// </summary>
        private readonly BlockingCollection<Tuple<PlayerActor, int, object[]>> answers = new BlockingCollection<Tuple<PlayerActor, int, object[]>>();
        /// <summary>
        /// Running totals changed during play; GenerateBattleStats hands out a copy.
        /// </summary>
        private readonly BattleStats stats = new BattleStats();
        /// <summary>
        /// Every result built here takes the next number, so ids rise in the order the results are
        /// made.
        /// </summary>
        private int nextResultId = 1;
        /// <summary>
        /// Counts only dead units owned by EnemyPlayer. The DefeatEnemies win condition compares
        /// against it.
        /// </summary>
        private int enemiesDefeated;
        /// <summary>
        /// Volatile so that Ask's polling loop and CheckEnd see the flag that ForceVictory sets.
        /// </summary>
        private volatile bool forcedVictory;
        /// <summary>
        /// Set by Run. Ask and Send throw OperationCanceledException through it, which leaves Run
        /// at its next wait or send.
        /// </summary>
        private CancellationToken token;

        public IReadOnlyCollection<BattleTile> Tiles
        {
            // Returns a copy made under the lock; changes to the dictionary after the call do not
            // show in it.
            get { lock (stateLock) return tiles.Values.ToList(); }
        }

        public IReadOnlyList<BattleUnit> Units
        {
            get { lock (stateLock) return units.ToList(); }
        }

        public Player HumanPlayer { get; private set; }

        public Player EnemyPlayer { get; private set; }

        /// <summary>
        /// Run increases it before each round's turns, so it is 0 until the first round and 1
        /// during that round.
        /// </summary>
        public int Round { get; private set; }

        public bool Ended { get; private set; }

        /// <summary>
        /// True for a won battle once it has ended.
        /// </summary>
        public bool Victory { get; private set; }

        public BattleTile TileById(int id)
        {
            // Returns null for an unknown id. Unlike TileAt, it also returns hidden tiles.
            lock (stateLock) return tiles.TryGetValue(id, out var tile) ? tile : null;
        }

        public BattleTile TileAt(int x, int y)
        {
            // Returns null when the cell has no tile or the tile is hidden. Neighbours and spawn
            // placement rely on this to leave out hidden cells.
            lock (stateLock) return tilesByCell.TryGetValue((x, y), out var tile) && !tile.IsHidden ? tile : null;
        }

        public BattleUnit UnitById(int id)
        {
            // Also returns dead units, because Kill does not remove them from the list.
            lock (stateLock) return units.FirstOrDefault(u => u.Id == id);
        }

        public BattleUnit UnitOnTile(int tileId)
        {
            // Only living units count, so a dead unit's tile is free again even though its TileId
            // is unchanged.
            lock (stateLock) return units.FirstOrDefault(u => u.Alive && u.TileId == tileId);
        }

        #endregion

        /// <summary>
        /// The statistics of the battle so far.
        /// </summary>
        public BattleStats GenerateBattleStats()
        {
            // A new object, so callers cannot change the running totals. Rounds comes from the
            // Round property; Run keeps stats.Rounds equal to it.
            return new BattleStats
            {
                Rounds = Round,
                EnemiesDefeated = stats.EnemiesDefeated,
                HeroesDefeated = stats.HeroesDefeated,
                DamageDealt = stats.DamageDealt,
                DamageTaken = stats.DamageTaken,
                AbilitiesUsed = stats.AbilitiesUsed,
            };
        }

        /// <summary>
        /// Ends the battle as a victory at the next point the flow waits (debug command).
        /// </summary>
        public void ForceVictory()
        {
            // CheckEnd returns true while this flag is set, and Ask returns null, which ends the
            // current turn. Run then ends the battle as a victory after that turn.
            forcedVictory = true;
        }

        #region Run

        /// <summary>
        /// The whole battle, on the game thread: setup, the rounds, and the end (BattleEnd, then
        /// FightEnd as the last result). A cancelled token ends it at its next wait.
        /// </summary>
        public void Run(CancellationToken cancellation)
        {
            // The token is stored before anything else, because every Send and Ask from here on
            // checks it.
            token = cancellation;
            foreach (var actor in Context.Actors)
            {
                // Each answer is queued together with its actor, so Ask can drop answers from
                // other actors.
                actor.OnActionAnswered += (a, id, payload) => answers.Add(Tuple.Create(a, id, payload));
            }

            // Setup may have been called before Run; this check keeps a second set of tiles and
            // units from being built.
            if (!IsSetUp)
            {
                Setup();
            }

            // Checked before the first round, so a battle that is already decided, for example one
            // with no hero placed, ends without any turn.
            bool? outcome = CheckEnd();
            while (outcome == null)
            {
                // Raised before the turns, so the first round is round 1 and GenerateBattleStats
                // reports the rounds started.
                Round++;
                stats.Rounds = Round;
                // The order is taken once per round. Units summoned or woken mid-round are not in
                // it and act from the next round. Units that die mid-round are still in it, which
                // is why Alive is checked.
                foreach (var unit in TurnOrder())
                {
                    if (!unit.Alive || IsWonOver(unit))
                    {
                        continue;
                    }

                    RunTurn(unit);
                    // Checked after every turn so the fight stops mid-round and the units left in
                    // the order do not act.
                    outcome = CheckEnd();
                    if (outcome != null)
                    {
                        break;
                    }
                }

                // Only a round that finished undecided gets EndRound. The deciding round sends no
                // RoundEnd and keeps its played flags.
                if (outcome == null)
                {
                    EndRound();
                }
            }

            // The loop only exits with a decision, so outcome has a value here.
            EndBattle(outcome.Value);
        }

        /// <summary>
        /// Units that act this round, by initiative (highest first); heroes go first on a tie,
        /// then the order they were placed in.
        /// </summary>
        public List<BattleUnit> TurnOrder()
        {
            lock (stateLock)
            {
                // Only units with SLEEPING exactly 0 act. Ties in initiative go to heroes first
                // (true sorts above false), then to the earlier-placed unit. Example: a hero and a
                // minion both at 5 initiative, the hero acts first; two minions at 5, the lower
                // Order acts first.
                return units.Where(u => u.Alive && u.Object.ValueOf<int>(UnitStatus.SLEEPING.ToString()) == 0)
                    .OrderByDescending(u => u.Initiative)
                    .ThenByDescending(u => u.IsHero)
                    .ThenBy(u => u.Order)
                    .ToList();
            }
        }

        public bool IsSetUp { get; private set; }

        /// <summary>
        /// Sends the players, builds the tiles of the selected layout, places the party's heroes
        /// and the layout's minions, and sends BattleStart. Run does it first unless it was done.
        /// </summary>
        public void Setup()
        {
            // Set before any work, so Run does not retry a Setup that threw partway.
            IsSetUp = true;
            // The human player is the first actor's player that is not an AIActor, otherwise the
            // first player in the context. The enemy player is the first AIActor's player,
            // otherwise the first player that is not the human. CreateHero and CreateMinion take
            // their owners from these two.
            HumanPlayer = Context.Actors.FirstOrDefault(a => !(a is AIActor))?.Player
                          ?? Context.Players.FirstOrDefault();
            EnemyPlayer = Context.Actors.OfType<AIActor>().FirstOrDefault()?.Player
                          ?? Context.Players.FirstOrDefault(p => p != HumanPlayer);

            // Players are sent first so receivers know the player ids before any object refers to
            // them.
            SendPlayers();

            var map = Encounter.Map;
            var created = new List<Result>();
            // A map with no tile list is read as having no tiles.
            foreach (var data in map.Tiles ?? new List<BattleMap.TileData>())
            {
                // An empty map type becomes "Hidden" and a missing status effect becomes "", so
                // the tile attributes are never null.
                var tile = new BattleTile { X = data.X, Y = data.Y, Type = string.IsNullOrEmpty(data.Type) ? "Hidden" : data.Type, Effect = data.StatusEffect ?? "" };
                tile.Object = new NestObject("Tile");
                tile.Object.UpdateValue("Coordinates", new Coordinates(data.X, data.Y));
                tile.Object.UpdateValue("TILE_TYPE", tile.Type);
                tile.Object.UpdateValue("tileEffectType", tile.Effect);
                tile.Object.UpdateValue("isobjectiverelevant", false);
                lock (stateLock)
                {
                    // A later tile with the same coordinates replaces the earlier one in
                    // tilesByCell.
                    tiles[tile.Id] = tile;
                    tilesByCell[(tile.X, tile.Y)] = tile;
                }

                created.Add(Created(tile.Object));
            }

            // The tiles go out in one batch before any unit, so the units' coordinates refer to
            // known cells.
            Send(created);

            // Uses the selected layout, then the map's first layout, then a new BattleLayout.
            var layout = map.SelectedLayout ?? map.Layouts?.FirstOrDefault() ?? new BattleMap.BattleLayout();
            created = new List<Result>();
            var heroes = SessionController.CurrentSession?.Party?.Heroes ?? new List<Hero>();
            // Heroes are paired with hero spawns by index, and any extra heroes or spawns are left
            // out. Example: 4 heroes and 3 spawns place 3 heroes. A hero whose spawn is missing,
            // hidden or taken is skipped and does not move on to the next spawn.
            for (int i = 0; i < heroes.Count && i < layout.HeroSpawns.Count; i++)
            {
                var tile = TileAt(layout.HeroSpawns[i].X, layout.HeroSpawns[i].Y);
                if (tile == null || UnitOnTile(tile.Id) != null)
                {
                    continue;
                }

                // AddUnit writes TileId and Coordinates before Created copies the attributes, so
                // the created object already carries its position.
                created.Add(Created(AddUnit(CreateHero(heroes[i]), tile).Object));
            }

            foreach (var spawn in layout.MinionSpawns)
            {
                var tile = TileAt(spawn.X, spawn.Y);
                // The spawn's unit is resolved through DataController. A default unit that is not
                // a Minion is refused, logged at level 2 and skipped, just like a missing or
                // occupied tile.
                var minion = DataController.GetDefaultUnit(spawn.Unit) as Minion;
                if (tile == null || minion == null || UnitOnTile(tile.Id) != null)
                {
                    Logger.Log("[Battle] Minion " + spawn.Unit + " cannot be placed at (" + spawn.X + ", " + spawn.Y + ")", 2);
                    continue;
                }

                var unit = AddUnit(CreateMinion(minion), tile);
                if (spawn.Sleeping)
                {
                    // Sleep and the elite flag are set before Created copies the attributes, so
                    // the client gets them on creation.
                    PutToSleep(unit, spawn.Noisiness);
                }

                unit.Object.UpdateValue(UnitAttr.IS_ELITE.ToString(), spawn.Elite);

                created.Add(Created(unit.Object));
            }

            // Board objects from the layout go out in the same batch as the units.
            created.AddRange(CreateBoardObjects(layout));
            Send(created);
            // OnUnitSleeping is sent only after the units were created, so clients know each
            // object first. The batch is sent even when it is empty.
            Send(Units.Where(u => IsAsleep(u)).Select(u => Event(TriggerType.OnUnitSleeping, u.Id)).ToList());
            // The bonus comes from the stealth and threat levels, which count as 0 without an API.
            // Example: stealth 60 and threat 40 give DamageUp. BattleStart carries the bonus as
            // its int value.
            StartBonus = BonusFor(API?.GetStealthLevel() ?? 0, API?.GetThreatLevel() ?? 0);
            Send(Event(TriggerType.BattleStart, (int) StartBonus));
        }

        private BattleUnit AddUnit(BattleUnit unit, BattleTile tile)
        {
            unit.TileId = tile.Id;
            unit.Object.UpdateValue("TileId", tile.Id);
            unit.Object.UpdateValue("Coordinates", new Coordinates(tile.X, tile.Y));
            lock (stateLock)
            {
                // The count before adding, so Order is the placement index: 0 for the first unit,
                // 1 for the next, and so on.
                unit.Order = units.Count;
                units.Add(unit);
            }

            return unit;
        }

        /// <summary>
        /// Copies the design's stats onto the object and starts at full health. A level of 0 or
        /// below is stored as 1. REACTIONS starts at the design's RechargablePoints and REACTION_ID
        /// stays empty until SetReaction.
        /// </summary>
        private void SetStats(NestObject o, Overworld.Domain.GameDesign.Unit design, int level)
        {
            int health = design.GetValue<int>(UnitAttr.MaxHealth.ToString());
            o.UpdateValue(UnitAttr.MaxHealth.ToString(), health);
            o.UpdateValue("CurrentHealth", health);
            o.UpdateValue(UnitAttr.Attack.ToString(), design.GetValue<int>(UnitAttr.Attack.ToString()));
            o.UpdateValue(UnitAttr.Defense.ToString(), design.GetValue<int>(UnitAttr.Defense.ToString()));
            o.UpdateValue(UnitAttr.Speed.ToString(), design.GetValue<int>(UnitAttr.Speed.ToString()));
            o.UpdateValue(UnitAttr.Move.ToString(), design.GetValue<int>(UnitAttr.Move.ToString()));
            o.UpdateValue(UnitAttr.Dodge.ToString(), design.GetValue<int>(UnitAttr.Dodge.ToString()));
            // Critical is the unit's critical step (1 = plain hits); the chance and the bonus of a
            // critical hit come from the card.
            o.UpdateValue(UnitAttr.Critical.ToString(), 1);
            o.UpdateValue(UnitAttr.CritChance.ToString(), design.GetValue<int>(UnitAttr.CriticalChance.ToString()));
            o.UpdateValue(UnitAttr.CritDamage.ToString(), design.GetValue<int>(UnitAttr.CriticalDamageBonus.ToString()));
            o.UpdateValue(UnitAttr.Level.ToString(), Math.Max(1, level));
            o.UpdateValue(UnitAttr.REACTIONS.ToString(), design.GetValue<int>(UnitAttr.RechargablePoints.ToString()));
            o.UpdateValue(UnitAttr.REACTION_ID.ToString(), "");
            o.UpdateValue("UnitStatusEffects", 0);
            o.UpdateValue("StatusEffects", new List<DataBucketData>());
            o.UpdateValue("movable", true);
        }

        private BattleUnit CreateHero(Hero hero)
        {
            // Owned by HumanPlayer, so IsEnemyOf counts every minion owned by EnemyPlayer as this
            // hero's foe.
            var o = new NestObject("Hero") { OwnerId = HumanPlayer.Id };
            SetStats(o, hero, hero.Level);
            var unit = new BattleUnit { Object = o, IsHero = true, CardName = hero.Name };
            // Null ability entries in the design are dropped before each one is turned into
            // runtime AbilityData.
            unit.Abilities = (hero.Abilities ?? new List<Overworld.Domain.GameDesign.Battle.AbilityData>())
                .Where(a => a != null).Select(ObjectFactory.CreateAbility).ToList();
            o.UpdateValue("HeroId", hero.Name);
            // Health is the current health (full at the start).
            o.UpdateValue(UnitAttr.Health.ToString(), unit.MaxHealth);
            // Heroes have no initiative of their own: it is their speed.
            o.UpdateValue(UnitAttr.Initiative.ToString(), o.ValueOf<int>(UnitAttr.Speed.ToString()));
            // Heroes start full on power. RunTurn refills it at the start of each of their turns,
            // and UseAbility spends it.
            o.UpdateValue("Power", HeroPowerMax);
            o.UpdateValue("PowerMax", HeroPowerMax);
            o.UpdateValue("MovedPoints", 0);
            o.UpdateValue(UnitAttr.PlayedState.ToString(), false);
            // The object gets its own list, separate from the unit's Abilities list.
            o.UpdateValue("AvailableAbilities", unit.Abilities.ToList());
            SetReaction(unit, hero.ReactAbility);
            return unit;
        }

        private BattleUnit CreateMinion(Minion minion)
        {
            // Owned by EnemyPlayer. Summon changes the owner to the caster's afterwards.
            var o = new NestObject("Minion") { OwnerId = EnemyPlayer.Id };
            SetStats(o, minion, minion.Level);
            var unit = new BattleUnit { Object = o, IsHero = false, CardName = minion.Name };
            unit.Abilities = (minion.Abilities ?? new List<Overworld.Domain.GameDesign.Battle.AbilityData>())
                .Where(a => a != null).Select(ObjectFactory.CreateAbility).ToList();
            o.UpdateValue("MinionId", minion.Name);
            o.UpdateValue(UnitAttr.Health.ToString(), unit.MaxHealth);
            o.UpdateValue(UnitAttr.Initiative.ToString(), minion.GetValue<int>(UnitAttr.Initiative.ToString()));
            o.UpdateValue(UnitAttr.MOVEMENT.ToString(), o.ValueOf<int>(UnitAttr.Move.ToString()));
            // Resistances are stored as the int values of ResistanceLevel under RESIST_ names. Hit
            // reads them back as "RESIST_" plus the damage kind.
            o.UpdateValue(UnitAttr.RESIST_PHYSICAL.ToString(), (int) minion.GetValue<ResistanceLevel>(UnitAttr.PhysicalResistance.ToString()));
            o.UpdateValue(UnitAttr.RESIST_ELEMENTAL.ToString(), (int) minion.GetValue<ResistanceLevel>(UnitAttr.MagicalResistance.ToString()));
            o.UpdateValue(UnitAttr.RESIST_MENTAL.ToString(), (int) minion.GetValue<ResistanceLevel>(UnitAttr.MentalResistance.ToString()));
            // Minions start awake. Setup puts spawn minions to sleep afterwards if their spawn
            // says so.
            o.UpdateValue(UnitStatus.SLEEPING.ToString(), 0);
            o.UpdateValue(UnitAttr.IS_PLAYED.ToString(), false);
            // Setup overwrites this from the spawn. Summoned minions keep false.
            o.UpdateValue(UnitAttr.IS_ELITE.ToString(), false);
            o.UpdateValue(UnitAttr.IsBoss.ToString(), minion.GetValue<bool>(UnitAttr.IsBoss.ToString()));
            o.UpdateValue(UnitAttr.ENEMY_PATH.ToString(), new List<int>());
            o.UpdateValue(UnitAttr.NOISINESS.ToString(), 0);
            o.UpdateValue(UnitAttr.INNATE_RUNE_IDS.ToString(), new List<string>());
            o.UpdateValue("movable", minion.IsMoveable);
            SetReaction(unit, minion.ReactAbility);
            return unit;
        }

        #endregion

        #region Turns

        /// <summary>
        /// Heroes get their move and power back; minions get only their move back. Both happen
        /// before the start-of-turn events, so clients see the refreshed values first.
        /// </summary>
        private void RunTurn(BattleUnit unit)
        {
            if (unit.IsHero)
            {
                SetValue(unit.Object, "MovedPoints", 0);
                SetValue(unit.Object, "Power", HeroPowerMax);
            }
            else
            {
                SetValue(unit.Object, "MovedPoints", 0);
            }

            // Reactions are refilled before the turn events and before status effects tick at the
            // turn's start.
            RefillReactions(unit);
            Send(Event(TriggerType.OnUnitTurnStart, unit.Id), Event(TriggerType.OnUnitTurn, unit.Id));
            TickStatusEffects(unit, true);

            var actor = ActorOf(unit);
            // One answered action per pass. The loop ends when the unit dies, the battle is
            // decided, EndTurn is chosen or a forced victory interrupts the wait.
            while (unit.Alive && CheckEnd() == null)
            {
                // Sleepers are checked before each choice, so one woken by the last action leaves
                // its sleep now. It still acts only from the next round, because this round's
                // order is fixed.
                WakeSleepers();
                var actions = ActionsOf(unit);
                var answer = Ask(actor, actions);
                if (answer == null)
                {
                    // The battle was won by command while waiting.
                    break;
                }

                // Ask only returns ids from this offer, so First always finds the action.
                var action = actions.First(a => a.Id == answer.Item1);
                if (action.ActionType == EndTurnAction)
                {
                    break;
                }

                // Board actions are answered and the loop asks again, without ending the turn.
                if (action.ActionType != ActivateAbilityAction)
                {
                    AnswerBoardAction(unit, action, answer.Item2);
                    continue;
                }

                var ability = action.ValueOf<AbilityData>("abilitydata");
                // The target is the first payload entry converted to an int, or -1 when the
                // payload is empty.
                int target = answer.Item2 != null && answer.Item2.Length > 0 ? Convert.ToInt32(answer.Item2[0]) : -1;
                if (ability.AbilityId == MoveAbilityId)
                {
                    // A target that was not offered is ignored, and the loop simply offers the
                    // actions again.
                    if (action.AvailableTargetsIds.Contains(target))
                    {
                        MoveUnit(unit, target);
                    }
                }
                else if (!action.RequiresTarget || action.AvailableTargetsIds.Contains(target))
                {
                    // The unit's own ability with the same AbilityId is used, and a self-aimed
                    // ability targets the unit's tile. A target that was not offered makes nothing
                    // happen.
                    UseAbility(unit, unit.Abilities.First(a => a.AbilityId == ability.AbilityId), action.RequiresTarget ? target : unit.TileId);
                }
            }

            if (unit.Alive)
            {
                // End-of-turn ticks run only for a unit still alive, and only then is the unit
                // marked as played.
                TickStatusEffects(unit, false);
            }

            if (unit.Alive)
            {
                SetValue(unit.Object, unit.IsHero ? UnitAttr.PlayedState.ToString() : UnitAttr.IS_PLAYED.ToString(), true);
            }

            // Units listed in escapedIds get no OnUnitTurnEnd.
            if (!escapedIds.Contains(unit.Id))
            {
                Send(Event(TriggerType.OnUnitTurnEnd, unit.Id));
            }
        }

        /// <summary>
        /// Clears the per-round ability use and the played flag of every living unit, then sends
        /// those changes, RoundEnd and a RoundResult together in one batch.
        /// </summary>
        private void EndRound()
        {
            var results = new List<Result>();
            foreach (var unit in Units.Where(u => u.Alive))
            {
                unit.UsedThisRound.Clear();
                results.Add(Change(unit.Object, unit.IsHero ? UnitAttr.PlayedState.ToString() : UnitAttr.IS_PLAYED.ToString(), false));
            }

            results.Add(Event(TriggerType.RoundEnd));
            results.Add(new Result(nextResultId++) { ResultType = ResultType.RoundResult });
            Send(results);
        }

        private PlayerActor ActorOf(BattleUnit unit)
        {
            // Picks the actor whose player owns the unit, and falls back to the first actor. First
            // throws when the context has no actors.
            return Context.Actors.FirstOrDefault(a => a.Player.Id == unit.OwnerId) ?? Context.Actors.First();
        }

        /// <summary>
        /// What the unit may do now: Move while it has move left, each ability not used this round
        /// that it has the power for and that has a target, and EndTurn.
        /// </summary>
        public List<PlayerAction> ActionsOf(BattleUnit unit)
        {
            // Builds the offer in this order: Move, the abilities, the board actions, then
            // EndTurn. EndTurn is always there, so Ask always has at least one choice.
            var actions = new List<PlayerAction>();
            var reachable = ReachableTiles(unit);
            if (reachable.Count > 0)
            {
                var move = new AbilityData { AbilityId = MoveAbilityId, DisplayName = MoveAbilityId };
                actions.Add(NewAction(unit, ActivateAbilityAction, move, reachable, true));
            }

            // Minions have no power limit.
            int power = unit.IsHero ? unit.Object.ValueOf<int>("Power") : int.MaxValue;
            // A stunned unit plays no card.
            foreach (var ability in IsStunned(unit) ? new List<AbilityData>() : unit.Abilities)
            {
                // A negative PowerCost counts as 0. Example: a hero with 1 Power left after a
                // 2-cost ability is no longer offered any 2-cost ability. An ability already used
                // this round, or one whose charges are spent, is left out too.
                if (unit.UsedThisRound.Contains(ability.AbilityId) || Math.Max(0, ability.ValueOf<int>(Attr.PowerCost.ToString())) > power || HasNoChargesLeft(ability))
                {
                    continue;
                }

                var targets = AbilityTargets(unit, ability);
                // An ability with no valid tile is not offered at all, so every ability action has
                // at least one target.
                if (targets.Count == 0)
                {
                    continue;
                }

                actions.Add(NewAction(unit, ActivateAbilityAction, ability, targets, true));
            }

            actions.AddRange(BoardActions(unit));
            // EndTurn carries the unit id but no ability and no targets.
            var endTurn = new PlayerAction { Id = RNG.NextId, ActionType = EndTurnAction };
            endTurn.UpdateValue("UnitId", unit.Id);
            actions.Add(endTurn);
            return actions;
        }

        /// <summary>
        /// An action of the unit (its id is the action's UnitId) with the ability as its
        /// "abilitydata".
        /// </summary>
        private static PlayerAction NewAction(BattleUnit unit, string type, AbilityData ability, List<int> targets, bool requiresTarget)
        {
            var action = new PlayerAction
            {
                Id = RNG.NextId,
                ActionType = type,
                AbilityId = ability.Id,
                AvailableTargetsIds = targets,
                RequiresTarget = requiresTarget,
            };
            action.UpdateValue("abilitydata", ability);
            action.UpdateValue("UnitId", unit.Id);
            return action;
        }

        /// <summary>
        /// Asks the actor for one of the actions and waits for its answer. Null when the battle
        /// was won by command meanwhile. Answers to other requests are ignored.
        /// </summary>
        private Tuple<int, object[]> Ask(PlayerActor actor, List<PlayerAction> actions)
        {
            // Only ids from this offer are accepted. An answer to an earlier offer is taken from
            // the queue and dropped.
            var ids = new HashSet<int>(actions.Select(a => a.Id));
            actor.OnRequestAction(actions);
            while (true)
            {
                // Cancellation throws out through RunTurn and Run, so no BattleEnd is sent for a
                // cancelled battle.
                token.ThrowIfCancellationRequested();
                if (forcedVictory)
                {
                    return null;
                }

                // When OfferGivenLoot returns true, the same actions are requested again.
                if (OfferGivenLoot(actor))
                {
                    actor.OnRequestAction(actions);
                }

                // Waits at most 50 ms per pass, so cancellation and a forced victory are noticed
                // within about that time even when no answer comes. An answer from another actor
                // is discarded.
                if (answers.TryTake(out var answer, 50) && answer.Item1 == actor && ids.Contains(answer.Item2))
                {
                    return Tuple.Create(answer.Item2, answer.Item3);
                }
            }
        }

        #endregion

        #region Movement

        /// <summary>
        /// The tiles the unit can walk to with the move it has left this turn.
        /// </summary>
        public List<int> ReachableTiles(BattleUnit unit)
        {
            // The move left this turn. Example: Move 4 with 3 MovedPoints leaves 1, so only tiles
            // one step away qualify.
            int left = unit.Object.ValueOf<int>(UnitAttr.Move.ToString()) - unit.Object.ValueOf<int>("MovedPoints");
            // Distance 0 is the unit's own tile, so it is never a move target.
            return Distances(unit).Where(d => d.Value > 0 && d.Value <= left).Select(d => d.Key).ToList();
        }

        /// <summary>
        /// Walking distances from the unit's tile to every tile it can reach, through free tiles
        /// in the four grid directions.
        /// </summary>
        public Dictionary<int, int> Distances(BattleUnit unit)
        {
            var start = TileById(unit.TileId);
            // The start tile gets distance 0 even though the unit stands on it, because only the
            // neighbours are checked for blocking.
            var distances = new Dictionary<int, int> { [start.Id] = 0 };
            var queue = new Queue<BattleTile>();
            queue.Enqueue(start);
            while (queue.Count > 0)
            {
                var tile = queue.Dequeue();
                foreach (var next in Neighbours(tile))
                {
                    // Blocked tiles are neither entered nor walked through. Breadth-first order
                    // means the first distance set for a tile is its shortest one.
                    if (distances.ContainsKey(next.Id) || IsBlocked(next.Id))
                    {
                        continue;
                    }

                    distances[next.Id] = distances[tile.Id] + 1;
                    queue.Enqueue(next);
                }
            }

            return distances;
        }

        public List<BattleTile> Neighbours(BattleTile tile)
        {
            // Only the four orthogonal steps count. TileAt drops missing and hidden cells.
            return new[] { (1, 0), (-1, 0), (0, 1), (0, -1) }
                .Select(d => TileAt(tile.X + d.Item1, tile.Y + d.Item2))
                .Where(t => t != null)
                .ToList();
        }

        /// <summary>
        /// The shortest walk from the unit's tile to the tile (without the start), or an empty
        /// list when it cannot get there.
        /// </summary>
        public List<int> WalkPath(BattleUnit unit, int tileId)
        {
            var start = TileById(unit.TileId);
            var target = TileById(tileId);
            // Returns an empty path when the unit's tile or the target is unknown, or when the
            // target is hidden.
            if (start == null || target == null || target.IsHidden)
            {
                return new List<int>();
            }

            var previous = new Dictionary<int, int> { [start.Id] = -1 };
            var queue = new Queue<BattleTile>();
            queue.Enqueue(start);
            // Stops as soon as the target has a predecessor, because breadth-first order makes
            // that the shortest path.
            while (queue.Count > 0 && !previous.ContainsKey(target.Id))
            {
                var tile = queue.Dequeue();
                foreach (var next in Neighbours(tile))
                {
                    // The target itself may be blocked, so a path can end on an occupied tile. It
                    // cannot pass through one.
                    if (previous.ContainsKey(next.Id) || (IsBlocked(next.Id) && next.Id != target.Id))
                    {
                        continue;
                    }

                    previous[next.Id] = tile.Id;
                    queue.Enqueue(next);
                }
            }

            var path = new List<int>();
            if (!previous.ContainsKey(target.Id))
            {
                return path;
            }

            // Walks back from the target through the predecessors and inserts each step at the
            // front; the start is left out. Example: start A, then B, then target C gives [B, C].
            for (int id = target.Id; id != start.Id; id = previous[id])
            {
                path.Insert(0, id);
            }

            return path;
        }

        private void MoveUnit(BattleUnit unit, int tileId, bool spendsMove = true)
        {
            // The path is computed before TileId changes, because WalkPath starts from the unit's
            // current tile.
            var path = WalkPath(unit, tileId);
            var tile = TileById(tileId);
            var results = new List<Result>();
            if (!unit.IsHero)
            {
                // Only minions record the path they walked, as ENEMY_PATH.
                results.Add(Change(unit.Object, UnitAttr.ENEMY_PATH.ToString(), path.ToList()));
            }

            results.Add(Event(TriggerType.OnUnitStartMove, unit.Id, tileId));
            lock (stateLock)
            {
                // Written under the lock, because UnitOnTile and the other readers use the same
                // lock.
                unit.TileId = tileId;
            }

            results.Add(Change(unit.Object, "TileId", tileId));
            results.Add(Change(unit.Object, "Coordinates", new Coordinates(tile.X, tile.Y)));
            results.Add(Event(TriggerType.OnEntityMove, unit.Id, path.Cast<object>().ToArray()));
            if (spendsMove)
            {
                // Move is spent by the length of the walked path, not by the straight distance.
                // With spendsMove false the unit changes place without using move.
                results.Add(Change(unit.Object, "MovedPoints", unit.Object.ValueOf<int>("MovedPoints") + path.Count));
            }

            results.Add(Event(TriggerType.OnUnitEndMove, unit.Id));
            Send(results);
            // Called after the move results are sent, so its own results follow the move.
            OnUnitEntersTile(unit, tileId);
        }

        #endregion

        #region Abilities

        /// <summary>
        /// Any difference in owner makes two units foes.
        /// </summary>
        private bool IsEnemyOf(BattleUnit a, BattleUnit b) => a.OwnerId != b.OwnerId;

        /// <summary>
        /// The tiles the unit may aim the ability at: itself for a self-centred ability (cast
        /// range 0), otherwise the tiles in range (square for range 1, circle beyond; the lanes
        /// for lines), and only those where it would hit a unit it may target (or, for a hero's
        /// damaging ability, a destructible obstacle).
        /// </summary>
        public List<int> AbilityTargets(BattleUnit caster, AbilityData ability)
        {
            // A summon is aimed at free tiles in range rather than at units.
            if (IsSummon(ability))
            {
                return SummonTargets(caster, ability);
            }

            int range = ability.ValueOf<int>(Attr.CastRange.ToString());
            if (range == 0)
            {
                // A self-centred ability is offered only when it would affect someone from the
                // caster's own tile.
                return AffectedUnits(caster, ability, caster.TileId).Any() ? new List<int> { caster.TileId } : new List<int>();
            }

            var pattern = ability.ValueOf<PatternType>(Attr.PatternType.ToString());
            var inRange = pattern == PatternType.Line
                ? GameApi.GetQueenLanes(caster.TileId, range, true)
                : range <= 1
                    ? GameApi.GetSquareRange(caster.TileId, range)
                    : GameApi.GetCircleRange(caster.TileId, range);
            // The caster's own tile is never a target. Any other tile counts if the ability would
            // affect a unit there or if HitsObstacle holds for it.
            return inRange.Where(t => t != caster.TileId && (AffectedUnits(caster, ability, t).Any() || HitsObstacle(caster, ability, t))).ToList();
        }

        /// <summary>
        /// The tiles the ability hits when aimed at the target tile.
        /// </summary>
        public List<int> AffectedTiles(BattleUnit caster, AbilityData ability, int targetTileId)
        {
            int range = ability.ValueOf<int>(Attr.CastRange.ToString());
            int area = ability.ValueOf<int>(Attr.AreaRange.ToString());
            var pattern = ability.ValueOf<PatternType>(Attr.PatternType.ToString());
            if (range == 0)
            {
                // With cast range 0 the area is a square around the caster, whatever tile was
                // chosen.
                return GameApi.GetSquareRange(caster.TileId, area);
            }

            if (pattern == PatternType.Line)
            {
                var lane = GameApi.GetLineAttackLane(caster.TileId, targetTileId, range, true);
                if (ability.ValueOf<bool>(Attr.Piercing.ToString()))
                {
                    return lane;
                }

                // A line that does not pierce stops at the first unit in it.
                var hit = lane.FirstOrDefault(t => UnitOnTile(t) != null);
                // FirstOrDefault gives 0 when no tile in the lane holds a unit, and then the whole
                // lane is hit. Example: lane [12, 13, 14] with a unit on 13 gives [12, 13].
                return hit == 0 ? lane : lane.Take(lane.IndexOf(hit) + 1).ToList();
            }

            if (pattern == PatternType.AllDir)
            {
                var cross = GameApi.GetQueenLanes(targetTileId, area, true);
                // AllDir hits the lanes around the target, with the target tile itself first.
                cross.Insert(0, targetTileId);
                return cross;
            }

            // Any other pattern hits just the target tile when the area is 0 or less, and
            // otherwise the circle of that radius around it.
            return area <= 0 ? new List<int> { targetTileId } : GameApi.GetCircleRange(targetTileId, area);
        }

        /// <summary>
        /// The units the ability affects when aimed at the tile, by its affect flags.
        /// </summary>
        public List<BattleUnit> AffectedUnits(BattleUnit caster, AbilityData ability, int targetTileId)
        {
            bool self = ability.ValueOf<bool>(Attr.AffectsSelf.ToString());
            bool allies = ability.ValueOf<bool>(Attr.AffectsAllies.ToString());
            bool enemies = ability.ValueOf<bool>(Attr.AffectsEnemies.ToString());
            // An ability counts as damaging when any kind has a DamageMax above 0, and as healing
            // when HealingHigh is above 0.
            bool damages = DamageKinds.Any(k => ability.ValueOf<int>("DamageMax" + k) > 0);
            bool heals = ability.ValueOf<int>(Attr.HealingHigh.ToString()) > 0;
            var result = new List<BattleUnit>();
            foreach (var tileId in AffectedTiles(caster, ability, targetTileId))
            {
                var unit = UnitOnTile(tileId);
                if (unit == null)
                {
                    continue;
                }

                // The caster is allowed only by AffectsSelf. Other units are allowed by
                // AffectsEnemies or AffectsAllies, depending on owner. Example: a damage-only
                // ability with AffectsAllies still skips allies unless HasOtherEffects holds.
                bool allowed = unit == caster ? self : IsEnemyOf(caster, unit) ? enemies : allies;
                // Damage is for enemies and healing for friends, whatever the flags allow.
                bool useful = (damages && IsEnemyOf(caster, unit)) || (heals && !IsEnemyOf(caster, unit)) || HasOtherEffects(ability);
                if (allowed && useful)
                {
                    result.Add(unit);
                }
            }

            return result;
        }

        /// <summary>
        /// The kind names form the attribute keys DamageMin, DamageMax and RESIST_ plus the kind in
        /// Hit.
        /// </summary>
        private static readonly string[] DamageKinds = { "Physical", "Elemental", "Mental" };

        private void UseAbility(BattleUnit caster, AbilityData ability, int targetTileId)
        {
            var results = new List<Result>();
            // The ability is marked as used and its charge is spent before any effect, so an
            // effect that throws still uses up the action.
            caster.UsedThisRound.Add(ability.AbilityId);
            SpendCharge(ability);
            stats.AbilitiesUsed++;
            if (caster.IsHero)
            {
                // A hero pays the power cost, with negative costs counted as 0. Minions pay
                // nothing.
                int power = caster.Object.ValueOf<int>("Power") - Math.Max(0, ability.ValueOf<int>(Attr.PowerCost.ToString()));
                results.Add(Change(caster.Object, "Power", power));
            }

            // The targets are fixed before MoveCaster runs, so the caster's own movement does not
            // change who is hit.
            var affected = AffectedUnits(caster, ability, targetTileId);
            results.Add(Event(TriggerType.OnUnitUseAbility, caster.Id, ability, targetTileId));
            Send(results);
            MoveCaster(caster, ability, targetTileId);

            results = new List<Result>();
            var died = new List<BattleUnit>();
            var hit = new List<BattleUnit>();
            // Foes take a hit. Everyone else, the caster included, is healed by a roll between
            // HealingLow and HealingHigh, capped at MaxHealth. Example: MaxHealth 20, Health 15
            // and a heal of 8 give 20.
            foreach (var target in affected)
            {
                if (IsEnemyOf(caster, target))
                {
                    if (Hit(caster, ability, target, results))
                    {
                        hit.Add(target);
                    }
                }
                else
                {
                    int heal = RNG.Range(ability.ValueOf<int>(Attr.HealingLow.ToString()), ability.ValueOf<int>(Attr.HealingHigh.ToString()) + 1);
                    SetHealth(target, Math.Min(target.MaxHealth, target.Health + heal), caster, DamageType.Pure, false, results);
                }

                // Only units at 0 health after this pass are recorded here. The kill pass below
                // also catches units brought to 0 by effects or reactions.
                if (target.Health <= 0)
                {
                    died.Add(target);
                }
            }

            Send(results);
            // The summon comes after the damage and heal results have been sent.
            if (IsSummon(ability))
            {
                Summon(caster, ability, targetTileId);
            }

            ApplyAbilityEffects(caster, ability, targetTileId, affected);
            // Reactions fire only for the targets that did not dodge.
            TriggerReactions(caster, hit);
            Send(Event(TriggerType.OnAbilityResolve, caster.Id));

            // Distinct makes sure each unit is killed once even when it appears in both sources.
            foreach (var unit in died.Concat(affected.Where(u => u.Alive && u.Health <= 0)).Distinct().ToList())
            {
                Kill(unit);
            }
        }

        /// <summary>
        /// One hit of the caster's ability on an enemy: dodge, then each damage kind of the
        /// ability with its roll, the caster's attack (physical), a critical roll, the target's
        /// defense (physical) and its resistance to that kind. False when the target dodged it.
        /// </summary>
        private bool Hit(BattleUnit caster, AbilityData ability, BattleUnit target, List<Result> results)
        {
            // Dodge is compared with a roll from RNG.Range(0, 100), so a target with 0 Dodge never
            // dodges. A dodge ends the hit with no damage, and no reaction fires.
            if (RNG.Range(0, 100) < target.Object.ValueOf<int>(UnitAttr.Dodge.ToString()))
            {
                results.Add(Event(TriggerType.OnUnitDodged, target.Id));
                return false;
            }

            bool pure = ability.ValueOf<bool>(Attr.PureDamage.ToString());
            int level = caster.Object.ValueOf<int>(UnitAttr.Level.ToString());
            // One critical roll covers every damage kind of this hit. Its chance is the caster's
            // CritChance plus the ability's CritChanceBonus.
            bool crit = RNG.Range(0, 100) < caster.Object.ValueOf<int>(UnitAttr.CritChance.ToString())
                                            + ability.ValueOf<int>(Attr.CritChanceBonus.ToString());
            int total = 0;
            bool anyHit = false, resisted = false, immune = false;
            var damageType = DamageType.Physical;
            foreach (var kind in DamageKinds)
            {
                int max = ability.ValueOf<int>("DamageMax" + kind);
                // Kinds with no damage range are skipped. Only the physical kind adds the caster's
                // Attack and faces the target's Defense.
                if (max <= 0)
                {
                    continue;
                }

                int roll = RNG.Range(ability.ValueOf<int>("DamageMin" + kind), max + 1);
                bool physical = kind == "Physical";
                if (physical)
                {
                    roll += caster.Object.ValueOf<int>(UnitAttr.Attack.ToString());
                }

                // Heroes and pure damage ignore resistance. Otherwise the level is read from the
                // RESIST_ value that CreateMinion stored.
                var resistance = pure || target.IsHero
                    ? ResistanceLevel.None
                    : (ResistanceLevel) target.Object.ValueOf<int>("RESIST_" + (kind == "Elemental" ? "ELEMENTAL" : kind.ToUpperInvariant()));
                int defense = physical && !pure ? target.Object.ValueOf<int>(UnitAttr.Defense.ToString()) : 0;
                int damage = GameAPI.CalculateHitDamage(roll, level, crit, defense, resistance);
                immune |= resistance == ResistanceLevel.Immune;
                resisted |= resistance == ResistanceLevel.Weak || resistance == ResistanceLevel.Strong;
                // The first kind sets the damage type, and a later kind overrides it only when it
                // deals damage. Example: physical 0 then mental 5 gives Arcane.
                if (!anyHit || damage > 0)
                {
                    damageType = pure ? DamageType.Pure : physical ? DamageType.Physical : DamageType.Arcane;
                }

                anyHit = true;
                total += damage;
            }

            // An ability with no damaging kind still counts as a hit, so reactions fire, but
            // health is unchanged.
            if (!anyHit)
            {
                return true;
            }

            if (total == 0)
            {
                // When the total is 0 the event is OnUnitImmune if any kind met immunity,
                // otherwise OnUnitTakeZeroDamage. Health is not changed.
                results.Add(Event(immune ? TriggerType.OnUnitImmune : TriggerType.OnUnitTakeZeroDamage, target.Id));
                return true;
            }

            if (resisted)
            {
                results.Add(Event(TriggerType.OnUnitResisted, target.Id));
            }

            if (caster.IsHero)
            {
                // The start bonus applies only to heroes' damage, after resistances. Example: 10
                // becomes 12 with DamageUp and 8 with DamageDown; 3 becomes 4 with DamageUp
                // because at least 1 is added.
                total = WithStartBonus(total);
            }

            // Damage from heroes counts as dealt. Damage from any other unit counts as taken.
            if (caster.IsHero)
            {
                stats.DamageDealt += total;
            }
            else
            {
                stats.DamageTaken += total;
            }

            // Health is floored at 0. Kill happens later in UseAbility, not here.
            SetHealth(target, Math.Max(0, target.Health - total), caster, damageType, crit, results);
            if (caster.IsHero)
            {
                // FillParleyMeter receives the heroes' final damage, with the bonus included.
                FillParleyMeter(total, results);
            }

            return true;
        }

        private void SetHealth(BattleUnit unit, int health, BattleUnit source, DamageType type, bool crit, List<Result> results, DamageSourceType sourceType = DamageSourceType.Ability)
        {
            int previous = unit.Health;
            // The event first: the client shows the change against the maximum it knows, then
            // takes the new Health (the current health, which the portraits show).
            results.Add(Event(TriggerType.OnUnitHealthUpdate, unit.Id, health, previous, (int) sourceType, source?.Id ?? unit.Id, (int) type, crit));
            // Both attributes get the same value. BattleUnit.Health reads CurrentHealth.
            results.Add(Change(unit.Object, "CurrentHealth", health));
            results.Add(Change(unit.Object, UnitAttr.Health.ToString(), health));
        }

        private void Kill(BattleUnit unit)
        {
            lock (stateLock)
            {
                // Written under the lock because other threads read Alive through Units.
                unit.Alive = false;
            }

            // A non-hero counts as a defeated enemy only if EnemyPlayer owns it, so a minion
            // summoned by a hero does not count toward DefeatEnemies.
            if (unit.IsHero)
            {
                stats.HeroesDefeated++;
            }
            else if (unit.OwnerId == EnemyPlayer?.Id)
            {
                enemiesDefeated++;
                stats.EnemiesDefeated++;
            }

            // The death event comes before the object is destroyed, so clients can still find the
            // unit when they handle it.
            Send(Event(TriggerType.OnUnitDeath, unit.Id),
                new Result(nextResultId++) { ResultType = ResultType.NestObjectDestroyed, ResultData = new NestObjectDestroyedData { NestObjectId = unit.Id } });
        }

        #endregion

        #region End

        /// <summary>
        /// True when the battle is won, false when it is lost, null while it goes on. It is lost
        /// once every hero is down; it is won by the encounter's win condition: all enemies
        /// down (AllEnemies and the conditions not fought here), enough enemies down for
        /// DefeatEnemies (the layout's SurvivalRoundTarget), the elites or the bosses down
        /// (all enemies when there are none).
        /// </summary>
        public bool? CheckEnd()
        {
            if (forcedVictory)
            {
                return true;
            }

            // One snapshot is used for every check below.
            var all = Units;
            // With no living hero the battle is lost, unless it is an escape battle and at least
            // one hero escaped.
            if (!all.Any(u => u.IsHero && u.Alive))
            {
                // Heroes who escaped are off the board: the battle is won when they got away.
                return EscapedHeroes > 0 && IsEscapeBattle ? true : false;
            }

            // An escape battle is never won by defeating enemies.
            if (IsEscapeBattle)
            {
                return null;
            }

            // Enemies are every non-hero not owned by the human player, dead or alive.
            var enemies = all.Where(u => !u.IsHero && u.OwnerId != HumanPlayer?.Id).ToList();
            var layout = Encounter.Map?.SelectedLayout;
            switch (Encounter.WinCondition)
            {
                case WinCondition.DefeatEnemies:
                    // The goal is the layout's SurvivalRoundTarget when it is above 0, otherwise
                    // every enemy, and it is capped by the enemy count. Example: a target of 5
                    // with 3 enemies needs 3 kills.
                    int target = layout != null && layout.SurvivalRoundTarget > 0 ? layout.SurvivalRoundTarget : enemies.Count;
                    return enemiesDefeated >= Math.Min(target, enemies.Count) ? true : (bool?) null;
                case WinCondition.EliteEnemy:
                    var elites = enemies.Where(u => u.Object.ValueOf<bool>(UnitAttr.IS_ELITE.ToString())).ToList();
                    // With no elite, every enemy must fall.
                    return AllDown(elites.Any() ? elites : enemies);
                case WinCondition.Boss:
                    var bosses = enemies.Where(u => u.Object.ValueOf<bool>(UnitAttr.IsBoss.ToString())).ToList();
                    return AllDown(bosses.Any() ? bosses : enemies);
                default:
                    return AllDown(enemies);
            }
        }

        /// <summary>
        /// Never returns false. All over an empty list is true, so a battle with no enemies is won
        /// at once.
        /// </summary>
        private static bool? AllDown(List<BattleUnit> units) => units.All(u => !u.Alive) ? true : (bool?) null;

        private void EndBattle(bool victory)
        {
            // The flags are set before sending, so they hold even if a cancelled token makes the
            // sends throw.
            Ended = true;
            Victory = victory;
            // FightEnd is sent in its own batch after BattleEnd, so it is the last result.
            Send(Event(TriggerType.BattleEnd, victory));
            Send(Event(TriggerType.FightEnd));
        }

        #endregion

        #region Results

        private void SendPlayers()
        {
            var players = Context.Players.Select(p => new PlayerData { PlayerId = p.Id, Name = p.Name }).ToList();
            foreach (var receiver in Receivers())
            {
                // Each receiver gets its own player id, or 0 when it is not a player actor,
                // together with its own copy of the player list.
                int own = (receiver as PlayerActor)?.Player.Id ?? 0;
                var data = new PlayersData
                {
                    OwnPlayerId = own,
                    Players = players.Select(p => new PlayerData { PlayerId = p.PlayerId, Name = p.Name }).ToList(),
                };
                receiver.ReceiveResults(new List<Result> { new Result(nextResultId++) { ResultType = ResultType.PlayersResult, ResultData = data } });
            }
        }

        private IEnumerable<IResultReceiver> Receivers()
        {
            // Result receivers and actors together, with duplicates removed so an actor that is
            // also a receiver gets each batch once.
            return Context.ResultReceivers.Concat(Context.Actors).Distinct().ToList();
        }

        private void Send(params Result[] results)
        {
            Send(results.ToList());
        }

        private void Send(List<Result> results)
        {
            // The token is checked on every send, so a cancelled battle stops at its next result.
            // Each receiver gets its own copy of the list.
            token.ThrowIfCancellationRequested();
            foreach (var receiver in Receivers())
            {
                receiver.ReceiveResults(results.ToList());
            }
        }

        /// <summary>
        /// The attributes are copied at this moment, and list values are copied too, so later
        /// in-place changes to the object do not alter data already sent.
        /// </summary>
        private Result Created(NestObject o)
        {
            var data = new NestObjectData
            {
                Id = o.Id,
                Name = o.Name,
                Attributes = o.Attributes.Select(a => new Nest.Core.Domain.Data.Attribute(a.Name, Copy(a.Value.Value))).ToList(),
            };
            return new Result(nextResultId++) { ResultType = ResultType.NestObjectCreated, ResultData = data };
        }

        private static object Copy(object value)
        {
            // Only these four list types get a new list; every other value is passed on as it is.
            switch (value)
            {
                case List<int> ints: return ints.ToList();
                case List<string> strings: return strings.ToList();
                case List<AbilityData> abilities: return abilities.ToList();
                case List<DataBucketData> buckets: return buckets.ToList();
                default: return value;
            }
        }

        private void SetValue(NestObject o, string name, object value)
        {
            Send(Change(o, name, value));
        }

        private Result Change(NestObject o, string name, object value)
        {
            // The object is updated first. The result then carries a copy of the value, so a later
            // change to a list does not alter it.
            o.UpdateValue(name, value);
            return new Result(nextResultId++)
            {
                ResultType = ResultType.ValueChange,
                ResultData = new ValueChangeResultData { ComponentId = o.Id, ValueName = name, Value = Copy(value) },
            };
        }

        /// <summary>
        /// The parameters go out as given; lists inside them are not copied.
        /// </summary>
        private Result Event(TriggerType type, params object[] parameters)
        {
            return new Result(nextResultId++)
            {
                ResultType = ResultType.Event,
                ResultData = new TriggerData(type.ToString(), parameters),
            };
        }

        #endregion
    }
}
