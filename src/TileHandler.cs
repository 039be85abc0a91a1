/*
 * Keeps the battle map's tile visualizers and draws hover, targeting, range, push and sleep
 * previews on them. Callers register tiles with AddTile and set CurrentAbility and
 * CurrentAbilityObject, then call one of the Show or Highlight methods. These methods ask the game
 * API for tile ids in a square, circle, line or queen-lane pattern, map the ids back to
 * visualizers through the tile list or the visualizer registry, and mark each tile. Tiles that get
 * a highlight are recorded in tileCache so that DeselectAllTiles, UntargetAllTiles and
 * ResetTileHighlights can undo them, while sleep markers are tracked in sleepCache. Most display
 * methods start with UntargetAllTiles, so each new preview replaces the one before it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.EventSystems;
using Nest.Core;
using Nest.Core.Domain;
using Nest.Core.Util;
using UntamedTactics.Domain;
using TileData = UntamedTactics.Overworld.Domain.GameDesign.BattleMap.TileData;
using PatternType = UntamedTactics.Domain.Ability.PatternType;

public class TileHandler : MonoBehaviour
{
    public SessionController SessionController;
    public UTVisualizer UTVisualizer;
    /// <summary>
    /// Every registered tile visualizer. Lookups by Id and by coordinates scan this list linearly.
    /// </summary>
    public readonly List<TileVisualizer> tiles = new List<TileVisualizer>();
    /// <summary>
    /// Tiles whose highlight or targeting was set through this handler. The HashSet keeps a tile
    /// from being recorded twice when several passes mark it. The clear methods drop a tile only
    /// once it reports neither highlighted nor targeted.
    /// </summary>
    private readonly HashSet<TileVisualizer> tileCache = new HashSet<TileVisualizer>();
    /// <summary>
    /// Tiles whose sleep marker is on. It is kept apart from tileCache, so clearing targets never
    /// hides sleep markers.
    /// </summary>
    private List<TileVisualizer> sleepCache = new List<TileVisualizer>();

    public MoveAction MoveAction;
    public AbilityData CurrentAbility;
    public AbilityObject CurrentAbilityObject;
    public TileVisualizer CurrentTile;
    public bool mouseHoveringAvailable = false;
    private List<TileData> tileData;

    /// <summary>
    /// Effect size of the selected ability, read from its Dimensions attribute, or 0 when no
    /// ability is selected.
    /// </summary>
    public int CurrentAbilityEffectRange
    {
        get
        {
            if (CurrentAbility != null)
            {
                return CurrentAbility.ValueOf<int>(UntamedTactics.Domain.Ability.Attr.Dimensions.ToString());
            }

            return 0;
        }
    }


    /// <summary>
    /// Cast range of the selected ability, read from its Range attribute, or 0 when no ability is
    /// selected. The previews use it only to choose a square query (1 or less) or a circle query.
    /// </summary>
    public int CurrentAbilityCastRange
    {
        get
        {
            if (CurrentAbility != null)
            {
                return CurrentAbility.ValueOf<int>(UntamedTactics.Domain.Ability.Attr.Range.ToString());
            }

            return 0;
        }
    }

    /// <summary>
    /// Does nothing when no registered tile has these X and Y values. First cannot throw here
    /// because Exists has already confirmed a match.
    /// </summary>
    public void TrySelectTileBasedOnCoordinates(Nest.Components.Grid.Coordinates coords)
    {
        var exists = tiles.Exists(tile => tile.TileCoordinates.X == coords.X && tile.TileCoordinates.Y == coords.Y);

        if (exists)
        {
            var selectedTile = tiles.First(tile => tile.TileCoordinates.X == coords.X && tile.TileCoordinates.Y == coords.Y);
            ControllerSelectTile(selectedTile);
        }
    }

    /// <summary>
    /// Unhovers the previous tile before hovering the new one, so only one tile shows hover at a
    /// time. The tile argument must be non-null, because HoverTile is called on it straight away.
    /// </summary>
    public void ControllerSelectTile(TileVisualizer tile)
    {
        if (CurrentTile != null)
        {
            this.CurrentTile.UnhoverTile();
        }

        CurrentTile = tile;
        this.CurrentTile.HoverTile();
    }

    /// <summary>
    /// Picks the registered tile nearest to a point built from half the largest position values.
    /// For tiles with x up to 10 and z up to 8, the point is (5, 4, 4). Max throws on an empty
    /// list, so at least one tile must be registered.
    /// </summary>
    public Transform MapCenter()
    {
        var maxX = tiles.Max(t => t.Position.x);
        var maxY = tiles.Max(t => t.Position.z);
        var maxZ = tiles.Max(t => t.Position.z);
        var centerfX = maxX / 2f;
        var centerfY = maxZ / 2f;
        var centerfZ = maxY / 2f;
        var center = new Vector3(centerfX, centerfY, centerfZ);
        var MapCenter = tiles.OrderBy(d => Vector3.Distance(d.Position, center)).First();
        return MapCenter.transform;
    }

    /// <summary>
    /// A tile must be added here before any lookup or highlight pass in this class can see it.
    /// Duplicates are not filtered.
    /// </summary>
    public void AddTile(TileVisualizer tile)
    {
        tiles.Add(tile);
    }

    public void RemoveTile(TileVisualizer tile)
    {
        tiles.Remove(tile);
    }

    /// <summary>
    /// Returns tileData when it is set. Otherwise it reads the tile list from the current
    /// encounter's data card on every access. If that card is not a BattleEncounterDataCard, the
    /// as-cast gives null and the Map access throws.
    /// </summary>
    private List<TileData> TileData
    {
        get
        {
            if (this.tileData != null)
            {
                return this.tileData;
            }
            
            return (this.SessionController.GameDesignCard.GetDataCard(this.SessionController.CurrentEncounter.Name) as BattleEncounterDataCard).Map.Tiles;
        } 
    }

    /// <summary>
    /// All or nothing: returns null if any id has no registered tile. Otherwise it returns the
    /// visualizers in the order of the ids, and a repeated id gives a repeated entry. For example,
    /// ids [3, 7] with 7 unregistered give null.
    /// </summary>
    public List<TileVisualizer> GetTiles(List<int> tileIds)
    {
        var anyMissingTile = !tileIds.All(id => tiles.Exists(t => t.Id == id));
        if (anyMissingTile)
        {
            return null;
        }
        return tileIds.Select(id => tiles.First(t => t.Id == id)).ToList();
    }

    /// <summary>
    /// Grows a line outward from castTile. Each step adds the remaining tile whose direction from
    /// originTile makes the smallest angle with the origin-to-cast vector. The result holds
    /// castTile plus up to range more tiles. With piercing false, the walk stops after the first
    /// tile holding a character or obstacle, and that tile is included.
    /// </summary>
    public List<TileVisualizer> GetTargetedTilesByLineAttack(TileVisualizer originTile, TileVisualizer castTile, int range, bool piercing = true)
    {
        var startingPos = originTile.Position;
        var castingAt = castTile.Position;
        var delta = castingAt - startingPos;
        var ret = new List<TileVisualizer>() {castTile};

        for (int i = 0; i < range; i++)
        {
            // Except removes tiles already chosen. OrderBy is stable, so tiles at equal angles are
            // taken in registration order. First throws if range is larger than the number of
            // tiles left.
            var availableTiles = tiles.Except(ret).OrderBy(t => Vector3.Angle(t.Position - startingPos, delta));
            var closestTile = availableTiles.First();
            ret.Add(closestTile);
            if (!piercing && (closestTile.Character != null || closestTile.Obstacle != null))
            {
                break;
            }
        }

        return ret;
    }

    /// <summary>
    /// Previews what the selected ability hits when aimed at tile. The source is sourceTile or,
    /// failing that, the current character's tile. Shape picks the path: a Line shows a lane from
    /// the source to tile, a Cross shows queen lanes around the source, a self AoE shows the
    /// ability object's available targets, and any other shape shows a square or circle around
    /// tile.
    /// </summary>
    public void ShowEffectTargetTilesPlayer(TileVisualizer tile, bool hideMove = true, TileVisualizer sourceTile = null)
    {
        // Runs before the null checks, so even an early return clears the previous preview.
        // hideMove is inverted into showMove.
        UntargetAllTiles(!hideMove);
        if (tile == null)
        {
            return;
        }

        if (this.CurrentAbility == null || this.CurrentAbilityObject == null)
        {
            return;
        }

        // With no source tile passed, both the current character and its tile must exist.
        // Otherwise nothing beyond the clearing is shown.
        if (sourceTile == null)
        {
            if (this.UTVisualizer.AbilityHandler.CurrentCharacter == null || this.UTVisualizer.AbilityHandler.CurrentCharacter.currentTile == null)
            {
                return;
            }
        }

        TileVisualizer heroTile;
        if (sourceTile != null)
        {
            heroTile = sourceTile;
        }
        else
        {
            heroTile = this.UTVisualizer.AbilityHandler.CurrentCharacter.currentTile;
        }


        if (heroTile == null)
        {
            return;
        }

        // The Push attribute is optional. When it is absent, the value stays 0 and no push preview
        // is drawn. When it is present, every branch below passes PushRange+1 to
        // HighlightPushedRanged.
        int PushRange = 0;
        
        if(this.CurrentAbility.HasAttribute(UntamedTactics.Domain.Ability.Attr.Push.ToString())) 
        {
            PushRange = CurrentAbility.GetValue<int>(UntamedTactics.Domain.Ability.Attr.Push.ToString());
        }
        
        int effectRange = 0;
        effectRange = CurrentAbilityEffectRange;
        int range = 0;
        range = CurrentAbilityCastRange;
        // The aimed tile is marked before the shape dispatch, so it stays marked even when a lane
        // or query returns no tiles.
        tile.IsBeingTargeted();

        // Diamond is the default when the ability has no Shape attribute. It gets no branch of its
        // own and reaches the square or circle query at the end.
        PatternType clicked_tiles_ability_type = PatternType.Diamond;

        if (this.CurrentAbility.HasAttribute(UntamedTactics.Domain.Ability.Attr.Shape.ToString()))
        {
            clicked_tiles_ability_type = CurrentAbility.GetValue<PatternType>(UntamedTactics.Domain.Ability.Attr.Shape.ToString());
        }

        if (clicked_tiles_ability_type == PatternType.Line)
        {
            heroTile.ShowLineAttackVisual();
            // Any Diagonal attribute value above 0 sets the flag passed as nonDiagonal.
            bool nonDiagonal = CurrentAbility.ValueOf<int>(UntamedTactics.Domain.Ability.Attr.Diagonal.ToString()) > 0;
            
            // Lane ids come from the game API. Each id is mapped through the registry, and ids
            // whose visualizer is not a TileVisualizer are skipped.
            var occupied = this.UTVisualizer.GameHost.GameAPI.GetLineAttackLane(heroTile.Id, tile.Id, effectRange,  nonDiagonal);
            
            
            // Counts only the mapped tiles along the lane. The count is passed as
            // HighlightPushedRanged's effectRange, so the third mapped tile passes 2.
            int distanceCounter = 0;
            occupied.ForEach(t =>
            {
                var visualizer = this.UTVisualizer.Registry.GetVisualizer(t) as TileVisualizer;
                if (visualizer != null && visualizer != null)
                {
                    visualizer?.IsBeingTargeted();
                    if (PushRange > 0)
                    {
                        HighlightPushedRanged(heroTile, visualizer, distanceCounter, PushRange+1);
                    }
                    
                    distanceCounter++;
                }
            });
            return;
        }

        if (clicked_tiles_ability_type == PatternType.Cross)
        {
            heroTile.ShowLineAttackVisual();

            bool nonDiagonal = CurrentAbility.ValueOf<int>(UntamedTactics.Domain.Ability.Attr.Diagonal.ToString()) > 0;
            
            // Lanes are taken around the source tile only. The aimed tile plays no part in
            // choosing them.
            var queenLanes = this.UTVisualizer.GameHost.GameAPI.GetQueenLanes(heroTile.Id, effectRange,  nonDiagonal);
            
            int distanceCounter = 0;
            queenLanes.ForEach(t =>
            {
                var visualizer = this.UTVisualizer.Registry.GetVisualizer(t) as TileVisualizer;
                if (visualizer != null && visualizer != null)
                {
                    visualizer.IsBeingTargeted();
                    if (PushRange > 0)
                    {
                        HighlightPushedRanged(heroTile, visualizer, distanceCounter, PushRange+1);
                    }
                }
            }); 
            return;
        }

        // Self AoE abilities take their tiles from CurrentAbilityObject.AvailableTargets instead
        // of a shape query. Registry entries that are not TileVisualizers are skipped.
        if (this.CurrentAbility.IsSelfAoE)
        {
            this.CurrentAbilityObject.AvailableTargets.Select(t => this.UTVisualizer.Registry.GetVisualizer(t)).ToList().ForEach(t =>
            {
                if (t != null)
                {
                    var visualizer = t as TileVisualizer;
                    if (visualizer != null)
                    {
                        visualizer.IsBeingTargeted();
                        if (PushRange > 0)
                        {
                            HighlightPushedRanged(heroTile, visualizer, 0, PushRange+1);
                        }
                    }
                }
            });
            return;
        }

        
        // A cast range of 1 or less selects the square query, and anything larger selects the
        // circle. Both queries are centred on the aimed tile with radius effectRange.
        var tileRanges = range <= 1
            ? this.UTVisualizer.GameHost.GameAPI.GetSquareRange(tile.Data.Id, effectRange)
            : this.UTVisualizer.GameHost.GameAPI.GetCircleRange(tile.Data.Id, effectRange);

        // Keeps only registered tiles whose id is in the returned list. Ids with no registered
        // tile are ignored.
        tiles.Where(t => tileRanges.Contains(t.Data.Id)).ToList().ForEach(t =>
        {
            if (t != null)
            {
                t.IsBeingTargeted();
                if (PushRange > 0)
                {
                    HighlightPushedRanged(heroTile, t, 0, PushRange+1);
                }
            }
        });
    }
    /// <summary>
    /// Adds a tile without changing its look, so a tile marked elsewhere is still visited by the
    /// clear methods.
    /// </summary>
    public void AddTileToCache(TileVisualizer tile)
    {
        tileCache.Add(tile);
    }

    /// <summary>
    /// Hides the move action, clears targeting, then marks the tiles within an enemy's movement
    /// range around tile.
    /// </summary>
    public void ShowEnemiesWalkingDistance(TileVisualizer tile, int range, int highlightType = 1)
    {
        this.MoveAction.Hide();
        UntargetAllTiles(false);

        // if range = 0 set walking distance 0
        var visualRange = range == 0 ? 0 : range - 1;

        // if range = 1 show box around
        if (range == 1)
        {
            visualRange = 1;
        }


        // A visual radius of exactly 1 uses the square query. So range 1 and range 2 both give a
        // radius-1 square, while range 4 gives a radius-3 circle.
        var tileRanges = visualRange == 1
            ? this.UTVisualizer.GameHost.GameAPI.GetSquareRange(tile.Data.Id, visualRange)
            : this.UTVisualizer.GameHost.GameAPI.GetCircleRange(tile.Data.Id, visualRange);

        tiles.Where(t => tileRanges.Contains(t.Data.Id)).ToList().ForEach(t =>
        {
            // highlightType 0 marks tiles as targeted without adding them to tileCache. Any other
            // value highlights them and caches them for the clear methods.
            if (highlightType == 0)
            {
                t.IsBeingTargeted();
            }
            else
            {
                t.EnableHighlight(highlightType);
                this.tileCache.Add(t);
            }
        });
    }

    /// <summary>
    /// Shows sleep markers in a radius around tile, using the same range-to-radius rule as
    /// ShowEnemiesWalkingDistance. The previous sleep markers are cleared first, and tileCache is
    /// left alone.
    /// </summary>
    public void ShowSleepRadius(TileVisualizer tile, int range, int highlightType = 1)
    {
        UnhighlightSleepRadius();
        // if range = 0 set walking distance 0
        var visualRange = range == 0 ? 0 : range - 1;

        // if range = 1 show box around
        if (range == 1)
        {
            visualRange = 1;
        }


        var tileRanges = visualRange == 1
            ? this.UTVisualizer.GameHost.GameAPI.GetSquareRange(tile.Data.Id, visualRange)
            : this.UTVisualizer.GameHost.GameAPI.GetCircleRange(tile.Data.Id, visualRange);

        var tilesToHighlight = tiles.Where(t => tileRanges.Contains(t.Data.Id)).ToList();
        // Recorded before the markers are switched on, so UnhighlightSleepRadius can find every
        // one of them.
        sleepCache.AddRange(tilesToHighlight);
        
        tilesToHighlight.ForEach(t =>
        {
            // highlightType 4 tints the marker with the tile's glowRed, and every other value
            // tints it grey.
            if (highlightType == 4)
            {
                t.SleepHighlightObject.GetComponent<SpriteRenderer>().color = t.glowRed;
            }
            else
            {
                t.SleepHighlightObject.GetComponent<SpriteRenderer>().color = Color.grey;
            }

            t.SleepHighlightObject.SetActive(true);
        });
    }
    
    /// <summary>
    /// Switches off the marker of each recorded tile, skipping markers already off, then empties
    /// the cache.
    /// </summary>
    public void UnhighlightSleepRadius()
    {
        sleepCache.ForEach(t =>
        {
            if (t.SleepHighlightObject.activeSelf)
            {
                t.SleepHighlightObject.SetActive(false);
            }
        });

        sleepCache.Clear();
    }

    /// <summary>
    /// Previews an enemy ability cast from enemyTile at sellectedTile. A null ability stops after
    /// the clearing. Shape and Push are read with ValueOf and no HasAttribute check.
    /// </summary>
    public void ShowTargetedTilesEnemies(TileVisualizer enemyTile, UnitVisualizer enemyCaster, TileVisualizer sellectedTile, int effectRange, AbilityData usedAbility, int highlightType = 0)
    {
        UntargetAllTiles(false);
        if (usedAbility == null)
        {
            return;
        }
        sellectedTile.IsBeingTargeted();
        PatternType clicked_tiles_ability_type = usedAbility.ValueOf<UntamedTactics.Domain.Ability.PatternType>(UntamedTactics.Domain.Ability.Attr.Shape.ToString());

        int PushRange = usedAbility.ValueOf<int>(UntamedTactics.Domain.Ability.Attr.Push.ToString());
        
        // A Line takes this lane path only when highlightType is 0. With any other highlightType,
        // a Line falls to the next branch and is drawn as queen lanes.
        if (clicked_tiles_ability_type == PatternType.Line && highlightType == 0)
        {
            bool nonDiagonal = usedAbility.ValueOf<int>(UntamedTactics.Domain.Ability.Attr.Diagonal.ToString()) > 0;
            // The caster's id is passed along to the lane query.
            var tileIds= this.UTVisualizer.GameHost.GameAPI.GetLineAttackLane(enemyTile.Id, sellectedTile.Id, effectRange, nonDiagonal, enemyCaster.Id.ToString());
            tileIds.ForEach(t =>
            {
                var visualizer = this.UTVisualizer.Registry.GetVisualizer(t) as TileVisualizer;
                if (visualizer != null)
                {
                    if (highlightType == 0)
                    {
                        visualizer.IsBeingTargeted();
                    }
                    else
                    {
                        // A tile holding an obstacle, or a character on a tile other than the
                        // caster's, gets highlight 2 instead of highlightType.
                        if((enemyTile != visualizer && visualizer.Character != null) || visualizer.Obstacle != null) {
                            visualizer.EnableHighlight(2);
                        }
                        else {
                            visualizer.EnableHighlight(highlightType);
                        }
                        this.tileCache.Add(visualizer);     
                    }
                    
                    // The push preview always runs from the caster toward the selected tile,
                    // whichever lane tile is being processed.
                    if (PushRange > 0)
                    {
                        HighlightPushedRanged(enemyTile, sellectedTile, effectRange, PushRange, highlightType);
                    }
                }
            });
            return;
        }
        
        if ((clicked_tiles_ability_type == PatternType.Cross || clicked_tiles_ability_type == PatternType.Line) )
        {
            sellectedTile.ShowLineAttackVisual();
            bool nonDiagonal = usedAbility.ValueOf<int>(UntamedTactics.Domain.Ability.Attr.Diagonal.ToString()) > 0;
            // Queen lanes are taken around the caster with one more than effectRange.
            var tileIds= this.UTVisualizer.GameHost.GameAPI.GetQueenLanes(enemyTile.Id, effectRange+1, nonDiagonal, enemyCaster.Id.ToString());
            tileIds.ForEach(t =>
            {
                var visualizer = this.UTVisualizer.Registry.GetVisualizer(t) as TileVisualizer;
                if (visualizer != null)
                {
                    if (highlightType == 0)
                    {
                        visualizer.IsBeingTargeted();
                    }
                    else
                    {
                        if((enemyTile != visualizer && visualizer.Character != null) || visualizer.Obstacle != null) {
                            visualizer.EnableHighlight(2);
                        }
                        else {
                            visualizer.EnableHighlight(highlightType);
                        }
                        
                        this.tileCache.Add(visualizer);
                    }
                    if (PushRange > 0)
                    {
                        HighlightPushedRanged(enemyTile, sellectedTile, effectRange, PushRange, highlightType);
                    }
                }
            });
            return;
        }
        
        
        
        // No return follows this block. The caster's tile is marked, and then the area around the
        // selected tile is marked as well.
        if (usedAbility.IsSelfAoE)
        {
            if(highlightType == 0) {
                enemyTile.IsBeingTargeted();
            }
            else {
                enemyTile.EnableHighlight(highlightType);
                this.tileCache.Add(enemyTile);  
            }
            
        }

        var range = usedAbility.ValueOf<int>(UntamedTactics.Domain.Ability.Attr.Range.ToString());
        // A cast range of 1 or less selects the square query, and a larger range selects the
        // circle. Both are centred on the selected tile.
        var tileRanges = range <= 1
            ? this.UTVisualizer.GameHost.GameAPI.GetSquareRange(sellectedTile.Data.Id, effectRange)
            : this.UTVisualizer.GameHost.GameAPI.GetCircleRange(sellectedTile.Data.Id, effectRange);

        tiles.Where(t => tileRanges.Contains(t.Data.Id)).ToList().ForEach(tl =>
            {
                if (highlightType == 0)
                {
                    tl.IsBeingTargeted();
                }
                else
                {
                    // Tiles holding an obstacle, or a character not on the caster's tile, take
                    // highlight 2. Other tiles take highlightType.
                    if((enemyTile != tl && tl.Character != null) || tl.Obstacle != null) {
                        tl.EnableHighlight(2);
                    }
                    else {
                        tl.EnableHighlight(highlightType);
                    }
                    this.tileCache.Add(tl);
                }

                if (PushRange > 0)
                {
                    HighlightPushedRanged(enemyTile, sellectedTile, effectRange, PushRange, highlightType);
                }
            }
        );
    }

    /// <summary>
    /// Shows simple tile highlighter when hovering over an object
    /// </summary>
    public void ShowTargetedTilesObject(TileVisualizer objectTile, AbilityData usedAbility, int highlightType = 0)
    {
        // Has no shape dispatch. The area is always a square or a circle around objectTile with
        // radius Dimensions.
        UntargetAllTiles(false);
        int PushRange = usedAbility.ValueOf<int>(UntamedTactics.Domain.Ability.Attr.Push.ToString());
        var effectRange = usedAbility.ValueOf<int>(UntamedTactics.Domain.Ability.Attr.Dimensions.ToString());

        // For self AoE, objectTile itself is marked before the area query runs.
        if (usedAbility.IsSelfAoE)
        {
            if (highlightType == 0)
            {
                objectTile.IsBeingTargeted();
            }
            else
            {
                objectTile.EnableHighlight(highlightType);
                this.tileCache.Add(objectTile);
            }
        }
        
        var range = usedAbility.ValueOf<int>(UntamedTactics.Domain.Ability.Attr.Range.ToString());
        var tileRanges = range <= 1
            ? this.UTVisualizer.GameHost.GameAPI.GetSquareRange(objectTile.Data.Id, effectRange)
            : this.UTVisualizer.GameHost.GameAPI.GetCircleRange(objectTile.Data.Id, effectRange);

        tiles.Where(t => tileRanges.Contains(t.Data.Id)).ToList().ForEach(t =>
        {
            if (highlightType == 0)
            {
                // Passes true to IsBeingTargeted, unlike the other previews in this class.
                t.IsBeingTargeted(true);
            }
            else
            {
                t.EnableHighlight(highlightType);
                tileCache.Add(t);
            }
            // Every tile in the area except objectTile that holds a movable obstacle or any
            // character gets an arrow relative to objectTile's transform.
            if (PushRange > 0)
            {
                if (t != objectTile)
                {
                    if (t.Obstacle != null && t.Obstacle.movable) 
                    {
                        t.ShowPushPreviewArrow(objectTile.transform);
                    }
                    else if(t.Character != null) 
                    {
                        t.ShowPushPreviewArrow(objectTile.transform);
                    }
                }
            }
          
        });

    }

    /// <summary>
    /// When onInteractingUnit is true, the acting unit's tile is marked targeted and objectTile is
    /// highlighted. The current character is preferred, with the current enemy as fallback. With
    /// neither present, nothing changes, not even the clearing. The objectTile highlight is not
    /// cached. Otherwise the call goes to ShowTargetedTilesObject.
    /// </summary>
    public void ShowTargetedTilesInteractable(TileVisualizer objectTile, AbilityData usedAbility, bool onInteractingUnit, int highlightType = 0)
    {
        if (onInteractingUnit)
        {
                    
            UnitVisualizer unitTile = this.UTVisualizer.AbilityHandler.CurrentCharacter;
                    
            if (unitTile == null)
            {
                unitTile = this.UTVisualizer.AbilityHandler.CurrentEnemy;
            }
            
            if(unitTile != null) {
                this.UntargetAllTiles(false);
                unitTile.currentTile.IsBeingTargeted(true);
                objectTile.EnableHighlight(highlightType);
            }
            return; 
        }
        
        ShowTargetedTilesObject(objectTile, usedAbility, highlightType);
    }

    /// <summary>
    /// Walks a lane of length effectRange+pushRange from enemyTile through sellectedTile by id
    /// index. Index effectRange must hold a character or obstacle, or nothing is pushed and the
    /// walk ends. Indices past effectRange are the push destinations. For example, effectRange 2
    /// and pushRange 2 check index 2 and mark index 3 onward.
    /// </summary>
    private void HighlightPushedRanged(TileVisualizer enemyTile, TileVisualizer sellectedTile, int effectRange, int pushRange, int highlightType = 0)
    {
        // Pushing a tile onto itself shows nothing.
        if (enemyTile == sellectedTile)
        {
            return;
        }
        // enemyTile must hold a character, because its UnitId is read here.
        var occupied= this.UTVisualizer.GameHost.GameAPI.GetLineAttackLane(enemyTile.Id, sellectedTile.Id, effectRange + pushRange, true, enemyTile.Character.UnitId);
        for (int i = 0; i < occupied.Count(); i++)
        {
            var visualizer = this.UTVisualizer.Registry.GetVisualizer(occupied[i]) as TileVisualizer;
            if (visualizer != null)
            {
                if(i == effectRange && visualizer.Character == null && visualizer.Obstacle == null) {
                    return; //we are approaching a blank tile, which means there is nothing here incline yet...
                }
                    // Destination tiles are checked for collision with the caster's character when
                    // highlightType is 0, or given highlight 4 otherwise. In both cases they are
                    // cached.
                    if (i > effectRange)
                    {
                        if (highlightType == 0)
                        {
                            visualizer.IsPlacablesCollide(enemyTile.Character);
                            this.tileCache.Add(visualizer);
                        }
                        else
                        {
                            visualizer.EnableHighlight(4);
                            this.tileCache.Add(visualizer);
                        }
                    }

                    // An immovable obstacle with no character stops the walk after that tile has
                    // been marked.
                    if(visualizer.Character == null && visualizer.Obstacle != null && !visualizer.Obstacle.movable) {
                        Debug.Log($"[range] not movable {visualizer.TileCoordinates}");
                        return; // wall - can't push more
                    }
                }
            
        }
    }

    /// <summary>
    /// Ids with no registered tile are ignored. Every matched tile is cached so the clear methods
    /// can undo it.
    /// </summary>
    public void HighlightTiles(List<int> targets, int highlightType = 1)
    {
        this.MoveAction.Hide();

        UntargetAllTiles(false);
        tiles.Where(t => targets.Contains(t.Data.Id)).ToList().ForEach(t =>
        {
            t.EnableHighlight(highlightType);
            this.tileCache.Add(t);
        });
    }

    /// <summary>
    /// CurrentAbility must be set. For any ability other than "Move", the range area is highlighted
    /// and flagged first. Then HighlightInteractions marks the targets with type 3 for Move or 2
    /// otherwise.
    /// </summary>
    public void HighlightTilesTargetsAndRange(TileVisualizer tile, List<int> availableTargets, int range)
    {
        this.MoveAction.Hide();

        UntargetAllTiles(false);
        if (this.CurrentAbility.AbilityId != "Move")
        {
            // if range = 1 show box around                
            var tileRanges = range == 1
                ? this.UTVisualizer.GameHost.GameAPI.GetSquareRange(tile.Data.Id, range)
                : this.UTVisualizer.GameHost.GameAPI.GetCircleRange(tile.Data.Id, range);

            tiles.Where(t => tileRanges.Contains(t.Data.Id)).ToList().ForEach(t =>
            {
                t.EnableHighlight(1);
                t.SetRangeStatus(true);
                this.tileCache.Add(t);
            });
        }


        if (this.CurrentAbility.AbilityId == "Move")
        {
            // HighlightInteractions runs UntargetAllTiles again over the cache, which by now
            // includes the range tiles.
            HighlightInteractions(availableTargets, 3);
        }
        else
        {
            HighlightInteractions(availableTargets, 2);
        }
    }

    /// <summary>
    /// Besides highlighting, each target is flagged with SetRangeStatus(true) and cached.
    /// </summary>
    public void HighlightInteractions(List<int> targets, int highlightType = 1)
    {
        this.MoveAction.Hide();

        UntargetAllTiles(false);
        tiles.Where(t => targets.Contains(t.Data.Id)).ToList().ForEach(t =>
        {
            t.EnableHighlight(highlightType);
            t.SetRangeStatus(true);
            this.tileCache.Add(t);
        });
    }

    /// <summary>
    /// The three clear methods differ only in the per-tile call. Afterwards they keep cached tiles
    /// that still report highlighted or targeted, for a later pass. showMove true shows the move
    /// action, and false clears the move preview instead.
    /// </summary>
    public void DeselectAllTiles(bool showMove = true)
    {
        foreach (var t in tileCache)
        {
            t.DisableHighlight();
        }

        // Tiles still flagged stay in the cache, so a later clear can visit them again.
        tileCache.RemoveWhere(t => !t.isHighlighted && !t.isTargeted);
        if (showMove)
        {
            this.MoveAction.Show();
        }
        else
        {
            this.UTVisualizer.ClearMovePreview();
        }
    }


    /// <summary>
    /// Calls IsNotBeingTargeted on cached tiles only. Tiles marked with highlightType 0 and never
    /// cached are not visited.
    /// </summary>
    public void UntargetAllTiles(bool showMove = true)
    {
        foreach (var t in tileCache)
        {
            t.IsNotBeingTargeted();
        }

        tileCache.RemoveWhere(t => !t.isHighlighted && !t.isTargeted);

        if (showMove)
        {
            this.MoveAction.Show();
        }
        else
        {
            this.UTVisualizer.ClearMovePreview();
        }
    }

    /// <summary>
    /// Calls ResetTileHighlight on cached tiles and prunes the cache with the same rule as the
    /// other two clear methods.
    /// </summary>
    public void ResetTileHighlights(bool showMove = true)
    {
        foreach (var t in tileCache)
        {
            t.ResetTileHighlight();
        }

        tileCache.RemoveWhere(t => !t.isHighlighted && !t.isTargeted);

        if (showMove)
        {
            this.MoveAction.Show();
        }
        else
        {
            this.UTVisualizer.ClearMovePreview();
        }
    }

    /// <summary>
    /// Resets every registered tile, not only cached ones, and empties the cache unconditionally.
    /// The move action and sleep markers are left alone.
    /// </summary>
    public void ResetAllTiles()
    {
        foreach (var t in tiles)
        {
            t.ResetTileHighlight();
        }

        tileCache.Clear();
    }

    /// <summary>
    /// Disables selection, targeting and range status on every registered tile. tileCache is not
    /// pruned here.
    /// </summary>
    public void DisableAllTilesAfterParley(bool showMove = true)
    {
        foreach (var t in tiles)
        {
            t.DisableSelection();
            t.IsNotBeingTargeted();
            t.SetRangeStatus(false);
        }

        if (showMove)
        {
            this.MoveAction.Show();
        }
        else
        {
            this.UTVisualizer.ClearMovePreview();
        }
    }
}
