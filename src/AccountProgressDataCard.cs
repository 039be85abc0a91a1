/*
 * Builds a starting Account from designer settings. It copies the upgrade count, the campaign and
 * the names of unlocked content, marks the tutorial incomplete and the run not started, and stamps
 * the game settings with the running application's version.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.SaveState;
using RunState = UntamedTactics.Overworld.Domain.GameDesign.RunState;
using Campaign = UntamedTactics.Overworld.Domain.GameDesign.Campaign.Campaign;

[CreateAssetMenu(menuName = "Design/AccountProgress")]
public class AccountProgressDataCard : DataCard
{

    public int Upgrades;
    public CampaignDataCard Campaign;

    public List<DataCard> UnlockedContent = new List<DataCard>();

    /// <summary>
    /// A new Account is built on every read; unlocked content is kept by Name only, and Campaign
    /// must be assigned or the dereference throws.
    /// </summary>
    public Account AccountProgress => new Account
    {
        Progression = new Progression{Upgrades = Upgrades, CompletedTutorial = false, UnlockedContent = UnlockedContent.Select(c => c.Name).ToList()},
        GameSettings = new GameSettings{Version = Application.version, Settings = new Settings()},
        RunState = RunState.NotStarted,
        Campaign = Campaign.DataObject as Campaign
    };

    protected override DataObject Instance => AccountProgress;
}
