using System;
using System.Collections.Generic;
using System.Linq;
using Nest.Components.Grid;
using Nest.Core.Domain;
using Nest.Core.Domain.Messages;
using Nest.Core.Logging;
using Nest.Core.Util;
using UntamedTactics.Domain;
using UntamedTactics.Domain.Interactable;
using UntamedTactics.Domain.StatusEffect;
using UntamedTactics.Domain.Unit;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using UntamedTactics.Overworld.Domain.GameDesign.WorldSetup;
using AbilityData = UntamedTactics.Domain.AbilityData;
using Attr = UntamedTactics.Domain.Ability.Attr;

namespace UntamedTactics
{
    /// <summary>
    /// The rules beyond the plain fight: status effects, push and pull, obstacles, interactables,
    /// pickups and their loot, and escape tiles.
    /// </summary>
    public partial class MainGameFlow
    {
        public const string InteractAction = "InteractAction";
        public const string EscapeAction = "EscapeAction";
        public const string SellLootAction = "SellLootAction";

        /// <summary>
        /// The damage a pushed or pulled unit takes when it runs into a wall, an obstacle or
        /// another unit, before the caster's level is applied.
        /// </summary>
        public const int CollisionDamage = 7;

        /// <summary>
        /// An obstacle, chest, shrine or pickup standing on a tile.
        /// </summary>
        public class BoardObject
        {
            public NestObject Object;
            public int Id => Object.Id;
            public string CardName;
            public int TileId;
            public bool Alive = true;
            public bool IsObstacle => Object.Name == "Obstacle";
            public bool IsInteractable => Object.Name == "Interactable";
            public bool IsPickup => Object.Name == "Pickup";
            public int Health => Object.ValueOf<int>("CurrentHealth");
        }

        private readonly List<BoardObject> boardObjects = new List<BoardObject>();
        private readonly Dictionary<int, Dictionary<string, int>> baseStats = new Dictionary<int, Dictionary<string, int>>();
        private readonly HashSet<int> escapeTiles = new HashSet<int>();

        public IReadOnlyList<BoardObject> BoardObjects
        {
            get { lock (stateLock) return boardObjects.Where(o => o.Alive).ToList(); }
        }

        public BoardObject ObjectOnTile(int tileId)
        {
            lock (stateLock) return boardObjects.FirstOrDefault(o => o.Alive && o.TileId == tileId && !o.IsPickup);
        }

        /// <summary>
        /// Heroes who left the battle through an escape tile.
        /// </summary>
        public int EscapedHeroes { get; private set; }

        /// <summary>The heroes that escaped; their turn ended as they left.</summary>
        private readonly HashSet<int> escapedIds = new HashSet<int>();

        public bool IsEscapeBattle => Encounter.WinCondition == WinCondition.EscapeAlive || Encounter.WinCondition == WinCondition.EscapeDead;

        public bool IsEscapeTile(int tileId) => escapeTiles.Contains(tileId);

        /// <summary>
        /// A tile a unit cannot walk or be pushed onto: a unit, an obstacle or an interactable
        /// stands there (pickups are walked onto).
        /// </summary>
        public bool IsBlocked(int tileId) => UnitOnTile(tileId) != null || ObjectOnTile(tileId) != null;

        #region Board objects

        /// <summary>
        /// The layout's obstacles, interactables and pickups, and its escape tiles.
        /// </summary>
        private List<Result> CreateBoardObjects(BattleMap.BattleLayout layout)
        {
            var created = new List<Result>();
            foreach (var spawn in layout.ObstacleSpawns ?? new List<BattleMap.UnitSpawn>())
            {
                var tile = TileAt(spawn.X, spawn.Y);
                var design = DataController.GetDefaultObstacle(spawn.Unit);
                if (tile == null || design == null || IsBlocked(tile.Id))
                {
                    Logger.Log("[Battle] Obstacle " + spawn.Unit + " cannot be placed", 2);
                    continue;
                }

                created.Add(Created(CreateObstacle(design, tile).Object));
            }

            foreach (var spawn in layout.InteractableSpawns ?? new List<BattleMap.UnitSpawn>())
            {
                var tile = TileAt(spawn.X, spawn.Y);
                var design = DataController.GetDefaultObject(spawn.Unit);
                if (tile == null || design == null || IsBlocked(tile.Id))
                {
                    continue;
                }

                var o = new NestObject("Interactable");
                o.UpdateValue("interactableid", spawn.Unit);
                o.UpdateValue("Movable", false);
                o.UpdateValue("isobjectiverelevant", false);
                o.UpdateValue("loot", (design.ValueOf<List<LootItem>>(InteractableAttr.RewardedLoot.ToString()) ?? new List<LootItem>()).ToList());
                foreach (InteractableAttr key in Enum.GetValues(typeof(InteractableAttr)))
                {
                    if (key != InteractableAttr.RewardedLoot)
                    {
                        o.UpdateValue(key.ToString(), design.ValueOf<object>(key.ToString()));
                    }
                }

                created.Add(Created(Place(new BoardObject { Object = o, CardName = spawn.Unit }, tile).Object));
            }

            foreach (var spawn in layout.PickupSpawns ?? new List<BattleMap.UnitSpawn>())
            {
                var tile = TileAt(spawn.X, spawn.Y);
                var loot = DataController.GetDefaultLoot(spawn.Unit);
                if (tile == null || loot == null)
                {
                    continue;
                }

                var o = new NestObject("Pickup");
                o.UpdateValue("loot", new List<LootItem> { loot });
                created.Add(Created(Place(new BoardObject { Object = o, CardName = spawn.Unit }, tile).Object));
            }

            foreach (var cell in layout.EscapeTiles ?? new List<BattleMap.UnitSpawn>())
            {
                var tile = TileAt(cell.X, cell.Y);
                if (tile == null)
                {
                    continue;
                }

                escapeTiles.Add(tile.Id);
                created.Add(Change(tile.Object, "isobjectiverelevant", true));
                created.Add(Change(tile.Object, "isObjectiveTriggerdObject", true));
            }

            return created;
        }

