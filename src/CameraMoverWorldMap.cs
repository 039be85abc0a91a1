/*
 * Drives an orthographic map camera. Each frame, CameraUpdate either follows targetFollow or moves
 * from stick or key input and the mouse's screen-edge position. It then sets the orthographic size
 * of this camera and each assigned secondary camera from a normalized zoomPos, rotates, and clamps
 * the position to the map limits. Input System callbacks bound to the "Look" action in Start, and
 * removed in OnExit when a scene starts loading, only store values that the per-frame update
 * reads. Scroll, toggle, button, controller and SetZoomLevel all write the shared zoomPos. Tilt
 * changes run as RotateCamera coroutines, and SetTacticalView and RotateCameraMovementDirection
 * skip starting one while isRotatingCamera is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.InputSystem;

[RequireComponent(typeof(Camera))]
[AddComponentMenu("Camera Mover World Map")]
public class CameraMoverWorldMap : MonoBehaviour
{
    /// <summary>
    /// Supplies CameraMoveSpeed to Move and CameraZoomSpeed to both zoom sensitivity properties, so
    /// it must be assigned before the first frame while keyboard or screen-edge input is on.
    /// </summary>
    public OptionsData optionData;
    public UTVisualizer UTVisualizer;
    float zoomDuration = 1f;
    bool isZooming;
    /// <summary>
    /// Cached in Start; Move, FollowTarget, LimitPosition and DistanceToGround read it, so they
    /// rely on Start having run.
    /// </summary>
    Transform m_Transform; //camera position

    /// <summary>
    /// World units of map limit per unit of width passed to SetCameraScale; width 10 gives upper
    /// limits of 140.
    /// </summary>
    [SerializeField] float screenSizeConvertion = 14f;
    public bool useFixedUpdate = false;

    [Header("Secondary Cameras")]
    public Camera SideCamera;
    public Camera CharacterCamera;
    public Camera UICamera;

    [Header("Zoom Data")]
    float lerp;
    float originalSize;
    float targetSize;

    bool scrollCooldown;

    private bool isRotatingCamera;
    private Coroutine cameraRotationRoutine;

    /// <summary>
    /// Normalized zoom kept in 0..1; HeightCalculation and Zooming map 0 to minHeight and 1 to
    /// maxHeight as the orthographic size.
    /// </summary>
    private float zoomPos = 0f;

    [Header("Movement Type")]
    public Transform targetFollow; // target to follow
    public Vector3 targetOffset; // target following camera offset

    Coroutine MoveTargetRoutine;
    /// <summary>
    /// followingSpeed saved by MoveToTargetSequence before it raises the speed; it is restored when
    /// that routine ends or is stopped.
    /// </summary>
    float moveTargetOldSpeed;

    [Header("Movement Settings")]
    public float keyboardMovementSpeed = 5f; //speed with keyboard movement
    public float screenEdgeMovementSpeed = 5f; //spee with screen edge movement
    public float followingSpeed = 5f; //speed when following a target
    public float rotationSped = 3f; //speed of rotation
    public float panningSpeed = 10f; //speed with mouse panning
    public float mouseRotationSpeed = 10f; //speed of mouse rotation

    [Header("Height Calculation")]
    public bool autoHeight = true;      //should the script auto calculate the height based on the terrain
    public LayerMask groundMask = -1;   //ground layer mask, it is better to create a new layer just for the ground but it should work with other layers
    /// <summary>
    /// HeightCalculation and Zooming use minHeight and maxHeight as the orthographic size range, so
    /// with these defaults zoomPos 0.5 gives 25 + 0.5 × 20 = 35.
    /// </summary>
    public float maxHeight = 45f;        //maximum height that terrain can go
    public float minHeight = 25f;        //minimum height
    public float heightDampening = 5f;  //how fast will the camera change from current height and new height
    public float scrollWheelZoomingSensitivity = 25f; //speed when zooming with scroll wheel

    //level boundaries
    [Header("World Limits")]
    public bool limitMap = true;        //check to limit camera movement to borders
    /// <summary>
    /// LimitPosition clamps world x to limitXNegative..limitX and world y to
    /// limitZNegative..limitZ; the camera moves on its XY plane, so the Z limits bound y.
    /// </summary>
    public float limitX = 50f;          //x max limit
    public float limitXNegative = 50f;     //x min limit
    public float limitZ = 50f;          //z max limit
    public float limitZNegative = 50f;     //z min limit

    //bool to toggle on and off movement type
    //use screen edge is on by default
    [Header("Movement Type: Screen Edge, Keyboard, Panning")]
    public bool useScreenEdgeInput = true;

    public bool useKeyboardInput = true;

    public bool usePanning = true;

    //screen edge movement settings
    public float screenEdgeBorder = 15f; //distance in pixel from border that will move camera

    //panning key
    public KeyCode panningKey = KeyCode.Mouse2; //use the mouse scroll wheel for panning

    //keyboard movement settings
    public string horizontalAxis = "Horizontal"; //horizontal axis name
    public string verticalAxis = "Vertical"; //vertical axis name

    //bool to toggle on and off zooming
    //Zooming is on by default
    [Header("Zooming Options")]

    public bool useKeyboardZooming = true;
    public bool useScrollwheelZooming = true;
    //zoom in and out buttons
    public KeyCode zoomInKey = KeyCode.E;
    public KeyCode zoomOutKey = KeyCode.Q;
    public string zoomingAxis = "Mouse ScrollWheel"; //axis for zooming with scroll wheel

    //bool to toggle on and off rotation
    //Rotation is on by default
    [Header("Rotation options:")]

    public bool useKeyboardRotation = true; //use keyboard button to rotate camera
    public KeyCode rotateRightKey = KeyCode.X; //button to rotate camera
    public KeyCode rotateLeftKey = KeyCode.Z; //button to rotate camera

    public bool useMouseRotation = true; //use mouse button to rotate camera
    public KeyCode mouseRotationKey = KeyCode.Mouse1; //mouse button to rotate camera

    //for controllers
    public Vector2 moveVal;
    public Vector2 scrollVal;
    private bool zoomInKeyPressed, zoomOutKeyPressed;
    /// <summary>
    /// Cleared by SetCameraMovement(false); while it is false, MoveTo never turns keyboard movement
    /// back on.
    /// </summary>
    private bool cameraMovementEnabled = true;

    /// <summary>
    /// Fixes both lower limits at -15 and scales both upper limits with width, so width 10 and the
    /// default factor 14 give x and y ranges of -15..140.
    /// </summary>
    public void SetCameraScale(int width)
    {
        limitZNegative = -15;
        limitXNegative = -15;

        limitX = screenSizeConvertion * width;
        limitZ = screenSizeConvertion * width;
    }

    /// <summary>
    /// Switches all four input paths together and clears the stored stick vector, so a stale
    /// moveVal cannot move the camera once input is switched back on.
    /// </summary>
    public void SetCameraMovement(bool status)
    {
        useKeyboardInput = status;
        useKeyboardZooming = status;
        useScreenEdgeInput = status;
        useScrollwheelZooming = status;
        cameraMovementEnabled = status;
        moveVal = Vector2.zero;
    }

    /// <summary>
    /// Only stores the clamped value; the camera sizes follow on the next HeightCalculation, not at
    /// once.
    /// </summary>
    public void SetZoomLevel(float level)
    {
        level = Mathf.Clamp(level, 0f, 1f);
        zoomPos = level;
    }

    /// <summary>
    /// Steps zoom by 0.5 per scroll event: scrolling down (negative y) raises zoomPos toward 1, the
    /// largest size, and scrolling up lowers it toward 0, so from 0.5 one scroll down gives 1.
    /// </summary>
    void ScrollZoomLevel(InputAction.CallbackContext value)
    {
        float newValue = value.ReadValue<Vector2>().y;

        // The 0.25 s cooldown lets only one step through per burst of scroll events.
        if (!scrollCooldown)
        {
            scrollCooldown = true;
            if (newValue < 0)
            {
                zoomPos += 0.50f;
                if(zoomPos > 1)
                {
                    zoomPos = 1;
                }
            }
            else
            {
                zoomPos -= 0.50f;
                if(zoomPos < 0)
                {
                    zoomPos = 0f;
                }
            }
            SetZoomLevel(zoomPos);
            StartCoroutine(ScrollCooldown());
        }
    }

    IEnumerator ScrollCooldown()
    {
        yield return new WaitForSeconds(0.25f);
        scrollCooldown = false;
    }

    
    void ToggleZoomLevel(InputAction.CallbackContext value)
    {
        ToggleZoomLevel();
    }

    /// <summary>
    /// Cycles 0 → 0.5 → 1 → 0. Values left between stops by continuous zooming snap to a stop
    /// first, so 0.8 becomes 1, 0.3 becomes 0.5 and 0.2 becomes 0.
    /// </summary>
    public void ToggleZoomLevel()
    {
        if (zoomPos == 1)
        {
            SetZoomLevel(0f);
        }
        else if (zoomPos == 0.50f)
        {
            SetZoomLevel(1f);
        }
        else if (zoomPos == 0)
        {
            SetZoomLevel(0.50f);
        }
        else if (zoomPos >= 0.75f)
        {
            SetZoomLevel(1);
        }
        else if (zoomPos >= 0.25f)
        {
            SetZoomLevel(0.50f);
        }
        else
        {
            SetZoomLevel(0f);
        }
    }

    /// <summary>
    /// Flips the pitch between 30 and 60 degrees at yaw 45 over 0.5 s, choosing from the current
    /// pitch: above 55 goes to 30, otherwise to 60.
    /// </summary>
    public void SetTacticalView()
    {
        // Skipping while a rotation runs keeps two slerps from writing the rotation in the same
        // frames.
        if (isRotatingCamera)
        {
            return;
        }        

        if (gameObject.transform.eulerAngles.x > 55)
        {
            StartCoroutine(RotateCamera(gameObject.transform.rotation, Quaternion.Euler(30, 45, 0), 0.5f));

        }
        else
        {
            StartCoroutine(RotateCamera(gameObject.transform.rotation, Quaternion.Euler(60, 45, 0), 0.5f));
        }
    }

    
    /// <summary>
    /// Leans the camera one degree toward the movement direction over 0.15 s: x &gt; 0 yaws to 44,
    /// x &lt; 0 to 46, y &gt; 0 pitches to 29, y &lt; 0 to 31, and x is checked before y.
    /// </summary>
    public void RotateCameraMovementDirection(float x, float y)
    {
        if (isRotatingCamera)
        {
            return;
        }

        // The lean branches need the camera at the base (30, 45, 0), so a lean already in place is
        // kept until the input returns to zero, which eases back to the base.
        if (x > 0 && gameObject.transform.rotation != Quaternion.Euler(30, 44, 0) && !IsRotated())
        {
            StartCoroutine(RotateCamera(gameObject.transform.rotation, Quaternion.Euler(30, 44, 0), 0.15f));
        }
        else if (x < 0 && gameObject.transform.rotation != Quaternion.Euler(30, 46, 0) && !IsRotated())
        {
            StartCoroutine(RotateCamera(gameObject.transform.rotation, Quaternion.Euler(30, 46, 0), 0.15f));
        }
        else if (y > 0 && gameObject.transform.rotation != Quaternion.Euler(29, 45, 0) && !IsRotated())
        {
            StartCoroutine(RotateCamera(gameObject.transform.rotation, Quaternion.Euler(29f, 45, 0), 0.15f));
        }
        else if (y < 0 && gameObject.transform.rotation != Quaternion.Euler(31, 45, 0) && !IsRotated())
        {
            StartCoroutine(RotateCamera(gameObject.transform.rotation, Quaternion.Euler(31f, 45, 0), 0.15f));
        }
        else if (x == 0 && y == 0 && gameObject.transform.rotation != Quaternion.Euler(30, 45, 0))
        {
            StartCoroutine(RotateCamera(gameObject.transform.rotation, Quaternion.Euler(30, 45, 0), 0.15f));
        }
    }

    bool IsRotated()
    {
        return gameObject.transform.rotation != Quaternion.Euler(30, 45, 0);
    }

    /// <summary>
    /// Snaps straight to (25, 30, 0); AdjustViewCameraSlide then eases from wherever the camera is
    /// back to the base (30, 45, 0) over 2 s.
    /// </summary>
    public void StartViewCameraSlide()
    {
        gameObject.transform.rotation = Quaternion.Euler(25, 30, 0);
    }

    public void AdjustViewCameraSlide()
    {
        StartCoroutine(RotateCamera(gameObject.transform.rotation, Quaternion.Euler(30, 45, 0), 2f));
    }


    /// <summary>
    /// Slerps over about time seconds, one step per frame; rate is 1 / time, so time 0.5 advances i
    /// by 2 × deltaTime. Slerp clamps i at 1, so the last frame lands exactly on endRot even when i
    /// overshoots.
    /// </summary>
    IEnumerator RotateCamera(Quaternion startRot, Quaternion endRot, float time)
    {
        isRotatingCamera = true;
        float i = 0.0f;
        float rate = 1f / time;
        while (i < 1f)
        {
            i += Time.deltaTime * rate;
            gameObject.transform.rotation = Quaternion.Slerp(startRot, endRot, i);
            yield return null;
        }
        isRotatingCamera = false;
    }

    /// <summary>
    /// Both zoom sensitivities read the same option value, so the keyboard and controller branches
    /// in HeightCalculation give the same rate.
    /// </summary>
    public float ControllerZoomingSensitivity
    {
        get
        {
            return optionData.CameraZoomSpeed;
        }
    }
    
    public float keyboardZoomingSensitivity
    {
        get
        {
            return optionData.CameraZoomSpeed;
        }
    }

    /// <summary>
    /// True selects FollowTarget over Move in CameraUpdate.
    /// </summary>
    public bool FollowingTarget
    {
        get { return targetFollow != null; }
    }

    
    /// <summary>
    /// Stopping the earlier transit and restoring its speed comes first; otherwise the new sequence
    /// would save the raised speed of 300 as the value to restore.
    /// </summary>
    public void MoveToTarget(Transform target)
    {
        if (MoveTargetRoutine != null)
        {
            StopCoroutine(MoveTargetRoutine);
            followingSpeed = moveTargetOldSpeed;
        }
        MoveTargetRoutine = StartCoroutine(MoveToTargetSequence(target));
    }

    /// <summary>
    /// Eases this camera and each assigned secondary camera toward targetSize while isZooming is
    /// set. SmoothStep clamps lerp at 1, so with zoomDuration 1 the main size reaches targetSize
    /// after about a second; that ends the zoom and snaps every camera to the exact value.
    /// </summary>
    void Zoom()
    {
        if (isZooming)
        {
            lerp += Time.deltaTime / zoomDuration;
            this.GetComponent<Camera>().orthographicSize = Mathf.SmoothStep(this.GetComponent<Camera>().orthographicSize, targetSize, lerp);

            if (SideCamera)
            {
                SideCamera.orthographicSize = Mathf.SmoothStep(SideCamera.orthographicSize, targetSize, lerp);
            }
            if (CharacterCamera)
            {
                CharacterCamera.orthographicSize = Mathf.SmoothStep(CharacterCamera.orthographicSize, targetSize, lerp);
            }
            if (UICamera)
            {
                UICamera.orthographicSize = Mathf.SmoothStep(UICamera.orthographicSize, targetSize, lerp);
            }

            if (this.GetComponent<Camera>().orthographicSize == targetSize)
            {
                isZooming = false;
                this.GetComponent<Camera>().orthographicSize = targetSize;

                if (SideCamera)
                {
                    SideCamera.orthographicSize = targetSize;
                }
                if (CharacterCamera)
                {
                    CharacterCamera.orthographicSize = targetSize;
                }
                if (UICamera)
                {
                    UICamera.orthographicSize = targetSize;
                }
            }
        }
    }

    /// <summary>
    /// Follows a still copy of the target: the hidden GameObject holds the target's position at
    /// call time, so target movement during the second is ignored. Afterwards the copy is dropped
    /// and destroyed, and the old speed is put back.
    /// </summary>
    IEnumerator MoveToTargetSequence(Transform target)
    {
        GameObject obj = new GameObject();
        obj.SetActive(false);
        obj.transform.position = new Vector3(target.transform.position.x, target.transform.position.y, target.transform.position.z);
        targetFollow = obj.transform;

        // move the camera to the target / player position reasonably fast.
        // We don't want the user to need to sit through a bunch of transition time when entering a new level.
        moveTargetOldSpeed = followingSpeed;
        followingSpeed = 300;
        yield return new WaitForSeconds(1f);

        targetFollow = null;
        followingSpeed = moveTargetOldSpeed;
        MoveTargetRoutine = null;
        Destroy(obj);
    }

    public void MoveTo(InputAction.CallbackContext value)
    {
        // While camera movement is enabled, any non-zero look input hands movement to the stick or
        // keys. Zero input hands it back so screen-edge panning can run.
        moveVal = value.ReadValue<Vector2>();
        if (moveVal != Vector2.zero && cameraMovementEnabled)
        {
            useKeyboardInput = true;
        }
        else
        {
            useKeyboardInput = false;
        }
    }

    /// <summary>
    /// Cancelling Look clears keyboard movement, so Move falls back to screen-edge input; moveVal
    /// keeps its last value, but KeyboardInput hides it.
    /// </summary>
    public void MoveStop(InputAction.CallbackContext value)
    {
        useKeyboardInput = false;
    }

    /// <summary>
    /// Only stores the scroll vector; HeightCalculation adds its y to zoomPos every frame until a
    /// new value arrives.
    /// </summary>
    public void ScrollTo(InputAction.CallbackContext value)
    {
        scrollVal = value.ReadValue<Vector2>();
    }

    /// <summary>
    /// Stores the button state that ZoomDirection reads each frame.
    /// </summary>
    public void ZoomInPress(InputAction.CallbackContext value)
    {
        zoomInKeyPressed = value.ReadValueAsButton();
    }

    public void ZoomOutPress(InputAction.CallbackContext value)
    {
        zoomOutKeyPressed = value.ReadValueAsButton();
    }

    /// <summary>
    /// Clearing useKeyboardZooming makes HeightCalculation use ControllerZoomingSensitivity; the
    /// matching Stop handler restores keyboard zooming and releases the press flag.
    /// </summary>
    public void ZoomControllerStart(InputAction.CallbackContext value)
    {
        useKeyboardZooming = false;
        zoomInKeyPressed = value.ReadValueAsButton();
    }

    public void ZoomControllerStop(InputAction.CallbackContext value)
    {
        useKeyboardZooming = true;
        zoomInKeyPressed = false;
    }

    public void ZoomOutControllerStart(InputAction.CallbackContext value)
    {
        useKeyboardZooming = false;
        zoomOutKeyPressed = value.ReadValueAsButton();
    }

    public void ZoomOutControllerStop(InputAction.CallbackContext value)
    {
        useKeyboardZooming = true;
        zoomOutKeyPressed = false;
    }

    /// <summary>
    /// Subscribes MoveTo and MoveStop to the controller's Look action; Start hands this coroutine
    /// to PersistentInputManager.AddToActionMap.
    /// </summary>
    public IEnumerator BindControllerKeys()
    {
        PersistentInputManager.s_playerInput.actions["Look"].performed += MoveTo;
        PersistentInputManager.s_playerInput.actions["Look"].canceled += MoveStop;
        yield return null;
    }

    public IEnumerator BindKeyboardKeys()
    {
        PersistentInputManager.s_playerInputKeyboard.actions["Look"].performed += MoveTo;
        PersistentInputManager.s_playerInputKeyboard.actions["Look"].canceled += MoveStop;
        yield return null;
    }

    /// <summary>
    /// Removes the same method-group handlers that the Bind coroutines add. Each Bind needs one
    /// matching Remove, since adding twice makes every Look event call MoveTo twice.
    /// </summary>
    public IEnumerator RemoveControllerKeys()
    {
        PersistentInputManager.s_playerInput.actions["Look"].performed -= MoveTo;
        PersistentInputManager.s_playerInput.actions["Look"].canceled -= MoveStop;
        yield return null;
    }

    public IEnumerator RemoveKeyboardKeys()
    {
        PersistentInputManager.s_playerInputKeyboard.actions["Look"].performed -= MoveTo;
        PersistentInputManager.s_playerInputKeyboard.actions["Look"].canceled -= MoveStop;
        yield return null;
    }

    private Vector2 KeyboardInput
    {
        get { return useKeyboardInput ? moveVal : Vector2.zero;}
    }
    /// <summary>
    /// With no mouse it reports the screen centre, which lies inside every edge border, so
    /// screen-edge movement gives zero.
    /// </summary>
    private Vector2 MouseInput
    {
        get { return Mouse.current != null ? Mouse.current.position.ReadValue() : new Vector2(Screen.width / 2f, Screen.height / 2f); }
    }

    private float ScrollWheel
    {
        get { return scrollVal.y; }
    }

    private Vector2 MouseAxis
    {
        get { return Mouse.current.position.ReadValue(); }
    }

    /// <summary>
    /// Zoom in alone gives -1 (smaller size), zoom out alone gives +1, and neither or both give 0.
    /// </summary>
    private int ZoomDirection
    {
        get
        {
            bool zoomIn = zoomInKeyPressed;
            bool zoomOut = zoomOutKeyPressed;
            bool zoomModifier = (!zoomIn && !zoomOut) || (zoomIn && zoomOut);

            if (zoomModifier) return 0;
            else if (!zoomIn && zoomOut) return 1;
            else if (zoomIn && !zoomOut) return -1;
            return 0;
        }
    }

    private int RotationDirection
    {
        get
        {
            bool rotateRight = false;
            bool rotateLeft = false;

            bool rotationModifier = (!rotateRight && !rotateLeft) || (rotateLeft && rotateRight);

            if (rotationModifier) return 0;
            else if (rotateLeft && !rotateRight) return -1;
            else if (!rotateLeft && rotateRight) return 1;
            return 0;
        }
    }

    /// <summary>
    /// Zoom 0.5 gives size 35 with the default limits on the first HeightCalculation; OnExit is
    /// registered so the Look bindings are undone when a scene starts loading.
    /// </summary>
    void Start()
    {
        //the transform of the camera
        m_Transform = transform;

        originalSize = this.GetComponent<Camera>().orthographicSize;
        SetZoomLevel(0.50f);
        PersistentInputManager.AddToActionMap(BindKeyboardKeys(), BindControllerKeys());
        SceneLoader.onSceneLoading += OnExit;
    }

    /// <summary>
    /// Unsubscribes from onSceneLoading first so later loads do not call it again, then removes the
    /// Look handlers added in Start.
    /// </summary>
    private void OnExit()
    {
        SceneLoader.onSceneLoading -= OnExit;
        PersistentInputManager.RemoveFromActionMap(RemoveKeyboardKeys(), RemoveControllerKeys());
    }

    /// <summary>
    /// Only one of Update and FixedUpdate runs CameraUpdate, chosen by useFixedUpdate; inside
    /// FixedUpdate, Time.deltaTime returns the fixed step, so speeds stay per second.
    /// </summary>
    void Update()
    {
        if (!useFixedUpdate)
            CameraUpdate();
    }

    void FixedUpdate()
    {
        
        if (useFixedUpdate)
            CameraUpdate();
    }

    /// <summary>
    /// Position changes come first, then size and rotation, then LimitPosition clamps this frame's
    /// final position; Zoom runs last, so an active timed zoom overrides the size HeightCalculation
    /// just set.
    /// </summary>
    void CameraUpdate()
    {
        if (FollowingTarget)
        {
            FollowTarget();
        }
        else
        {
            Move();
        }
        HeightCalculation();
        Rotation();
        LimitPosition();
        Zoom();
    }

    void Move()
    {
        //get the keyboard input
        Vector3 input = new Vector3();
        // The stick or key vector is scaled by keyboardMovementSpeed and the CameraMoveSpeed
        // option.
        if (useKeyboardInput)
        {
            input = new Vector3(KeyboardInput.x, KeyboardInput.y, 0);
            input *= keyboardMovementSpeed * (optionData.CameraMoveSpeed);
        }
        // Screen-edge input runs only while there is no keyboard input; with width 1920 and border
        // 15, the mouse at x 1910 gives +1 and at x 10 gives -1.
        if (useScreenEdgeInput && KeyboardInput.x == 0 && KeyboardInput.y == 0)
        {
            input.x = screenEdgeBorder > MouseInput.x ? -1 : Screen.width - screenEdgeBorder < MouseInput.x ? 1 : 0;
            input.y = screenEdgeBorder > MouseInput.y ? -1 : Screen.height - screenEdgeBorder < MouseInput.y ? 1 : 0;
            input *= (screenEdgeMovementSpeed * (optionData.CameraMoveSpeed));
        }

        // Move the camera on it's XY plane
        input *= Time.deltaTime;
        // Only the camera's roll turns the input. InverseTransformDirection followed by a
        // Self-space Translate cancel out, so the camera moves along world X and Y whatever its
        // pitch and yaw.
        Vector3 desiredPosition = Quaternion.Euler(new Vector3(0f, 0f, transform.eulerAngles.z)) * input;
        desiredPosition = m_Transform.InverseTransformDirection(desiredPosition);
        m_Transform.Translate(desiredPosition, Space.Self);
    }

    /// <summary>
    /// Adds scroll and button zoom to zoomPos, clamps it to 0..1 and maps it to a size; zoomPos
    /// 0.25 gives 25 + 0.25 × 20 = 30. Lerp with t = 1 returns targetHeight itself, so every camera
    /// takes the new size at once.
    /// </summary>
    void HeightCalculation()
    {
        float distanceToGround = DistanceToGround();

        if (useScrollwheelZooming)
            zoomPos += ScrollWheel * Time.deltaTime * scrollWheelZoomingSensitivity;

        // The keyboard and controller branches differ only in which sensitivity property they
        // read.
        if (useKeyboardZooming)
        {
            zoomPos += ZoomDirection * Time.deltaTime * keyboardZoomingSensitivity;
        }
        else
        {
            zoomPos += ZoomDirection * Time.deltaTime * ControllerZoomingSensitivity;
        }
        zoomPos = Mathf.Clamp01(zoomPos);

        float targetHeight = Mathf.Lerp(minHeight, maxHeight, zoomPos);

        this.GetComponent<Camera>().orthographicSize = Mathf.Lerp(this.GetComponent<Camera>().orthographicSize, targetHeight, 1);

        if (SideCamera)
        {
            SideCamera.orthographicSize = Mathf.Lerp(SideCamera.orthographicSize, targetHeight, 1);
        }
        if (CharacterCamera)
        {
            CharacterCamera.orthographicSize = Mathf.Lerp(CharacterCamera.orthographicSize, targetHeight, 1);
        }
        if (UICamera)
        {
            UICamera.orthographicSize = Mathf.Lerp(UICamera.orthographicSize, targetHeight, 1);
        }
    }    

    /// <summary>
    /// Moves zoomPos by one frame's step, true toward maxHeight (larger size) and false toward
    /// minHeight. At 60 fps with CameraZoomSpeed 1, one call changes zoomPos by about 0.017; the
    /// sizes are then applied at once, as in HeightCalculation.
    /// </summary>
    public void Zooming(bool zoomDireciton)
    {
        float zoomDir = 0;
        if (zoomDireciton)
        {
            zoomDir = 1;
        }
        else
        {
            zoomDir = -1;
        }
        zoomPos += zoomDir * Time.deltaTime * keyboardZoomingSensitivity;       
        zoomPos = Mathf.Clamp01(zoomPos);

        float targetHeight = Mathf.Lerp(minHeight, maxHeight, zoomPos);
        this.GetComponent<Camera>().orthographicSize = Mathf.Lerp(this.GetComponent<Camera>().orthographicSize, targetHeight, 1);

        if (SideCamera)
        {
            SideCamera.orthographicSize = Mathf.Lerp(SideCamera.orthographicSize, targetHeight, 1);
        }
        if (CharacterCamera)
        {
            CharacterCamera.orthographicSize = Mathf.Lerp(CharacterCamera.orthographicSize, targetHeight, 1);
        }
        if (UICamera)
        {
            UICamera.orthographicSize = Mathf.Lerp(UICamera.orthographicSize, targetHeight, 1);
        }
    }

    /// <summary>
    /// Yaws around world up by RotationDirection times rotationSped degrees per second.
    /// </summary>
    void Rotation()
    {
        //if keyboard rotation is on
        if (useKeyboardRotation)
            transform.Rotate(Vector3.up, RotationDirection * Time.deltaTime * rotationSped, Space.World);
    }

    /// <summary>
    /// Keeps the camera's own z and chases the target's x and y plus targetOffset. MoveTowards caps
    /// each step at deltaTime × followingSpeed and never overshoots, so at 300 and 60 fps it moves
    /// up to 5 units a frame.
    /// </summary>
    void FollowTarget()
    {
        Vector3 targetPos = new Vector3(targetFollow.transform.position.x, targetFollow.transform.position.y, m_Transform.position.z) + targetOffset;
        m_Transform.position = Vector3.MoveTowards(m_Transform.position, targetPos, Time.deltaTime * followingSpeed);
    }

    void LimitPosition()
    {
        if (!limitMap)
            return;

        m_Transform.position = new Vector3(Mathf.Clamp(m_Transform.position.x, limitXNegative, limitX), Mathf.Clamp(m_Transform.position.y, limitZNegative, limitZ), m_Transform.position.z);
    }

    /// <summary>
    /// A running MoveToTarget must be stopped here, or its cleanup would set targetFollow to null a
    /// second later and drop this target.
    /// </summary>
    public void SetTarget(Transform target)
    {
        if (MoveTargetRoutine != null)
        {
            StopCoroutine(MoveTargetRoutine);
            followingSpeed = moveTargetOldSpeed;
        }
        targetFollow = target;
    }

    
    /// <summary>
    /// Clearing targetFollow returns CameraUpdate to Move on the next frame; any running transit is
    /// stopped and its saved speed restored.
    /// </summary>
    public void ResetTarget()
    {
        targetFollow = null;
        if (MoveTargetRoutine != null)
        {
            StopCoroutine(MoveTargetRoutine);
            followingSpeed = moveTargetOldSpeed;
        }
    }   

    /// <summary>
    /// Casts straight down from the camera and returns the distance to the first hit, or 0 when
    /// nothing is hit.
    /// </summary>
    float DistanceToGround()
    {
        //raycast from the position of the camera downward to check to ground position
        RaycastHit hit;
        if (Physics.Raycast(new Ray(m_Transform.position, Vector3.down), out hit, (float)groundMask.value))
        {
            return (hit.point - m_Transform.position).magnitude;
        }

        return 0f;
    }
}
