/*
 * Keeps registries of the units, obstacles and interactables on the battlefield, and applies
 * per-round highlighting and round-end calls to them. Each hero and enemy is also stored in the
 * shared characters list, so the Add and Remove methods update both lists together. The summon
 * queries filter these lists on every read. The selection methods consult UTVisualizer for the
 * acting character and for whose turn it is.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class TurnHandler : MonoBehaviour
{
    /// <summary>
    /// Only the list references are readonly; their contents change through the Add and Remove
    /// methods.
    /// </summary>
    public readonly List<UnitVisualizer> heroes = new List<UnitVisualizer>();
    public readonly List<UnitVisualizer> enemies = new List<UnitVisualizer>();
    public readonly List<UnitVisualizer> characters = new List<UnitVisualizer>();
    public readonly List<ObstacleVisualizer> obstacles = new List<ObstacleVisualizer>();
    public readonly List<InteractableVisualizer> interactables = new List<InteractableVisualizer>();
    
    public UTVisualizer UTVisualizer;

    public List<GameObject> PlayerTurnOnlyObjects;

    public bool isPlayerTurn;

    /// <summary>
    /// Builds a new list on every access, so callers get a snapshot; changing it does not alter
    /// obstacles.
    /// </summary>
    public List<ObstacleVisualizer> SummonedObstacles => obstacles.Where(h => h.IsSummoned).ToList();
    /// <summary>
    /// Only characters that are MinionVisualizer are considered, whether they were added as heroes
    /// or as enemies.
    /// </summary>
    public List<MinionVisualizer> SummonedUnits => characters.OfType<MinionVisualizer>().Where(h => h.IsSummoned).ToList();

    public void AddHero(UnitVisualizer character)
    {
        // Adding the same hero twice puts duplicates in both lists; each Remove call drops one
        // occurrence from each list.
        heroes.Add(character);
        characters.Add(character);
    }
    public void RemoveHero(UnitVisualizer character)
    {
        heroes.Remove(character);
        characters.Remove(character);
    }
    public void AddEnemy(UnitVisualizer enemy)
    {
        enemies.Add(enemy);
        characters.Add(enemy);
    }
    public void RemoveEnemy(UnitVisualizer enemy)
    {
        enemies.Remove(enemy);
        characters.Remove(enemy);
    }
    public void ResetUnitActivation()
    {
        for (int i = 0; i < heroes.Count; i++)
        {
            if (heroes[i].isAlive)
                heroes[i].HighlightUnitIsInactive();
        }
        for (int i = 0; i < enemies.Count; i++)
        {
            if (enemies[i].isAlive)
                enemies[i].HighlightUnitIsInactive();
        }
    }
    public void EnableHeroSelection()
    {
        for (int i = 0; i < heroes.Count; i++)
        {
                // Skips null or destroyed entries, dead heroes and the hero currently acting, so
                // the acting hero is not highlighted as selectable.
                if (heroes[i] != null && heroes[i].gameObject && heroes[i].isAlive && heroes[i] != UTVisualizer.AbilityHandler.CurrentCharacter)
                    heroes[i].HighlightUnitIsSelectable();
        }
    }
    public void OnRoundEnd()
    {
        for (int i = 0; i < heroes.Count; i++)
        {
            // Expects every entry in heroes to be a HeroVisualizer; the as cast yields null for
            // any other type.
            HeroVisualizer currentHero = heroes[i] as HeroVisualizer;
            if (currentHero.isAlive)
                currentHero.OnRoundEnd();
        }
        for (int i = 0; i < enemies.Count; i++)
        {
            // Likewise expects every entry in enemies to be a MinionVisualizer.
            MinionVisualizer currentHero = enemies[i] as MinionVisualizer;
            if (currentHero.isAlive)
                currentHero.OnRoundEnd();
        }
    }
    public void EnableSelectionCached()
    {
        // Runs only on the player's turn. Unlike EnableHeroSelection, it calls every hero with no
        // alive or null check.
        if (UTVisualizer.IsPlayerTurn)
            heroes.ForEach(x => (x as HeroVisualizer).DoEnableSelection());
    }
    public void AddObstacle(ObstacleVisualizer enemy)
    {
        obstacles.Add(enemy);
    }
    public void RemoveObstacle(ObstacleVisualizer enemy)
    {
        obstacles.Remove(enemy);
    }
    public void AddInteractable(InteractableVisualizer enemy)
    {
        interactables.Add(enemy);
    }
    public void RemoveInteractable(InteractableVisualizer enemy)
    {
        interactables.Remove(enemy);
    }

}
