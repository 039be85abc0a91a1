using System;
using UntamedTactics.Overworld.Domain.GameDesign;

namespace UntamedTactics.Domain
{
    /// <summary>
    /// An ability as the battle engine hands it to the client: in a unit's AvailableAbilities, in
    /// the "abilitydata" of an ActivateAbility action and in the OnUnitUseAbility event. Its
    /// settings are attributes keyed by Attr names.
    /// </summary>
    [Serializable]
    public class AbilityData : DataObject
    {
        /// <summary>
        /// The ability card's name, or Move, Parley, Escape or Interact for the actions the engine
        /// supplies itself. It is the object's Name.
        /// </summary>
        public string AbilityId
        {
            get => Name;
            set => Name = value;
        }

        /// <summary>
        /// True when the ability hits the area around its caster rather than a chosen target.
        /// </summary>
        public bool IsSelfAoE { get; set; }
    }
}
