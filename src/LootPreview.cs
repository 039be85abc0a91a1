/*
 * Rebuilds a scrolling list of loot entries. Old rows under Content are destroyed, Content is
 * resized to fit, and one prefab row per item is created and filled through LootPreviewItem.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using UnityEngine;

public class LootPreview : MonoBehaviour
{
    public RectTransform Content;
    public GameObject LootPreviewItemPrefab;

    public void DisplayLoot(List<LootItem> loot, UTVisualizer uv)
    {
        // FirstOrDefault() tolerates an empty list, so loot may contain no items when this
        // runs.
        var rarestItem = loot.OrderByDescending(l => l.Rarity).FirstOrDefault();

        foreach (RectTransform child in Content)
        {
            Destroy(child.gameObject);
        }
        // Each row gets 80 units of height, so three items make Content 240 tall.
        Content.sizeDelta = new Vector2(Content.sizeDelta.x, loot.Count * 80);
        loot.ForEach(l =>
        {
            var entry = Instantiate(LootPreviewItemPrefab, Content.transform);
            entry.GetComponent<LootPreviewItem>().SetLootItem(l, uv);
        });
    }
}
