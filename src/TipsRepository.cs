/*
 * Shows one tip picked at random from Tips when the object starts; the exclusive upper bound keeps
 * the index inside the array.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using TMPro;

public class TipsRepository : MonoBehaviour
{
    public string[] Tips;
    public TextMeshProUGUI TipText;
    
    void Start()
    {
        TipText.text = Tips[UnityEngine.Random.Range(0, Tips.Length)];
        TipText.gameObject.SetActive(true);
    }
}