        private BoardObject CreateObstacle(Obstacle design, BattleTile tile)
        {
            var o = new NestObject("Obstacle");
            o.UpdateValue("ObstacleId", design.Name);
            o.UpdateValue("Destructable", design.Destructible);
            o.UpdateValue("Movable", design.Movable);
            o.UpdateValue("movable", design.Movable);
            o.UpdateValue("DisablesTile", design.DisablesTile);
            o.UpdateValue("IsUntargetable", design.IsUntargetable);
            o.UpdateValue("CurrentHealth", design.Health);
            o.UpdateValue(UnitAttr.MaxHealth.ToString(), design.Health);
            o.UpdateValue(UnitAttr.Health.ToString(), design.Health);
            o.UpdateValue("AttackDamage", 1);
            o.UpdateValue("PushDamageReduction", 0);
            o.UpdateValue(UnitAttr.AbilityOnDestroy.ToString(), design.ValueOf<string>(UnitAttr.AbilityOnDestroy.ToString()) ?? "");
            return Place(new BoardObject { Object = o, CardName = design.Name }, tile);
        }

        private BoardObject Place(BoardObject board, BattleTile tile)
        {
            board.TileId = tile.Id;
            board.Object.UpdateValue("TileId", tile.Id);
            board.Object.UpdateValue("Coordinates", new Coordinates(tile.X, tile.Y));
            lock (stateLock)
            {
                boardObjects.Add(board);
            }

            return board;
        }

        private void RemoveBoardObject(BoardObject board, List<Result> results)
        {
            lock (stateLock)
            {
                board.Alive = false;
            }

            results.Add(new Result(nextResultId++) { ResultType = ResultType.NestObjectDestroyed, ResultData = new NestObjectDestroyedData { NestObjectId = board.Id } });
        }

        /// <summary>
        /// Damage to an obstacle: only destructible ones lose health; at 0 it is destroyed and its
        /// ability on destruction goes off around it.
        /// </summary>
        public void DamageObstacle(BoardObject obstacle, int damage, BattleUnit source)
        {
            if (!obstacle.Alive || !obstacle.Object.ValueOf<bool>("Destructable") || damage <= 0)
            {
                Send(Event(TriggerType.OnUnitImmune, obstacle.Id));
                return;
            }

            int health = Math.Max(0, obstacle.Health - damage);
            var results = new List<Result>
            {
                Event(TriggerType.OnUnitHealthUpdate, obstacle.Id, health, obstacle.Health, (int) DamageSourceType.Ability, source?.Id ?? obstacle.Id, (int) DamageType.Physical, false),
                Change(obstacle.Object, "CurrentHealth", health),
            };
            if (health == 0)
            {
                results.Add(Event(TriggerType.OnObstacleDestroyed, obstacle.Id));
                RemoveBoardObject(obstacle, results);
            }

            Send(results);
            string onDestroy = obstacle.Object.ValueOf<string>(UnitAttr.AbilityOnDestroy.ToString());
            if (health == 0 && !string.IsNullOrEmpty(onDestroy))
            {
                Explode(obstacle, Factory.GenerateDefaultAbility(onDestroy), source);
            }
        }

