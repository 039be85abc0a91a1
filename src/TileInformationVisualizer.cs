/*
 * Shows a small panel for a hovered board tile with its grid position, localized type title, icon
 * and status effect text. The panel opens only when the tile's type carries a status effect.
 * Closing is delayed by 0.1 seconds through a coroutine, and SetupTileInformation stops that
 * pending close, so moving straight to another tile keeps the panel open. ConvertTileName turns an
 * asset-style tile name into a localized type word.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TileInformationVisualizer : MonoBehaviour
{
    public GameDesignDataCard GameDesign;

    public Image TileTypeImage;
    public TextMeshProUGUI TileType;
    public TextMeshProUGUI TileTypeTitle;
    public TextMeshProUGUI GridPos;

    public GameObject Visual;

    /// <summary>
    /// Holds the unlocalized fallback until Start replaces it with the localized word.
    /// </summary>
    private string localizedTile = "Tile";

    /// <summary>
    /// The pending close coroutine; it is stopped whenever the panel is set up or a new close
    /// starts.
    /// </summary>
    private Coroutine tileInfoCountdown;

    public void Start()
    {
        localizedTile = LocalizationHandler.Localize("Tile");
        Visual.SetActive(false);
    }

    public void SetupTileInformation(TileVisualizer tile)
    {
        // Cancels a close from the previous tile so this tile's info is not hidden 0.1 seconds
        // later.
        if (tileInfoCountdown != null)
        {
            StopCoroutine(tileInfoCountdown);
        }

        GridPos.text = $"{tile.TileCoordinates.X}, {tile.TileCoordinates.Y}";

        string tileType = ConvertTileName(tile.tileType);

        // Example: a tile named with a Lava suffix gives the localized Lava word plus the
        // localized Tile word.
        TileTypeTitle.text = tileType + " " + localizedTile;

        if (tile.CurrentTileType)
        {
            TileTypeImage.enabled = true;
            TileTypeImage.sprite = tile.CurrentTileType.Icon;
        }
        else
        {
            TileTypeImage.enabled = false;
        }

        // Tiles without a type, or whose type has no status effect, hide the panel entirely.
        if (tile.CurrentTileType && tile.CurrentTileType.StatusEffect != null)
        {
            TileType.text = $"\n{tile.CurrentTileType.StatusEffect.LocalizedDescription}";
            Visual.SetActive(true);
        }
        else
        {
            TileType.text = "";
            Visual.SetActive(false);
        }
    }

    public void CloseTileInformation()
    {
        // Coroutines cannot be started on an inactive object, so closing is skipped while this
        // object is inactive.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        if (tileInfoCountdown != null)
        {
            StopCoroutine(tileInfoCountdown);
        }

        tileInfoCountdown = StartCoroutine(TileInformationCloseCountdown());
    }

    IEnumerator TileInformationCloseCountdown()
    {
        // The delay leaves SetupTileInformation time to cancel the close when the pointer moves to
        // another tile.
        yield return new WaitForSeconds(0.1f);
        Visual.SetActive(false);
    }

    public string ConvertTileName(string tileName)
    {
        // Only the text after the last underscore matters: "Tile_DeepWater" gives "DeepWater", and
        // a name with no underscore is used whole.
        var parts = tileName.Split('_');
        string type = parts[parts.Length - 1];

        switch(type)
        {
            case "Water":
            case "DeepWater":
            {
                return LocalizationHandler.Localize("Water");
            }
            case "Lava":
            {
                return LocalizationHandler.Localize("Lava");
            }
            case "Spikes":
            {
                return LocalizationHandler.Localize("Spikes");
            }
            case "Bush":
            {
                return LocalizationHandler.Localize("Bush");
            }
            case "Ooze":
            {
                return LocalizationHandler.Localize("Ooze");
            }
            case "Shock":
            {
                return LocalizationHandler.Localize("Shock");
            }
            case "Portal":
            {
                return LocalizationHandler.Localize("Portal");
            }
            case "Arcane":
            {
                return LocalizationHandler.Localize("Arcane");
            }
            // Many surface kinds all show the same Ground word.
            case "Metal":
            case "Rocks":
            case "Grass":
            case "BlackSand":
            case "Concrete":
            case "Grid":
            case "Hazard":
            case "Dirt":
            case "Rock":
            case "Roots":
            case "Sand":
            case "Cobble":
            case "DryGrass":
            case "Peat":
            case "RoadDirt":
            case "RoadConcrete":
            {
                return LocalizationHandler.Localize("Ground");
            }
            // Unlisted types are looked up under their own name.
            default:
            {
                return LocalizationHandler.Localize(type);
            }
        }
    }
}
