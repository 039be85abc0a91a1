using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Nest.Core.Util;

[Serializable]
public class Phrase
{
    public PhraseType PhraseType;
    public string Value;
}

[CreateAssetMenu(menuName = "Design/PG/HeroPhrases")]
public class PGHeroPhrasesDataCard : ScriptableObject
{
    public List<Phrase> HeroPhrases = new List<Phrase>();

    public String GetPhrase(string phraseTypeString)
    {
        // An unparsable phrase type yields an empty string.
        var success = Enum.TryParse(phraseTypeString, out PhraseType phraseType);

        var result = "";

        if (success)
        {
            // Yields an empty string when no phrase of the parsed type exists, because FirstOrDefault
            // returns null before .Value is read.
            result = HeroPhrases.Randomize().FirstOrDefault(x => x.PhraseType == phraseType)?.Value ?? "";
        }

        return result;
    }
}