        /// <summary>
        /// The ability on destruction: its damage and status effects hit every unit in its area
        /// around the obstacle's tile.
        /// </summary>
        private void Explode(BoardObject obstacle, AbilityData ability, BattleUnit source)
        {
            int area = Math.Max(1, ability.ValueOf<int>(Attr.AreaRange.ToString()));
            var hit = GameApi.GetSquareRange(obstacle.TileId, area).Select(UnitOnTile).Where(u => u != null).ToList();
            var results = new List<Result> { Event(TriggerType.OnUnitUseAbility, obstacle.Id, ability, obstacle.TileId) };
            foreach (var unit in hit)
            {
                int damage = DamageKinds.Sum(k => RNG.Range(ability.ValueOf<int>("DamageMin" + k), ability.ValueOf<int>("DamageMax" + k) + 1));
                SetHealth(unit, Math.Max(0, unit.Health - damage), source, DamageType.Physical, false, results, DamageSourceType.Passive);
            }

            Send(results);
            foreach (var unit in hit)
            {
                if (unit.Health > 0)
                {
                    InflictAll(unit, ability.ValueOf<List<StatusEffectInflict>>("AppliedStatusEffects"), 1);
                }
                else
                {
                    Kill(unit);
                }
            }
        }

        #endregion

        #region Ability effects

        private static bool HasOtherEffects(AbilityData ability)
        {
            return (ability.ValueOf<List<StatusEffectInflict>>("AppliedStatusEffects")?.Any() ?? false)
                   || ability.ValueOf<int>(Attr.Push.ToString()) > 0 || ability.ValueOf<int>(Attr.Pull.ToString()) > 0
                   || ability.ValueOf<bool>(Attr.ClearsBuffs.ToString()) || ability.ValueOf<bool>(Attr.ClearsDebuffs.ToString());
        }

        /// <summary>
        /// What an ability does besides its damage and healing: the status effects on the units it
        /// hit (each with its chance) and on the caster, cleansing, push and pull, and damage to
        /// destructible obstacles in its area.
        /// </summary>
        private void ApplyAbilityEffects(BattleUnit caster, AbilityData ability, int targetTileId, List<BattleUnit> affected)
        {
            int critical = Math.Max(1, caster.Object.ValueOf<int>(UnitAttr.Critical.ToString()));
            foreach (var target in affected.Where(u => u.Alive && u.Health > 0))
            {
                if (ability.ValueOf<bool>(Attr.ClearsBuffs.ToString()) || ability.ValueOf<bool>(Attr.ClearsDebuffs.ToString()))
                {
                    Cleanse(target, ability.ValueOf<bool>(Attr.ClearsBuffs.ToString()), ability.ValueOf<bool>(Attr.ClearsDebuffs.ToString()));
                }

                InflictAll(target, ability.ValueOf<List<StatusEffectInflict>>("AppliedStatusEffects"), critical);
            }

            InflictAll(caster, ability.ValueOf<List<StatusEffectInflict>>("StatusEffectsSelf"), critical);

            int push = ability.ValueOf<int>(Attr.Push.ToString());
            int pull = ability.ValueOf<int>(Attr.Pull.ToString());
            if (push > 0 || pull > 0)
            {
                var casterTile = TileById(caster.TileId);
                // The farthest first, so units pushed in a row do not block each other.
                foreach (var target in affected.Where(u => u != caster && u.Alive && u.Health > 0)
                             .OrderByDescending(u => Distance(casterTile, TileById(u.TileId))))
                {
                    PushUnit(caster, target, push > 0 ? push : pull, push > 0);
                }
            }

            bool damages = DamageKinds.Any(k => ability.ValueOf<int>("DamageMax" + k) > 0);
            if (damages && caster.IsHero)
            {
                foreach (var obstacle in AffectedTiles(caster, ability, targetTileId).Select(ObjectOnTile).Where(o => o != null && o.IsObstacle).ToList())
                {
                    int damage = DamageKinds.Sum(k => RNG.Range(ability.ValueOf<int>("DamageMin" + k), ability.ValueOf<int>("DamageMax" + k) + 1));
                    DamageObstacle(obstacle, damage, caster);
                }
            }
        }

        /// <summary>
        /// Where the ability takes its caster before it lands: SwapsPositions trades the caster's
        /// tile with the unit's on the target tile; MovesCaster walks it (without spending its move)
        /// and TeleportsCaster sets it down at once, onto the target tile when that is free, else
        /// onto the free tile next to the target nearest to it (it stays when already next to it).
        /// </summary>
        private void MoveCaster(BattleUnit caster, AbilityData ability, int targetTileId)
        {
            var other = UnitOnTile(targetTileId);
            bool swaps = ability.ValueOf<bool>(Attr.SwapsPositions.ToString());
            if (swaps && other != null && other != caster)
            {
                int from = caster.TileId;
                Teleport(caster, targetTileId);
                Teleport(other, from);
                return;
            }

            bool teleports = swaps || ability.ValueOf<bool>(Attr.TeleportsCaster.ToString());
            if (!teleports && !ability.ValueOf<bool>(Attr.MovesCaster.ToString()))
            {
                return;
            }

            var casterTile = TileById(caster.TileId);
            var around = GameApi.GetSquareRange(targetTileId, 1);
            int to = !IsBlocked(targetTileId) ? targetTileId
                : around.Contains(caster.TileId) ? caster.TileId
                : around.Where(t => !IsBlocked(t)).OrderBy(t => Distance(casterTile, TileById(t))).FirstOrDefault();
            if (to == 0 || to == caster.TileId)
            {
                return;
            }

            if (teleports)
            {
                Teleport(caster, to);
            }
            else
            {
                MoveUnit(caster, to, false);
            }
        }

