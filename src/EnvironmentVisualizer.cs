/*
 * Chooses the map environment for a battle and builds the scene from it: atmosphere prefab,
 * lighting prefab, background sprite, music and ambience. A SetMapEnvironment overload resolves
 * the environment once and caches it in currentMapEnvironment, and the matching OnVisualize
 * overload reads that cache for each visual. The BattleEncounterDataCard path uses a three-level
 * fallback: a value set on the encounter card wins, then the environment's entries, then the
 * defaults on this component or the built-in clips. The BattleEncounter path has no
 * encounter-level overrides.
 */
using Nest.Core.Domain.Messages;
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign;
using System.Linq;
using UntamedTactics.Overworld.Domain.GameDesign.WorldSetup;
using Nest.Core.Domain.Data;
using UntamedTactics.Domain;
using NEST;
using UntamedTactics.Overworld.Domain;

public class EnvironmentVisualizer : MonoBehaviour
{
    public SpriteRenderer BackgroundSpriteRenderer;
    public GameObject DefaultLighting;
    public Sprite DefaultBackground;

    public Transform AtmosphereTransform;

    public SessionController SessionController;

    /// <summary>
    /// Cached result of SetMapEnvironment. Nothing in this class resets it, so only the first
    /// resolved environment is used; any later call to either overload returns early.
    /// </summary>
    private MapEnvironmentDataCard currentMapEnvironment;

    private void SetMapEnvironment(BattleEncounterDataCard encounter)
    {
        if (currentMapEnvironment != null)
            return;

        // The region comes from the session's current region when one is set. Otherwise it comes
        // from the region named on the encounter's map. The result is cast to RegionDataCard with
        // "as", so a card of another type yields null.
        RegionDataCard region = null;
        if (this.SessionController.CurrentRegion != null) //to account for persistent session setup
            region = this.SessionController.GetDataCard(this.SessionController.CurrentRegion.Name) as RegionDataCard; //region data played by the visualizer
        else
            region = this.SessionController.GetDataCard(encounter.Map.Region) as RegionDataCard; //the region set in the encounter data and coming from the region played by the game logic
        print("Setting up region " + region.DisplayName + " environment");
        // A custom environment on the encounter card replaces the region's environment entirely.
        // The region lookup above still runs, but only for the log line.
        if(encounter.CustomEnvironment != null)
        {
            currentMapEnvironment = encounter.CustomEnvironment;
            return;
        }
        // The map's IsInterior flag selects which of the region's environments to use.
        currentMapEnvironment = region.GetRegionMapEnvironment(encounter.Map.IsInterior);
    }

    /// <summary>
    /// Same resolution as the data-card overload, but this type has no custom environment. The
    /// region's environment is always used here.
    /// </summary>
    private void SetMapEnvironment(BattleEncounter encounter)
    {
        if (currentMapEnvironment != null)
            return;

        RegionDataCard region = null;
        if (this.SessionController.CurrentRegion != null) //to account for persistent session setup
            region = this.SessionController.GetDataCard(this.SessionController.CurrentRegion.Name) as RegionDataCard;
        else
            region = this.SessionController.GetDataCard(encounter.Map.Region) as RegionDataCard;
        print("Setting up region " + region.DisplayName + " environment");
        currentMapEnvironment = region.GetRegionMapEnvironment(encounter.Map.IsInterior);
    }

    public void OnVisualize(BattleEncounter encounter)
    {
        SetMapEnvironment(encounter);

        // Each environment list is checked for entries before its Get method is called. An empty
        // Atmosphere list spawns no atmosphere at all.
        if (currentMapEnvironment.Atmosphere.Length != 0)
        {
            var atmosphere = Instantiate(currentMapEnvironment.GetAtmosphere(), AtmosphereTransform);
            atmosphere.transform.position = AtmosphereTransform.position;
        }

        GameObject lighting;

        if (currentMapEnvironment.Lighting.Length != 0)
        {
            lighting = Instantiate(currentMapEnvironment.GetLighting());
        }
            
        else
        {
            lighting = Instantiate(DefaultLighting);
        }

        // SetParent keeps the world position, so the following line is what actually places the
        // lighting on this visualizer.
        lighting.transform.SetParent(transform, true);
        lighting.transform.position = transform.position;

        if(currentMapEnvironment.Background.Length != 0)
        {
            BackgroundSpriteRenderer.sprite = currentMapEnvironment.GetBackground();
        }
           
        else
        {
            BackgroundSpriteRenderer.sprite = DefaultBackground;
        }

        // With no environment music, this overload falls back to MapVanOshorantii. With no
        // ambience, nothing is played.
        if (currentMapEnvironment.Music.Length != 0)
            SoundController.Instance.PlayMusic(currentMapEnvironment.GetMusic(), 1.5f);
        else
            SoundController.Instance.PlayMusic(VanillaMusicClips.MapVanOshorantii, 1.5f);

        if (currentMapEnvironment.Ambience.Length != 0)
            SoundController.Instance.PlayAmbience(currentMapEnvironment.GetAmbience(), 2f);

    }

    public void OnVisualize(BattleEncounterDataCard encounter)
    {
        SetMapEnvironment(encounter);

        // These checks use Unity's object truthiness: a field counts only when a reference is
        // assigned and the object has not been destroyed.
        if (encounter.Atmosphere)
        {
            var atmosphere = Instantiate(encounter.Atmosphere, AtmosphereTransform);
            atmosphere.transform.position = AtmosphereTransform.position;
        }

        else if (currentMapEnvironment.Atmosphere.Length != 0)
        {
            var atmosphere = Instantiate(currentMapEnvironment.GetAtmosphere(), AtmosphereTransform);
            atmosphere.transform.position = AtmosphereTransform.position;
        }
           

        GameObject lighting;
        if (encounter.Lighting)
        {
            lighting = Instantiate(encounter.Lighting);
        }
            
        else if (currentMapEnvironment.Lighting.Length != 0)
        {
            lighting = Instantiate(currentMapEnvironment.GetLighting());
        }
            
        else
        {
            lighting = Instantiate(DefaultLighting);
        }

        lighting.transform.SetParent(transform, true);
        lighting.transform.position = transform.position;

        if (encounter.Background)
        {
            BackgroundSpriteRenderer.sprite = encounter.Background;
        }

        else if(currentMapEnvironment.Background.Length != 0)
        {
            BackgroundSpriteRenderer.sprite = currentMapEnvironment.GetBackground();
        }
           
        else
        {
            BackgroundSpriteRenderer.sprite = DefaultBackground;
        }

        // Unlike the other overload, the music fallback here is MapDefaultMusic. Missing ambience
        // falls back to VanillaAmbientClips.Burning through PlayAmbient.
        if (encounter.Music)
            SoundController.Instance?.PlayMusic(encounter.Music, 1.5f);
        else if (currentMapEnvironment.Music.Length != 0)
            SoundController.Instance.PlayMusic(currentMapEnvironment.GetMusic(), 1.5f);
        else
            SoundController.Instance.PlayMusic(VanillaMusicClips.MapDefaultMusic, 1.5f);

        if (encounter.Ambience)
            SoundController.Instance?.PlayAmbience(encounter.Ambience, 2f);
        else if (currentMapEnvironment.Ambience.Length != 0)
            SoundController.Instance.PlayAmbience(currentMapEnvironment.GetAmbience(), 2f);
        else
            SoundController.Instance.PlayAmbient(VanillaAmbientClips.Burning, 2f);

    }
}
