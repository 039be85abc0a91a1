using UnityEngine;

public class SelectRandomVisualSet : MonoBehaviour
{
    public GameObject[] VisualSets;

    // Start is called before the first frame update
    void Start()
    {
        // Hiding every set first leaves exactly one active. Range excludes the upper bound, and an
        // empty array shows nothing.
        foreach (var set in VisualSets)
        {
            set.SetActive(false);
        }

        if (VisualSets.Length != 0)
        {
            VisualSets[Random.Range(0, VisualSets.Length)].SetActive(true);            
        }
    }
}
