/*
 * Swaps between two camp layouts. SetupThroneRoom shows NewCamp and hides OldCamp and the listed
 * characters; DisableThroneRoom reverses all three.
 */
using System.Linq;
using UnityEngine;

public class CampThroneRoom : MonoBehaviour
{
    public GameObject OldCamp;
    public GameObject NewCamp;
    public GameObject[] DisabledCharacters;
    public ExitCampInteractable ExitCampInteractable;

    public void DisableThroneRoom()
    {
        OldCamp.SetActive(true);
        NewCamp.SetActive(false);

        DisabledCharacters.ToList().ForEach(x => x.SetActive(true));
    }

    public void SetupThroneRoom()
    {
        OldCamp.SetActive(false);
        NewCamp.SetActive(true);

        DisabledCharacters.ToList().ForEach(x => x.SetActive(false));  
    }
}
