/*
 * Sets Obj active or inactive to match Enables, and can also deactivate or destroy its own
 * GameObject.
 */
using UnityEngine;
using TMPro;

public class ToggleUIElement : MonoBehaviour
{
    public bool Enables;
    public GameObject Obj;

    public void EnableSomething()
    {
        Obj.SetActive(Enables);
    }

    public void Disable()
    {
        this.gameObject.SetActive(false);
    }

    public void DestroySelf()
    {
        Destroy(this.gameObject);
    }    
}
