using UnityEngine;

/// <summary>
/// Sprites do not cast shadows by default. This turns on both casting and receiving.
/// </summary>
public class ShowShadows : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        this.gameObject.GetComponent<SpriteRenderer>().receiveShadows = true;
        this.gameObject.GetComponent<SpriteRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
    }
}
