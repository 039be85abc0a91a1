/*
 * Holds one named list of effect prefabs, labels itself with the list's name and count at start,
 * and hands the whole list to the browser when Select is called.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SpecialEffectCollection : MonoBehaviour
{
    [System.Serializable]
    public class EffectCollection
    {
        public string Name;
        public List<GameObject> Effects;
    }

    public SpecialEffectBrowser Browser;
    public EffectCollection Collection;

    public Text Title;
    public void Start()
    {
        Title.text = $"{Collection.Name} ({Collection.Effects.Count})";
    }
    public void Select()
    {
        Browser.SelectCollection(Collection);
    }
}
