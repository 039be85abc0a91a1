using System;
using Nest.Core.Domain;
using Nest.Core.SaveLoad;
using UntamedTactics.Generation;
using UntamedTactics.Overworld;
using UntamedTactics.Overworld.Domain;
using UntamedTactics.Overworld.Domain.GameDesign.WorldSetup;
using UntamedTactics.Overworld.Domain.SessionReport;

namespace UntamedTactics
{
    /// <summary>
    /// The flow of one battle: it sets the encounter up, runs the rounds and ends the fight. Built
    /// by GameHost and run by Nest.Game.Game on its own thread.
    /// </summary>
    public class MainGameFlow
    {
        public MainGameFlow(Context context, ISessionController sessionController, IGameDataController dataController, OverworldAPI api, BattleEncounter encounter)
        {
            Context = context;
            SessionController = sessionController;
            DataController = dataController;
            API = api;
            Encounter = encounter;
            Factory = new ObjectFactory(dataController);
            GameApi = new GameAPI(this);
        }

        public Context Context { get; }

        public ISessionController SessionController { get; }

        public IGameDataController DataController { get; }

        public OverworldAPI API { get; }

        /// <summary>
        /// The encounter fought, with its map's selected layout.
        /// </summary>
        public BattleEncounter Encounter { get; }

        /// <summary>
        /// Builds the battle's runtime objects from the design data.
        /// </summary>
        public ObjectFactory Factory { get; }

        public GameAPI GameApi { get; }

        /// <summary>
        /// The statistics of the battle so far.
        /// </summary>
        public BattleStats GenerateBattleStats()
        {
            throw new NotImplementedException();
        }
    }
}