        /// <summary>
        /// Sets the unit down on the tile at once (OnUnitTeleport [unit, tile], then its TileId).
        /// </summary>
        private void Teleport(BattleUnit unit, int tileId)
        {
            var tile = TileById(tileId);
            lock (stateLock)
            {
                unit.TileId = tileId;
            }

            Send(Event(TriggerType.OnUnitTeleport, unit.Id, tileId), Change(unit.Object, "TileId", tileId), Change(unit.Object, "Coordinates", new Coordinates(tile.X, tile.Y)));
            OnUnitEntersTile(unit, tileId);
        }

        /// <summary>
        /// True when a hero's damaging ability aimed at the tile hits a destructible obstacle.
        /// </summary>
        private bool HitsObstacle(BattleUnit caster, AbilityData ability, int tileId)
        {
            return caster.IsHero && DamageKinds.Any(k => ability.ValueOf<int>("DamageMax" + k) > 0)
                                 && AffectedTiles(caster, ability, tileId).Select(ObjectOnTile)
                                     .Any(o => o != null && o.IsObstacle && o.Object.ValueOf<bool>("Destructable") && !o.Object.ValueOf<bool>("IsUntargetable"));
        }

        private static int Distance(BattleTile a, BattleTile b) => Math.Abs(a.X - b.X) + Math.Abs(a.Y - b.Y);

        /// <summary>
        /// Pushes (away from the caster) or pulls (towards it) the target along the lane between
        /// them, tile by tile. A wall (the map's edge, a hidden tile, an obstacle, an interactable
        /// or another unit) stops it, and running into it deals collision damage:
        /// CalculateDamage(caster level, CollisionDamage, 0), as Fall damage. Immovable units stay.
        /// </summary>
        public void PushUnit(BattleUnit caster, BattleUnit target, int distance, bool push)
        {
            if (!target.Object.ValueOf<bool>("movable"))
            {
                return;
            }

            var from = TileById(caster.TileId);
            var at = TileById(target.TileId);
            int dx = Math.Sign(at.X - from.X), dy = Math.Sign(at.Y - from.Y);
            if (Math.Abs(at.X - from.X) >= Math.Abs(at.Y - from.Y)) dy = 0; else dx = 0;
            if (!push)
            {
                dx = -dx;
                dy = -dy;
            }

            if (dx == 0 && dy == 0)
            {
                return;
            }

            var path = new List<int>();
            bool collided = false;
            var current = at;
            for (int i = 0; i < distance; i++)
            {
                var next = TileAt(current.X + dx, current.Y + dy);
                if (next == null || IsBlocked(next.Id))
                {
                    // A pull stops next to the caster without harm.
                    collided = push || next == null || UnitOnTile(next.Id) != caster;
                    break;
                }

                path.Add(next.Id);
                current = next;
            }

            var results = new List<Result> { Event(push ? TriggerType.OnUnitPushStart : TriggerType.OnUnitPullStart, target.Id) };
            if (path.Count > 0)
            {
                lock (stateLock)
                {
                    target.TileId = current.Id;
                }

                results.Add(Event(TriggerType.OnUnitPush, target.Id, path.Cast<object>().ToArray()));
                results.Add(Change(target.Object, "TileId", current.Id));
                results.Add(Change(target.Object, "Coordinates", new Coordinates(current.X, current.Y)));
            }

            if (collided)
            {
                int damage = GameAPI.CalculateDamage(caster.Object.ValueOf<int>(UnitAttr.Level.ToString()), CollisionDamage, 0);
                results.Add(Event(TriggerType.OnEntityCollided, target.Id));
                SetHealth(target, Math.Max(0, target.Health - damage), caster, DamageType.Physical, false, results, DamageSourceType.Fall);
            }

            results.Add(Event(TriggerType.OnUnitPushPullEnd, target.Id));
            Send(results);
            if (path.Count > 0 && target.Health > 0)
            {
                OnUnitEntersTile(target, current.Id);
            }
        }

        #endregion

        #region Status effects

        private static readonly string[] StatEffects = { "Attack", "Defense", "Speed", "Move", "Dodge", "Critical" };
        private static readonly string[] DamageOverTime = { "Poison", "Bleed", "Burn", "Torment" };

        /// <summary>
        /// The kind of a status effect: its card's display name (Attack, Poison, Stunned, ...), as
        /// the client's icons read it.
        /// </summary>
        private static string KindOf(DataObject effect) => effect.DisplayName ?? effect.Name;

