/*
 * Builds generated names by finding word cards by their PropertyName and drawing a value from
 * each. Compound names join two draws with a space.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(menuName = "Design/PG/PGWordDB")]
public class PGWordDBDataCard : ScriptableObject
{
    public PGSessionDataCard PGSessionDataCard;
    public List<PGWordDataCard> PGWords = new List<PGWordDataCard>();

    public string GenerateName()
    {
        // Expects PGWords to hold a card whose PropertyName is exactly "name". The other
        // generators follow the same lookup pattern with their own keys.
        return PGWords.FirstOrDefault(x => x.PropertyName == "name").GetRandomValue();
    }

    public string GenerateMonsterPart()
    {
        return PGWords.FirstOrDefault(x => x.PropertyName == "monster-part").GetRandomValue();
    }

    public string GenerateEliteName()
    {
        string finalname = "";
        string name = PGWords.FirstOrDefault(x => x.PropertyName == "name").GetRandomValue();
        string eliteTitle1 = PGWords.FirstOrDefault(x => x.PropertyName == "title-prefix").GetRandomValue();
        string eliteTitle2 = PGWords.FirstOrDefault(x => x.PropertyName == "title-suffix").GetRandomValue();

        // Unity's integer Random.Range excludes 10. So the values 6 to 9 (four of ten) give the
        // prefix form, and 0 to 5 give the suffix form.
        if (Random.Range(0, 10) > 5)
        {
            finalname = $"{eliteTitle1} {name}";
        }
        else
        {
            finalname = $"{name} {eliteTitle2}";
        }

        return finalname;
    }

    public string GenerateItemName()
    {
        return PGWords.FirstOrDefault(x => x.PropertyName == "item").GetRandomValue();
    }

    public string GenerateGoalName()
    {
        return PGWords.FirstOrDefault(x => x.PropertyName == "goal").GetRandomValue();
    }

    public string GenerateLocationName()
    {
        var location = PGWords.FirstOrDefault(x => x.PropertyName == "location-base").GetRandomValue();
        var prefix = PGWords.FirstOrDefault(x => x.PropertyName == "location-prefix").GetRandomValue();
        // The prefix comes first: prefix "Old" and base "Mill" give "Old Mill".
        return prefix + " " + location;
    }
}
