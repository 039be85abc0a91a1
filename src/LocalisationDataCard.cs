/*
 * Menu-creatable asset whose Instance is an empty DataObject with no fields.
 */
using UntamedTactics.Overworld.Domain.GameDesign;
using UnityEngine;

[CreateAssetMenu(menuName = "I2 Localization/Localization Datacard")]
public class LocalisationDataCard : DataCard
{
    protected override DataObject Instance => new DataObject();
}
