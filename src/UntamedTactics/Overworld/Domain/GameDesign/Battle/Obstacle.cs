using System;

namespace UntamedTactics.Overworld.Domain.GameDesign.Battle
{
    /// <summary>
    /// A battle obstacle as designed: its flags and health (health is also stored as the Health
    /// and MaxHealth attributes).
    /// </summary>
    [Serializable]
    public class Obstacle : DataObject
    {
        public int Health { get; set; }
        public bool IsUntargetable { get; set; }
        public bool Destructible { get; set; }
        public bool Movable { get; set; }
        public bool DisablesTile { get; set; }
    }
}
