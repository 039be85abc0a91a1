/*
 * Shows a loot pickup sitting on a board tile. On visualize it finds the tile from the TileId
 * value, links itself to it and moves onto it. It fills the loot preview and keeps it in step with
 * later loot changes, then tints the particles and glow by the highest rarity in the loot. The
 * visual and sound appear one queued task later, and removal unlinks the tile and destroys the
 * object through the nest task list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UntamedTactics.Domain.Tile;
using UntamedTactics.Domain.Unit;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;

public class PickupVisualizer : NestObjectVisualizer
{
    public GameObject LootPickupVisual;
    public SpriteRenderer LootSpriteRenderer;

    public InformationVisualizer InformationVisualizer;

    public List<LootItem> Loot;

    public LootPreview LootUI;

    public Rarity Rarity;

    public ParticleSystem ParticleSystem;
    public SpriteRenderer LootGlow;

    private TileVisualizer CurrentTile;
    private AudioSource audioSource;
    
    public override void OnVisualize()
    {
        // Kept hidden until the queued task at the end of this method turns it on, so the pickup
        // pops in after the setup work.
        LootPickupVisual.SetActive(false);
        InformationVisualizer = UTVisualizer.InformationVisualizer;

        int tileId = Value<int>(nameof(TileAttr.TileId));
        CurrentTile = Nest.ObjectRegistry.GetVisualizer(tileId) as TileVisualizer;
        // The tile holds a back reference to this pickup; OnRemove clears it again before the
        // object is destroyed.
        CurrentTile.Pickup = this;
        transform.position = CurrentTile.transform.position;
        UpdateLoot(Value<List<LootItem>>(nameof(TileAttr.loot)));
        // Later loot changes go through UpdateLoot, which refreshes the preview but does not
        // recompute the rarity colour below.
        AddValueListener<List<LootItem>>(nameof(TileAttr.loot), UpdateLoot);

        LootUI.gameObject.SetActive(false);
        audioSource = GetComponent<AudioSource>();

        // With empty loot, Rarity and both colours keep their inspector values.
        if (Loot.Count > 0)
        {
            // The highest rarity wins, so loot of rarities 1, 3 and 2 tints the pickup with the
            // colour for 3.
            Rarity = Loot.OrderByDescending(l => l.Rarity).First().Rarity;
            var color = UTVisualizer.GetRarityColor(Rarity);

            var main = ParticleSystem.main;
            main.startColor = color;
            LootGlow.color = color;
        }

        // Delay Activation
        TaskList.EnqueueTask(() =>
        {
            LootPickupVisual.gameObject.SetActive(true);

            audioSource.Play();
        }, 1);
    }

    protected override void OnRemove()
    {
        // The tile unlink and the destroy are queued on the nest task list rather than done at
        // once.
        UTVisualizer.Nest.TaskList.EnqueueTask(() =>
        {
            CurrentTile.Pickup = null;
            Destroy(gameObject);
        }, 1);
    }

    private void UpdateLoot(List<LootItem> loot)
    {
        Loot = loot;
        Loot = Value<List<LootItem>>(nameof(TileAttr.loot));

        LootUI.DisplayLoot(Loot, UTVisualizer);
    }

    public virtual void OnMouseEnter() { }

    public virtual void OnMouseExit()
    {
        InformationVisualizer.CloseCharacterInformation();
    }
}
