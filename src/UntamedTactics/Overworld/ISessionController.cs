using UntamedTactics.Overworld.Domain.GameDesign.Quests;
using UntamedTactics.Overworld.Domain.GameDesign.Region;
using UntamedTactics.Overworld.Domain.GameDesign.WorldSetup;
using UntamedTactics.Overworld.Domain.SaveState;

namespace UntamedTactics.Overworld
{
    /// <summary>
    /// Access to the loaded account and run, and the steps that change which encounter is played.
    /// </summary>
    public interface ISessionController
    {
        Account Account { get; }

        Session CurrentSession { get; }

        Encounter CurrentEncounter { get; }

        Region CurrentRegion { get; }

        Quest CurrentQuest { get; }

        bool HasSession();

        void SaveSession();

        void SaveAccount();

        void SelectEncounter(Encounter encounter);

        void CompleteCurrentEncounter();

        void CompleteCurrentSession(bool won = true);
    }
}