        public static List<DataBucketData> StatusEffectsOf(BattleUnit unit) =>
            unit.Object.ValueOf<List<DataBucketData>>("StatusEffects") ?? new List<DataBucketData>();

        public static bool IsStunned(BattleUnit unit) => unit.Object.ValueOf<int>(UnitStatus.UnitStatusEffects.ToString()) > 0;

        private void InflictAll(BattleUnit unit, List<StatusEffectInflict> effects, int critical)
        {
            foreach (var inflict in effects ?? new List<StatusEffectInflict>())
            {
                if (inflict?.StatusEffect != null && RNG.Range(0, 100) < inflict.InflictChance)
                {
                    ApplyStatusEffect(unit, inflict.StatusEffect, critical);
                }
            }
        }

        /// <summary>
        /// Puts the status effect on the unit. A stacking effect's duration is its stacks (doubled
        /// per critical step for damage over time and Restore, CalculateBuffStacks for stat
        /// effects); they add to the stacks already there and one is lost at each of its turn
        /// points. Any other effect lasts its duration in turns (-1 for ever), refreshed when
        /// applied again. Stat effects are signed: a debuff's stacks are negative.
        /// </summary>
        public void ApplyStatusEffect(BattleUnit unit, DataObject effect, int critical)
        {
            string kind = KindOf(effect);
            bool beneficial = effect.ValueOf<bool>(StatusAttr.Buff.ToString());
            bool canStack = effect.ValueOf<bool>(StatusAttr.CanStack.ToString());
            int duration = effect.ValueOf<int>(StatusAttr.Duration.ToString());
            int stacks = 1;
            if (canStack)
            {
                stacks = DamageOverTime.Contains(kind) || kind == "Restore"
                    ? GameAPI.CalculateDoTStacks(critical, duration)
                    : GameAPI.CalculateBuffStacks(critical, duration);
                duration = Math.Abs(stacks);
            }

            if (StatEffects.Contains(kind) && !beneficial)
            {
                stacks = -Math.Abs(stacks);
            }

            var list = StatusEffectsOf(unit).ToList();
            var entry = list.FirstOrDefault(e => e.Name == effect.Name);
            if (entry == null)
            {
                entry = new DataBucketData { Name = effect.Name };
                foreach (StatusAttr key in Enum.GetValues(typeof(StatusAttr)))
                {
                    entry.UpdateValue(key.ToString(), effect.ValueOf<object>(key.ToString()));
                }

                entry.UpdateValue(StatusAttr.Beneficial.ToString(), beneficial);
                entry.UpdateValue(StatusAttr.Stacks.ToString(), stacks);
                entry.UpdateValue(StatusAttr.Duration.ToString(), duration);
                entry.UpdateValue("Kind", kind);
                entry.UpdateValue("Description", effect.ValueOf<string>("Description"));
                list.Add(entry);
            }
            else if (canStack)
            {
                int total = entry.ValueOf<int>(StatusAttr.Stacks.ToString()) + stacks;
                entry.UpdateValue(StatusAttr.Stacks.ToString(), total);
                entry.UpdateValue(StatusAttr.Duration.ToString(), Math.Abs(total));
            }
            else
            {
                int left = entry.ValueOf<int>(StatusAttr.Duration.ToString());
                entry.UpdateValue(StatusAttr.Duration.ToString(), left < 0 || duration < 0 ? -1 : Math.Max(left, duration));
            }

            var results = new List<Result> { Event(TriggerType.OnUnitApplyStatusEffect, unit.Id, effect.Name) };
            UpdateStatusEffects(unit, list, results);
            Send(results);
        }

        /// <summary>
        /// Removes the removable buffs and/or debuffs from the unit.
        /// </summary>
        public void Cleanse(BattleUnit unit, bool buffs, bool debuffs)
        {
            var list = StatusEffectsOf(unit);
            var removed = list.Where(e => e.ValueOf<bool>(StatusAttr.CanRemove.ToString())
                                          && (IsBuff(e) ? buffs : debuffs)).ToList();
            if (!removed.Any())
            {
                return;
            }

            var results = removed.Select(e => Event(TriggerType.OnUnitClearStatusEffect, unit.Id, e.Name)).ToList();
            UpdateStatusEffects(unit, list.Except(removed).ToList(), results);
            Send(results);
        }

        private static bool IsBuff(DataBucketData e) =>
            e.ValueOf<bool>(StatusAttr.Beneficial.ToString()) && e.ValueOf<int>(StatusAttr.Stacks.ToString()) > -1;

