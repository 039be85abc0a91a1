namespace UntamedTactics.Overworld.Domain.GameDesign.Loot
{
    /// <summary>
    /// Loot rarity, declared from low to high because callers compare rarities with &lt;= and
    /// &gt;= (content pools pick items between a minimum and a maximum rarity). The scripts spell
    /// the same tiers several ways, so the other spellings are aliases of the same value:
    /// Normal/NORMAL for Common, Blue/RARE for Rare, Purple/EPIC for Epic, Gold/LEGENDARY for
    /// Legendary, Gold10/ELITE/Boss for Elite (the loot screens label Boss runes "Elite").
    /// Unique and Set sit one tier below Rare and Epic, as the pickup glow colours suggest.
    /// Mythic is the default upper bound of random generation; it lies below Elite, so elite loot
    /// is only handed out on purpose.
    /// </summary>
    public enum Rarity
    {
        Common = 0,
        Normal = 0,
        NORMAL = 0,
        Uncommon = 1,
        Unique = 1,
        Rare = 2,
        Blue = 2,
        RARE = 2,
        Set = 2,
        Epic = 3,
        Purple = 3,
        EPIC = 3,
        Legendary = 4,
        Gold = 4,
        LEGENDARY = 4,
        Mythic = 5,
        Elite = 6,
        Gold10 = 6,
        ELITE = 6,
        Boss = 6,
    }
}
