using System;
using Nest.Core.SaveLoad;
using UntamedTactics.Domain;

namespace UntamedTactics.Generation
{
    /// <summary>
    /// Builds the battle's runtime objects from the design data. The most recently created factory
    /// is Instance, which the client uses for hover previews.
    /// </summary>
    public class ObjectFactory
    {
        public ObjectFactory(IGameDataController dataController)
        {
            DataController = dataController;
            Instance = this;
        }

        public static ObjectFactory Instance { get; private set; }

        public IGameDataController DataController { get; }

        /// <summary>
        /// A runtime ability built from the ability card with this name, with its keys translated
        /// to the ones the battle reads.
        /// </summary>
        public AbilityData GenerateDefaultAbility(string abilityId)
        {
            throw new NotImplementedException();
        }
    }
}
