/*
 * Named list of strings. GetRandomValue returns the first entry of PropertyValue after Randomize,
 * and an empty list makes First throw.
 */
using System.Collections.Generic;
using System.Linq;
using Nest.Core.Util;
using UnityEngine;

[CreateAssetMenu(menuName = "Design/PG/PGWord")]
public class PGWordDataCard : ScriptableObject
{
    public string PropertyName = "New String";
    public List<string> PropertyValue = new List<string>();

    public string GetRandomValue()
    {
        return PropertyValue.Randomize().First();
    }
}