        /// <summary>
        /// At the start (or end) of the unit's turn: damage over time and Restore tick for their
        /// stacks, then the effects that count down at this point lose a turn (a stack for the
        /// stacking ones) and those at 0 expire. A unit killed by its effects dies here.
        /// </summary>
        private void TickStatusEffects(BattleUnit unit, bool start)
        {
            var list = StatusEffectsOf(unit).Select(Copy).ToList();
            if (!list.Any())
            {
                return;
            }

            var results = new List<Result>();
            foreach (var entry in list)
            {
                string kind = entry.ValueOf<string>("Kind");
                bool triggers = start ? entry.ValueOf<bool>(StatusAttr.TriggersOnStart.ToString()) : entry.ValueOf<bool>(StatusAttr.TriggersOnEnd.ToString());
                int amount = Math.Max(1, Math.Abs(entry.ValueOf<int>(StatusAttr.Stacks.ToString())));
                if (triggers && DamageOverTime.Contains(kind))
                {
                    SetHealth(unit, Math.Max(0, unit.Health - amount), null, DamageType.Pure, false, results, DamageSourceType.Passive);
                }
                else if (triggers && kind == "Restore")
                {
                    SetHealth(unit, Math.Min(unit.MaxHealth, unit.Health + amount), null, DamageType.Pure, false, results, DamageSourceType.Passive);
                }
            }

            var kept = new List<DataBucketData>();
            foreach (var entry in list)
            {
                bool reduces = start ? entry.ValueOf<bool>(StatusAttr.ReducesOnStart.ToString()) : entry.ValueOf<bool>(StatusAttr.ReducesOnEnd.ToString());
                int duration = entry.ValueOf<int>(StatusAttr.Duration.ToString());
                if (reduces && duration > 0)
                {
                    duration--;
                    entry.UpdateValue(StatusAttr.Duration.ToString(), duration);
                    if (entry.ValueOf<bool>(StatusAttr.CanStack.ToString()))
                    {
                        entry.UpdateValue(StatusAttr.Stacks.ToString(), Math.Sign(entry.ValueOf<int>(StatusAttr.Stacks.ToString())) * duration);
                    }
                }

                if (duration == 0)
                {
                    results.Add(Event(TriggerType.OnUnitClearStatusEffect, unit.Id, entry.Name));
                }
                else
                {
                    kept.Add(entry);
                }
            }

            UpdateStatusEffects(unit, kept, results);
            Send(results);
            if (unit.Health <= 0)
            {
                Kill(unit);
            }
        }

        private static DataBucketData Copy(DataBucketData entry)
        {
            var copy = new DataBucketData { Name = entry.Name };
            foreach (var a in entry.Attributes)
            {
                copy.UpdateValue(a.Name, a.Value.Value);
            }

            return copy;
        }

        /// <summary>
        /// Stores the unit's effects and what follows from them: each stat is its base value plus
        /// the signed stacks of its effects (Critical adds 10 to the critical chance per stack),
        /// never below 0, and UnitStatusEffects counts the Stunned effects (which block every card).
        /// </summary>
        private void UpdateStatusEffects(BattleUnit unit, List<DataBucketData> list, List<Result> results)
        {
            Dictionary<string, int> bases;
            lock (stateLock)
            {
                if (!baseStats.TryGetValue(unit.Id, out bases))
                {
                    bases = StatEffects.ToDictionary(k => k, k => unit.Object.ValueOf<int>(StatKey(k)));
                    baseStats[unit.Id] = bases;
                }
            }

            foreach (var kind in StatEffects)
            {
                int stacks = list.Where(e => e.ValueOf<string>("Kind") == kind).Sum(e => e.ValueOf<int>(StatusAttr.Stacks.ToString()));
                int value = Math.Max(0, bases[kind] + stacks * (kind == "Critical" ? 10 : 1));
                if (unit.Object.ValueOf<int>(StatKey(kind)) != value)
                {
                    results.Add(Change(unit.Object, StatKey(kind), value));
                    if (kind == "Move" && !unit.IsHero)
                    {
                        results.Add(Change(unit.Object, UnitAttr.MOVEMENT.ToString(), value));
                    }
                }
            }

            int stuns = list.Count(e => e.ValueOf<string>("Kind") == "Stunned");
            results.Add(Change(unit.Object, UnitStatus.UnitStatusEffects.ToString(), stuns));
            results.Add(Change(unit.Object, "StatusEffects", list));
            results.Add(Event(TriggerType.OnUnitStatusEffectsUpdate, unit.Id));
        }

        private static string StatKey(string kind) => kind == "Critical" ? UnitAttr.CritChance.ToString() : kind;

        #endregion

        #region Interact, pickups, loot and escape

