/*
 * Rolls drops from a list of loot cards with chances. Each Loot read walks Pool in order, rolling
 * one die between DiceMin and DiceMax per entry, until LimitItemDrop items have dropped.
 */
using System.Collections.Generic;
using Nest.Core.Util;
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;

[CreateAssetMenu(menuName = "Design/Loot/Loot Table")]
public class LootTableDataCard : ScriptableObject
{
    public List<LootEntry> Pool;

    public IntReference DiceMin;
    public IntReference DiceMax;

    [Tooltip("Limits the total amount of items. If for example 10 items drop and the limit is set to 2, the table will drop 2 items.")]
    public int LimitItemDrop = 1;

    [System.Serializable]
    public class LootEntry
    {
        public LootItemDataCard LootItem;

        [Range(0f, 100f)]
        public float DropChance = 100f;
    }

    /// <summary>
    /// Calculates loot from its pool
    /// </summary>
    public List<LootItem> Loot
    {
        get
        {
            //Calculations
            int itemCount = 0;
            List<LootItem> loot = new List<LootItem>();
            foreach (var entry in Pool)
            {
                var randomRoll = RNG.Range(DiceMin.Value, DiceMax.Value);
                // An entry drops when the roll reaches 100 minus its chance. With DropChance 30, a
                // roll of 70 or more drops; with 100, any roll of 0 or more drops.
                if (randomRoll >= 100f - entry.DropChance)
                {
                    loot.Add(entry.LootItem.DataObject as LootItem);
                    itemCount++;
                    // The limit check follows the add, so the first drop is kept even with a limit
                    // of 0. Entries after the limit is reached are never rolled.
                    if (itemCount >= LimitItemDrop) break;
                }
            }
            return loot;
        }
    }
}
