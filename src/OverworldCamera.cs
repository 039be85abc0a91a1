/*
 * Moves the world-map camera to stored poses, transforms or player positions, either at once or
 * through a coroutine that eases it over several frames. Animated moves go through MoveCamera,
 * which stops the running move first. While a move runs, CameraMoverWorldMap is switched off, and
 * it is switched back on when a smooth move settles. The pose captured in Awake is the target for
 * resets and quick zooms.
 */
using System.Collections;
using UnityEngine;

public class OverworldCamera : MonoBehaviour
{
    public float                        QuickZoomSpeed  = 50f;
    public float                        SlowZoomSpeed   = 70f;

    private static OverworldCamera      instance;
    private Camera                      camera;
    private Coroutine                   cameraMoving;

    public CameraMoverWorldMap          CameraMoverWorldMap;

    /// <summary>
    /// SmoothDamp velocity is kept in a field, so a move that interrupts another starts with the
    /// velocity the earlier move left behind.
    /// </summary>
    private Vector3 velocity = Vector3.zero;

    /// <summary>
    /// Captured once in Awake, so ResetWorldCamera returns to the camera's pose at scene start, not
    /// to any later pose.
    /// </summary>
    private Vector3                     cameraPositionOriginal;
    private Vector3                     cameraRotationOriginal;

    public GameObject                   DisableObject;

    /// <summary>
    /// Set in Awake with no check, so if two of these components exist, the last one to wake is
    /// returned.
    /// </summary>
    public static OverworldCamera Instance => instance;

    private void Awake()
    {
        instance = this;

        camera                  = GetComponent<Camera>();
        cameraPositionOriginal  = camera.transform.position;
        cameraRotationOriginal  = camera.transform.eulerAngles;
    }

    public void ResetWorldCamera()
    {
        MoveCamera(
            cameraPositionOriginal,
            cameraRotationOriginal,
            50f,
            true);
    }

    public void QuickZoomCamera()
    {
        // Zooms by pushing the current position 30 units along z, e.g. from z -55 to -25, while
        // snapping rotation back to the start rotation.
        MoveCamera(
            new Vector3(camera.transform.position.x, camera.transform.position.y,camera.transform.position.z+30),
            cameraRotationOriginal,
            50f,
            true);
    }

    public void QuickZoomCamera(Transform target)
    {
        MoveCamera(target, QuickZoomSpeed, true);
    }

    public void CameraToRegion(Transform target)
    { 
        MoveCamera(target, SlowZoomSpeed, true);
    }

    public void CameraToRoomObject(Transform target)
    {
        if (DisableObject != null)
        {
            DisableObject.SetActive(false);
        }

        MoveCamera(target, SlowZoomSpeed, true);
    }

    public void MoveCameraToPlayer(Transform target)
    {
        // x is clamped to 0..250, so a target at x 300 puts the camera at x 250; z is fixed at -55
        // and rotation is zeroed.
        MoveCamera(
            new Vector3(Mathf.Clamp(target.position.x, 0, 250), target.position.y, -55),
            Vector3.zero,
            75,
            true);
    }

    public void CameraToPlayerInstant(Transform target)
    {
        // The mover is off only while the transform is written directly and is re-enabled within
        // this same call.
        if (CameraMoverWorldMap)
        {
            CameraMoverWorldMap.enabled = false;
        }
        camera.transform.position = new Vector3(target.position.x, target.position.y, -45);
        camera.transform.rotation = target.rotation;
        if (CameraMoverWorldMap)
        {
            CameraMoverWorldMap.enabled = true;
        }
    }

    public void CameraToPlayerInstant(Vector3 target)
    {
        if (CameraMoverWorldMap)
        {
            CameraMoverWorldMap.enabled = false;
        }
        camera.transform.position = new Vector3(target.x, target.y, -55);


        if (CameraMoverWorldMap)
        {
            CameraMoverWorldMap.enabled = true;
        }
    }