        /// <summary>
        /// The hero's board actions, unless stunned (the client blocks every card then): Interact
        /// with the chests and shrines next to it, Escape when it stands on an escape tile, Parley
        /// once the meter is full.
        /// </summary>
        private List<PlayerAction> BoardActions(BattleUnit unit)
        {
            var actions = new List<PlayerAction>();
            if (!unit.IsHero)
            {
                return actions;
            }

            var tile = TileById(unit.TileId);
            var near = BoardObjects.Where(o => o.IsInteractable && Distance(tile, TileById(o.TileId)) <= 1).Select(o => o.Id).ToList();
            if (near.Any() && !IsStunned(unit))
            {
                var interact = new AbilityData { AbilityId = "Interact", DisplayName = "Interact" };
                actions.Add(NewAction(unit, InteractAction, interact, near, true));
            }

            if (IsEscapeTile(unit.TileId) && !IsStunned(unit))
            {
                var escape = new AbilityData { AbilityId = "Escape", DisplayName = "Escape" };
                actions.Add(NewAction(unit, EscapeAction, escape, new List<int> { unit.TileId }, true));
            }

            var parley = ParleyActionOf(unit);
            if (parley != null)
            {
                actions.Add(parley);
            }

            return actions;
        }

        private void AnswerBoardAction(BattleUnit unit, PlayerAction action, object[] payload)
        {
            if (action.ActionType == InteractAction)
            {
                int id = payload != null && payload.Length > 0 ? Convert.ToInt32(payload[0]) : 0;
                var board = BoardObjects.FirstOrDefault(o => o.Id == id && action.AvailableTargetsIds.Contains(id));
                if (board != null)
                {
                    Interact(unit, board);
                }
            }
            else if (action.ActionType == EscapeAction && IsEscapeTile(unit.TileId))
            {
                Escape(unit);
            }
            else if (action.ActionType == ParleyAction)
            {
                AnswerParley(unit, action, payload);
            }
        }

        /// <summary>
        /// The hero uses a chest or shrine: OnInteract, its abilities (on the hero, on itself),
        /// its loot offered to the player, one use spent, and it goes once used up (when it is
        /// destroyed after use).
        /// </summary>
        public void Interact(BattleUnit hero, BoardObject board)
        {
            Send(Event(TriggerType.OnInteract, board.Id, hero.Id));
            foreach (var key in new[] { InteractableAttr.InteractAbility, InteractableAttr.ActivationAbility })
            {
                string name = board.Object.ValueOf<string>(key.ToString());
                if (!string.IsNullOrEmpty(name))
                {
                    var ability = Factory.GenerateDefaultAbility(name);
                    int heal = RNG.Range(ability.ValueOf<int>(Attr.HealingLow.ToString()), ability.ValueOf<int>(Attr.HealingHigh.ToString()) + 1);
                    if (heal > 0)
                    {
                        var results = new List<Result>();
                        SetHealth(hero, Math.Min(hero.MaxHealth, hero.Health + heal), hero, DamageType.Pure, false, results, DamageSourceType.Passive);
                        Send(results);
                    }

                    InflictAll(hero, ability.ValueOf<List<StatusEffectInflict>>("AppliedStatusEffects"), 1);
                }
            }

            var loot = board.Object.ValueOf<List<LootItem>>("loot") ?? new List<LootItem>();
            var done = new List<Result> { Change(board.Object, "loot", new List<LootItem>()) };
            int uses = board.Object.ValueOf<int>(InteractableAttr.NumberOfUses.ToString()) - 1;
            done.Add(Change(board.Object, InteractableAttr.NumberOfUses.ToString(), uses));
            Send(done);
            OfferLoot(hero, loot);
            if (uses <= 0 && board.Object.ValueOf<bool>(InteractableAttr.DestroyAfterUse.ToString()))
            {
                done = new List<Result>();
                RemoveBoardObject(board, done);
                Send(done);
            }
        }

        /// <summary>
        /// A unit that stops on a tile with a status effect gets it (OnTileEffectApply); a hero who
        /// stops on a pickup takes it: the pickup goes and its loot is offered.
        /// </summary>
        private void OnUnitEntersTile(BattleUnit unit, int tileId)
        {
            var effect = TileById(tileId)?.Effect;
            var card = string.IsNullOrEmpty(effect) ? null : DataController.GetDefaultBuff(effect);
            if (card != null)
            {
                Send(Event(TriggerType.OnTileEffectApply, unit.Id, tileId));
                ApplyStatusEffect(unit, card, 1);
            }

            BoardObject pickup;
            lock (stateLock)
            {
                pickup = boardObjects.FirstOrDefault(o => o.Alive && o.IsPickup && o.TileId == tileId);
            }

            if (pickup == null || !unit.IsHero)
            {
                return;
            }

            var results = new List<Result>();
            RemoveBoardObject(pickup, results);
            Send(results);
            OfferLoot(unit, pickup.Object.ValueOf<List<LootItem>>("loot") ?? new List<LootItem>());
        }

