/*
 * Offers public methods to deactivate or destroy the GameObject this component is on.
 */
using UnityEngine;

public class DisableSelf : MonoBehaviour
{
    public void Disable()
    {        
        this.gameObject.SetActive(false);
    }

    public void DestroySelf()
    {
        Destroy(this.gameObject);
    }
}
