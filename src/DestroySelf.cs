/*
 * Exposes one public method that destroys the GameObject this component is attached to.
 */
using UnityEngine;

public class DestroySelf : MonoBehaviour
{
    public void DestroyThis()
    {
        Destroy(this.gameObject);
    }
}