    public void CameraToRegionInstant(Transform target)
    {
        if (CameraMoverWorldMap)
        {
            CameraMoverWorldMap.enabled = false;
        }
        camera.transform.position   = target.position;
        camera.transform.rotation   = target.rotation;
        if (CameraMoverWorldMap)
        {
            CameraMoverWorldMap.enabled = true;
        }
    }

    public void MoveCamera(Transform locationToMoveTo, float timeToMove, bool smooth)
    {
        // Stopping the running move keeps two coroutines from writing the transform in the same
        // frame.
        if (cameraMoving != null)
            StopCoroutine(cameraMoving);

        cameraMoving    = StartCoroutine(
            MoveCameraToPosition(camera.transform, locationToMoveTo.position, locationToMoveTo.eulerAngles, timeToMove, smooth));
    }

    public void MoveCamera(Vector3 targetPos, Vector3 targetRot, float timeToMove, bool smooth)
    {
        if (cameraMoving != null)
            StopCoroutine(cameraMoving);

        cameraMoving = StartCoroutine(
            MoveCameraToPosition(camera.transform, targetPos, targetRot, timeToMove, smooth));
    }

    IEnumerator MoveCameraToPosition(Transform cameraToMove, Vector3 targetPos, Vector3 targetRot, float timeToMove, bool smooth)
    {
        if (CameraMoverWorldMap)
        {
            CameraMoverWorldMap.enabled = false;
        }
        Vector3 currentPos = cameraToMove.position;
        Vector3 currentRot = cameraToMove.eulerAngles;

        float t = 0f;

        if (smooth)
        {
            // Runs until the position equals the target exactly and the rotation is close, which
            // happens once the snap below fires.
            while (cameraToMove.position != targetPos || Quaternion.Angle(cameraToMove.rotation, Quaternion.Euler(targetRot)) >= 0.05f)
            {
                t += Time.deltaTime / timeToMove;

                // Smooth time and Slerp factor are both timeToMove times the frame time, e.g. 50
                // at 60 fps gives about 0.83, so rotation covers 83% of the remaining angle per
                // frame; at 30 fps the product passes 1 and Slerp clamps it, landing the rotation
                // in one frame.
                cameraToMove.position = Vector3.SmoothDamp(cameraToMove.position, targetPos, ref velocity, timeToMove * Time.deltaTime);
                cameraToMove.rotation = Quaternion.Slerp(cameraToMove.rotation, Quaternion.Euler(targetRot), timeToMove * Time.deltaTime);

                yield return null;

                // Snaps only when position is within 0.05 and rotation is within 0.05 degrees.
                if (Vector3.Distance(cameraToMove.position, targetPos) < 0.05f && Quaternion.Angle(cameraToMove.rotation, Quaternion.Euler(targetRot)) < 0.05f)
                {
                    cameraToMove.position = targetPos;
                    cameraToMove.rotation = Quaternion.Euler(targetRot);
                    // DisableObject, hidden by CameraToRoomObject, is shown again here once the
                    // smooth move has settled.
                    if (DisableObject != null)
                    {
                        DisableObject.SetActive(true);
                    }
                    if (CameraMoverWorldMap)
                    {
                        CameraMoverWorldMap.enabled = true;
                    }
                }
            }
            yield break;
        }


        // Position is lerped from the start pose and t reaches 1 after timeToMove seconds, e.g. 2
        // s is about 120 frames at 60 fps; rotation is only eased each frame and is not snapped at
        // the end.
        while (t < 1f)
        { 
            t += Time.deltaTime / timeToMove;

            cameraToMove.position = Vector3.Lerp(currentPos, targetPos, t);
            cameraToMove.rotation = Quaternion.Slerp(cameraToMove.rotation, Quaternion.Euler(targetRot), timeToMove * Time.deltaTime);

            yield return null; 
        }
    }
}