        /// <summary>
        /// Offers each loot item to the hero's player, one at a time, through its looting screen
        /// (LootItemAction, LootGemAction, LootRuneAction, LootTomeAction; gold and other resources
        /// through LootResourceAction, which the client awards itself) together with
        /// SellLootAction, which salvages it for its sell price. Bracketed by LootingStart and
        /// LootingEnd.
        /// </summary>
        public void OfferLoot(BattleUnit hero, List<LootItem> loot)
        {
            if (!loot.Any())
            {
                return;
            }

            var actor = ActorOf(hero);
            Send(Event(TriggerType.LootingStart));
            foreach (var item in loot)
            {
                string type, key;
                switch (item)
                {
                    case Item _: type = "LootItemAction"; key = "Item"; break;
                    case Gem _: type = "LootGemAction"; key = "Gem"; break;
                    case Rune _: type = "LootRuneAction"; key = "Rune"; break;
                    case Tome _: type = "LootTomeAction"; key = "Tome"; break;
                    default: type = "LootResourceAction"; key = "LootItem"; break;
                }

                var take = new PlayerAction { Id = RNG.NextId, ActionType = type };
                take.UpdateValue(key, item);
                take.UpdateValue("UnitId", hero.Id);
                var actions = new List<PlayerAction> { take };
                if (key != "LootItem")
                {
                    var sell = new PlayerAction { Id = RNG.NextId, ActionType = SellLootAction };
                    sell.UpdateValue(key, item);
                    actions.Add(sell);
                }

                var answer = Ask(actor, actions);
                if (answer == null)
                {
                    break;
                }

                if (answer.Item1 == take.Id)
                {
                    TakeLoot(item, answer.Item2);
                }
                else
                {
                    API.AwardGold(item.SellPrice.Amount, true);
                    Send(Event(TriggerType.OnPlayerReceiveGold, hero.Id, item.SellPrice.Amount, API.GetGold()));
                }
            }

            Send(Event(TriggerType.LootingEnd));
        }

        /// <summary>
        /// Debug command (GameAPI.AddLootToPlayer): the loot goes to the human player, offered
        /// through the looting screens the next time the flow waits for that player.
        /// </summary>
        public void GiveLoot(LootItem loot)
        {
            givenLoot.Enqueue(loot);
        }

        private readonly System.Collections.Concurrent.ConcurrentQueue<LootItem> givenLoot = new System.Collections.Concurrent.ConcurrentQueue<LootItem>();
        private bool offeringGivenLoot;

        /// <summary>
        /// Offers the loot handed to the human player while the flow waits for it; true when it did,
        /// so the waiting actions are asked again.
        /// </summary>
        private bool OfferGivenLoot(PlayerActor actor)
        {
            var hero = Units.FirstOrDefault(u => u.IsHero && u.Alive);
            if (offeringGivenLoot || givenLoot.IsEmpty || actor.Player != HumanPlayer || hero == null)
            {
                return false;
            }

            var loot = new List<LootItem>();
            while (givenLoot.TryDequeue(out var item))
            {
                loot.Add(item);
            }

            offeringGivenLoot = true;
            try
            {
                OfferLoot(hero, loot);
            }
            finally
            {
                offeringGivenLoot = false;
            }

            return true;
        }

        private void TakeLoot(LootItem loot, object[] payload)
        {
            int heroId = payload != null && payload.Length > 0 ? Convert.ToInt32(payload[0]) : 0;
            switch (loot)
            {
                case Item item:
                    int replaced = payload.Length > 1 ? Convert.ToInt32(payload[1]) : 0;
                    var old = SessionController.CurrentSession.Party.Heroes.FirstOrDefault(h => h.Id == heroId)?.Items.FirstOrDefault(i => i.Id == replaced);
                    if (old != null) API.ReplaceItem(item, old, heroId); else API.EquipItem(item, heroId);
                    break;
                case Gem gem:
                    API.EquipGem(gem, heroId, payload[1] as string);
                    break;
                case Rune rune:
                    int replacedRune = payload.Length > 1 ? Convert.ToInt32(payload[1]) : 0;
                    var oldRune = SessionController.CurrentSession.Party.Heroes.FirstOrDefault(h => h.Id == heroId)?.Runes.FirstOrDefault(r => r.Id == replacedRune);
                    if (oldRune != null) API.ReplaceRune(rune, oldRune, heroId); else API.EquipRune(rune, heroId);
                    break;
                case Tome tome:
                    API.LootTome(heroId, tome);
                    break;
            }
        }

        /// <summary>
        /// The hero leaves the battle through the escape tile it stands on.
        /// </summary>
        public void Escape(BattleUnit hero)
        {
            lock (stateLock)
            {
                hero.Alive = false;
            }

            EscapedHeroes++;
            escapedIds.Add(hero.Id);
            // The hero's turn ends before it leaves the board: a removed hero no longer hears its turn end.
            Send(Event(TriggerType.OnUnitTurnEnd, hero.Id));
            Send(new Result(nextResultId++) { ResultType = ResultType.NestObjectDestroyed, ResultData = new NestObjectDestroyedData { NestObjectId = hero.Id } });
        }

        #endregion
    }
}
