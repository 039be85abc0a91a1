using UnityEngine;
using UnityEngine.InputSystem;

public class LookAtCamera : MonoBehaviour {
    // Start is called before the first frame update
    private void Start() {

    }

    // Update is called once per frame
    private void Update() {
        Vector3 origin = transform.position;
        Vector2 mousePosition = Mouse.current.position.ReadValue();

        // Tilt is scaled by the larger distance to a screen edge, so the furthest edge gives the
        // full angle: up to 40 degrees from the vertical offset, 30 from the horizontal one.
        float maxWidth = Mathf.Max(origin.x, Screen.width - origin.x);
        float yaw = ((mousePosition.y - origin.y) / maxWidth) * 40;
        float maxHeight = Mathf.Max(origin.y, Screen.width - origin.y);
        float pitch = -((mousePosition.x - origin.x) / maxHeight) * 30;
        // The vertical offset drives rotation about the X axis and the horizontal offset drives
        // the Y axis.
        transform.rotation = Quaternion.Euler(yaw, pitch, 0);
    }
}
