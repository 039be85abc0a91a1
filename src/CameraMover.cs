/*
 * Drives an orthographic camera rig each frame: it pans from a stick or keyboard vector or the
 * screen edges, follows a transform, clamps the position to map bounds, and maps a shared zoomPos
 * value (0 to 1) onto the orthographicSize of the main camera and up to three linked cameras.
 * Input System callbacks registered in Start through PersistentInputManager write into moveVal,
 * the zoom button flags and the enable flags. CameraUpdate, run from Update or FixedUpdate, reads
 * those fields in a fixed order. Camera tilts and view changes run as coroutines guarded by
 * isRotatingCamera, and the bindings are removed when SceneLoader raises onSceneLoading.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;

#pragma warning disable 0618
[RequireComponent(typeof(Camera))]
[AddComponentMenu("Camera Mover")]
public class CameraMover : MonoBehaviour
{

    #region Public
    /// <summary>
    /// Supplies the CameraMoveSpeed and CameraZoomSpeed multipliers, which Move and
    /// HeightCalculation read every frame.
    /// </summary>
    public OptionsData optionData;
    public UTVisualizer UTVisualizer;
    /// <summary>
    /// Helper transform that MoveToTargetSequence places at a destination so the follow logic has
    /// something to chase.
    /// </summary>
    public GameObject CameraMoverObject;
    public GameObject CameraAbilityMiddleObject;
    #region Movement
    private Transform m_Transform; //camera transform
    private float zoomDuration = 1f;//After user input, time (seconds) of the camera smoothly moving upward
    public bool useFixedUpdate = false; // Use FixedUpdate instead of Update. The difference is explained on the Unity page about FixedUpdate.


    [SerializeField] //increase this value to allow camera to zoom out farther
    private float screenSizeConvertion = 14f;
    public float keyboardMovementSpeed = 5f;   //speed with keyboard movement
    public float screenEdgeMovementSpeed = 3f; //spee with screen edge movement
    public float followingSpeed = 5f;          //speed when following a target
    public float rotationSped = 3f;            //speed of rotation
    public float panningSpeed = 10f;           //speed of panning
    public float mouseRotationSpeed = 10f;     //speed of mouse rotation
    public bool autoHeight = true;             //automatically find height
    public LayerMask groundMask = -1;          //layermask of ground or other objects that affect height
    public float maxHeight = 45f;             //maximum height
    public float minHeight = 25f;              //minimum height
    public float heightDampening = 5f;         //dampening of height
    public float scrollWheelZoomingSensitivity = 25f;  ////////////////////////////////// ZOOM SENSITIVITY when using scrollwheel, only there this value is used


    public bool limitMap = true;              //limit the map
    public float limitX = 50f;                 //x limit of map
    public float limitXNegative = 50f;         //x limit of map
    public float limitZ = 50f;                 //z limit of map
    public float limitZNegative = 50f;         //z limit of map
    public bool useScreenEdgeInput = true;    //enable input through screen edge
    public float screenEdgeBorder = 15f;       //size of screen edge
    public bool useKeyboardInput = true;      //enable keyboard input
    public string horizontalAxis = "Horizontal";//horizontal axis name
    public string verticalAxis = "Vertical";    //vertical axis name
    public bool usePanning = true;            //enable panning
    public KeyCode panningKey = KeyCode.Mouse2;   //key for panning mouse
    public KeyCode zoomInKey = KeyCode.E;   //key for zooming in on keyboard
    public KeyCode zoomOutKey = KeyCode.Q;   //key for zooming out on keyboard
    public string zoomingAxis = "Mouse ScrollWheel"; //axis for zooming
    public bool useKeyboardRotation = true;   //enable keyboard rotation
    public KeyCode rotateRightKey = KeyCode.X; //key for rotate right
    public KeyCode rotateLeftKey = KeyCode.Z;  //key for rotate left
    public bool useMouseRotation = true;      //enable mouse rotation
    public KeyCode mouseRotationKey = KeyCode.Mouse1; //key for mouse rotation
    private bool isZooming = false;

    public bool useKeyboardZooming;
    public bool useScrollwheelZooming;

    /// <summary>
    /// Both zoom rates read the same options value, in zoomPos units per second: a speed of 0.5
    /// takes 2 seconds to cross the full 0 to 1 range.
    /// </summary>
    public float ControllerZoomingSensitivity { get { return optionData.CameraZoomSpeed; } }
    public float keyboardZoomingSensitivity { get { return optionData.CameraZoomSpeed; } }

    #endregion
    #region Camera
    public Camera SideCamera = null;
    public Camera CharacterCamera = null;
    public Camera UICamera = null;

    private float originalSize;//camera orignial size
    private float targetSize;// size that the camera is moving up to (because of scrolling wheel)
    /// <summary>
    /// Progress value for Zoom; each call adds deltaTime / zoomDuration to it.
    /// </summary>
    private float lerp = 0.0f;

    /// <summary>
    /// Set while the 0.1 second ScrollCooldown coroutine runs, so one burst of wheel events moves
    /// zoomPos by only one step.
    /// </summary>
    private bool scrollCooldown = false;
    #endregion

    #region Rotation

    /// <summary>
    /// True while a RotateCamera coroutine is running; SetTacticalView and
    /// RotateCameraMovementDirection return early while it is set.
    /// </summary>
    private bool isRotatingCamera = false;
    private Coroutine cameraRotationRoutine;

    #endregion
    #region Zoom
    private float zoomPos = 0; // value in range (0, 1) used as t in Mathf.Lerp
    public bool FollowingTarget { get { return targetFollow != null; } }

    public Transform targetFollow = null;
    public Vector3 targetOffset;

    /// <summary>
    /// Handle to the running MoveToTargetSequence. moveTargetOldSpeed holds the followingSpeed that
    /// was in effect before the sequence raised it to 300.
    /// </summary>
    Coroutine MoveTargetRoutine;
    float moveTargetOldSpeed;

    /// <summary>
    /// Stops any running sequence and restores the stored speed first. Otherwise the new sequence
    /// would record 300 as the speed to restore.
    /// </summary>
    public void MoveToTarget(Transform target)
    {
        if (MoveTargetRoutine != null)
        {
            StopCoroutine(MoveTargetRoutine);
            followingSpeed = moveTargetOldSpeed;
            MoveTargetRoutine = null;
        }

        MoveTargetRoutine = StartCoroutine(MoveToTargetSequence(target));
    }


    /// <summary>
    /// Eases the main camera and each assigned linked camera toward the targetSize field with
    /// SmoothStep. When the main camera's size exactly equals targetSize, it clears isZooming and
    /// snaps every camera to that size.
    /// </summary>
    void Zoom()
    {
        if (!isZooming) // if no zoom needed then return!
            return;

        lerp += Time.deltaTime / zoomDuration;
        GetComponent<Camera>().orthographicSize = Mathf.SmoothStep(GetComponent<Camera>().orthographicSize, targetSize, lerp);

        if (SideCamera)
            SideCamera.orthographicSize = Mathf.SmoothStep(SideCamera.orthographicSize, targetSize, lerp);
        if (CharacterCamera)
            CharacterCamera.orthographicSize = Mathf.SmoothStep(CharacterCamera.orthographicSize, targetSize, lerp);
        if (UICamera)
            UICamera.orthographicSize = Mathf.SmoothStep(UICamera.orthographicSize, targetSize, lerp);

        if (GetComponent<Camera>().orthographicSize == targetSize) // do the transition until it reaches the desired size based on user input
        {
            isZooming = false;
            GetComponent<Camera>().orthographicSize = targetSize;

            if (SideCamera)
                SideCamera.orthographicSize = targetSize;
            if (CharacterCamera)
                CharacterCamera.orthographicSize = targetSize;
            if (UICamera)
                UICamera.orthographicSize = targetSize;
        }
    }
    #endregion
    #endregion

    #region Public Functions
    /// <summary>
    /// Makes the map bounds grow with width: for a width of 4, the x and z limits become -15 to 56
    /// (14 * 4).
    /// </summary>
    public void SetCameraScale(int width)
    {
        limitZNegative = -15f;
        limitXNegative = -15f;
        limitX = screenSizeConvertion * width;
        limitZ = screenSizeConvertion * width;
    }

    private bool cameraMovementEnabled = true;

    /// <summary>
    /// Turns every input path on or off together. Zeroing moveVal stops a stale stick or key vector
    /// from driving Move once input is turned back on.
    /// </summary>
    public void SetCameraMovement(bool status)
    {
        cameraMovementEnabled = status;
        useKeyboardInput = status;
        useKeyboardZooming = status;
        useScreenEdgeInput = status;
        useScrollwheelZooming = status;
        moveVal = Vector2.zero;
    }

    /// <summary>
    /// Only stores the clamped value, for example 1.3 becomes 1. HeightCalculation applies it to
    /// the cameras on the next camera update.
    /// </summary>
    public void SetZoomLevel(float level)
    {
        level = Mathf.Clamp(level, 0f, 1f);

        zoomPos = level;
    }

    /// <summary>
    /// Steps zoomPos by 0.5 per accepted wheel event and clamps it: from 0.3, a downward scroll
    /// gives -0.2, which clamps to 0. A value of zero counts as upward. Events are dropped while
    /// movement is disabled or during the cooldown.
    /// </summary>
    private void ScrollZoomLevel(InputAction.CallbackContext value)
    {
        float scrollValue = value.ReadValue<Vector2>().y;

        if (!scrollCooldown && cameraMovementEnabled)
        {
            scrollCooldown = true;

            if (scrollValue >= 0)
            {
                zoomPos += .5f;

                if (zoomPos > 1)
                {
                    zoomPos = 1f;
                }
            }
            else
            {
                zoomPos -= .5f;

                if (zoomPos < 0)
                {
                    zoomPos = 0f;
                }
            }

            SetZoomLevel(zoomPos);

            StartCoroutine(ScrollCooldown());
        }
    }

    private IEnumerator ScrollCooldown()
    {
        yield return new WaitForSeconds(0.1f);

        scrollCooldown = false;
    }

    private void ToggleZoomLevel(InputAction.CallbackContext value)
    {
        ToggleZoomLevel();
    }

    /// <summary>
    /// Cycles zoomPos from 0 to 0.5 to 1 and back to 0. A value between the steps snaps to the
    /// nearest step at or below the thresholds: 0.8 becomes 1, 0.6 becomes 0.5, and 0.1 becomes 0.
    /// </summary>
    public void ToggleZoomLevel()
    {
        if (zoomPos == 1)
        {
            SetZoomLevel(0);
        }
        else if (zoomPos == 0.5f)
        {
            SetZoomLevel(1);
        }
        else if (zoomPos == 0)
        {
            SetZoomLevel(0.5f);
        }
        else if (zoomPos >= 0.75f)
        {
            SetZoomLevel(1);
        }
        else if (zoomPos >= 0.25f)
        {
            SetZoomLevel(0.5f);
        }
        else
        {
            SetZoomLevel(0);
        }
    }

    /// <summary>
    /// Switches the pitch between 30 and 60 degrees (yaw 45) over half a second. It picks the
    /// target from whether the current pitch is above 55.
    /// </summary>
    public void SetTacticalView()
    {
        if(isRotatingCamera)
        return;

        if(gameObject.transform.eulerAngles.x > 55f)
        StartCoroutine(RotateCamera(gameObject.transform.rotation, Quaternion.Euler(30f, 45f, 0f), 0.5f));
        else
        StartCoroutine(RotateCamera(gameObject.transform.rotation, Quaternion.Euler(60f, 45f, 0f), 0.5f));
    }

    /// <summary>
    /// Tilts the camera one degree away from the rest pose (30, 45, 0) over 0.15 seconds, based on
    /// the sign of x and then y. A tilt starts only from the rest pose, and zero input returns the
    /// camera to rest. For x = 1 and y = 1 the x branch wins and the yaw becomes 44.
    /// </summary>
    public void RotateCameraMovementDirection(float x, float y)
    {
        if (isRotatingCamera)
            return;

        if (x > 0 && gameObject.transform.rotation != Quaternion.Euler(30f, 44f, 0f) && !IsRotated())
        {
            StartCoroutine(RotateCamera(gameObject.transform.rotation, Quaternion.Euler(30f, 44f, 0f), .15f));
        }

        else if (x < 0 && gameObject.transform.rotation != Quaternion.Euler(30f, 46f, 0f) && !IsRotated())
        {
            StartCoroutine(RotateCamera(gameObject.transform.rotation, Quaternion.Euler(30f, 46f, 0f), .15f));
        }

        else if (y > 0 && gameObject.transform.rotation != Quaternion.Euler(29f, 45f, 0f) && !IsRotated())
        {
            StartCoroutine(RotateCamera(gameObject.transform.rotation, Quaternion.Euler(29f, 45f, 0f), .15f));
        }

        else if (y < 0 && gameObject.transform.rotation != Quaternion.Euler(31f, 45f, 0f) && !IsRotated())
        {
            StartCoroutine(RotateCamera(gameObject.transform.rotation, Quaternion.Euler(31f, 45f, 0f), .15f));
        }

        else if (x == 0 && y == 0 && gameObject.transform.rotation != Quaternion.Euler(30f, 45f, 0f))
        {
            StartCoroutine(RotateCamera(gameObject.transform.rotation, Quaternion.Euler(30f, 45f, 0f), .15f));
        }
    }

    /// <summary>
    /// Returns true whenever the camera is not at the rest pose (30, 45, 0). Unity's quaternion
    /// inequality is approximate, so tiny float drift still counts as rest.
    /// </summary>
    private bool IsRotated()
    {
        if (gameObject.transform.rotation != Quaternion.Euler(30f, 45f, 0f))
            return true;

        return false;
    }

    /// <summary>
    /// Snaps instantly to the start pose of the slide. AdjustViewCameraSlide then turns the camera
    /// from there to the rest pose over 2 seconds, so call it afterwards.
    /// </summary>
    public void StartViewCameraSlide()
    {
        gameObject.transform.rotation = Quaternion.Euler(25f, 30f, 0f);
    }

    public void AdjustViewCameraSlide()
    {
        StartCoroutine(RotateCamera(gameObject.transform.rotation, Quaternion.Euler(30f, 45f, 0f), 2f));
    }

    /// <summary>
    /// Advances i by deltaTime / time each frame: with time 0.5 at 60 fps, each frame adds about
    /// 0.033, so the rotation takes about 30 frames. Slerp clamps t to 1, so the last step lands on
    /// endRot.
    /// </summary>
    private IEnumerator RotateCamera(Quaternion startRot, Quaternion endRot, float time)
    {
        isRotatingCamera = true;

        float i = 0;
        float rate = 1 / time;
        while (i < 1)
        {
            i += Time.deltaTime * rate;
            gameObject.transform.rotation = Quaternion.Slerp(startRot, endRot, i);
            yield return 0;
        }

        isRotatingCamera = false;
    }

    #endregion
    #region Input System

    #region Movement

    /// <summary>
    /// Stores the latest Look vector and enables keyboard movement only while the vector is nonzero
    /// and movement is allowed.
    /// </summary>
    public void MoveTo(InputAction.CallbackContext value)
    {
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
    public Vector2 moveVal;
    /// <summary>
    /// Stops keyboard movement but leaves moveVal unchanged. KeyboardInput gates moveVal through
    /// useKeyboardInput.
    /// </summary>
    public void MoveStop(InputAction.CallbackContext value)
    {
        useKeyboardInput = false;
    }

    /// <summary>
    /// Stores the scroll vector; ScrollWheel reads its y value for continuous zoom when
    /// useScrollwheelZooming is set.
    /// </summary>
    public void ScrollTo(InputAction.CallbackContext value)
    {
        scrollVal = value.ReadValue<Vector2>();
    }
    public Vector2 scrollVal;
    #endregion

    #region KeyDown
    /// <summary>
    /// Sets the held flags that ZoomDirection reads each frame.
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
    /// Clears the zoom press flag on cancel and turns useKeyboardZooming back on only if camera
    /// movement is still enabled.
    /// </summary>
    public void ZoomControllerStart(InputAction.CallbackContext value)
    {
        useKeyboardZooming = false; //if using a controller, the gradual zoom in/out is enabled. if using keyboard, it is disabled (I use instant because keyboard has a max, min, and mid setting)
        zoomInKeyPressed = value.ReadValueAsButton();
    }

    public void ZoomControllerStop(InputAction.CallbackContext value)
    {
        useKeyboardZooming = cameraMovementEnabled;
        zoomInKeyPressed = false;
    }

    public void ZoomOutControllerStart(InputAction.CallbackContext value)
    {
        useKeyboardZooming = false; //if using a controller, the gradual zoom in/out is enabled. if using keyboard, it is disabled (I use instant because keyboard has a max, min, and mid setting)
        zoomOutKeyPressed = value.ReadValueAsButton();
    }

    public void ZoomOutControllerStop(InputAction.CallbackContext value)
    {
        useKeyboardZooming = cameraMovementEnabled;
        zoomOutKeyPressed = false;
    }
    #endregion
    #endregion
    #region Controller
    /// <summary>
    /// Adds all the key binds to the global input
    /// </summary>
    public IEnumerator BindControllerKeys()
    {
        // Subscribes on the gamepad PlayerInput. Each handler added here is removed by
        // RemoveControllerKeys, and the two lists must stay in step.
        PersistentInputManager.s_playerInput.actions["Camera Zoom In"].started += ZoomControllerStart;
        PersistentInputManager.s_playerInput.actions["Camera Zoom In"].canceled += ZoomControllerStop;

        PersistentInputManager.s_playerInput.actions["Camera Zoom Out"].started += ZoomOutControllerStart;
        PersistentInputManager.s_playerInput.actions["Camera Zoom Out"].canceled += ZoomOutControllerStop;

        PersistentInputManager.s_playerInput.actions["Look"].performed += MoveTo;
        PersistentInputManager.s_playerInput.actions["Look"].canceled += MoveStop;

        yield return null;
    }
    #endregion

    #region Keyboard
    /// <summary>
    /// Adds all the key binds to the global input
    /// </summary>
    public IEnumerator BindKeyboardKeys()
    {
        // Subscribes on the keyboard PlayerInput. Each handler added here is removed by
        // RemoveKeyboardKeys, and the two lists must stay in step.
        PersistentInputManager.s_playerInputKeyboard.actions["Camera Zoom In"].performed += ZoomInPress;
        PersistentInputManager.s_playerInputKeyboard.actions["Camera Zoom Out"].performed += ZoomOutPress;

        PersistentInputManager.s_playerInputKeyboard.actions["Scroll Mouse"].performed += ScrollZoomLevel;

        PersistentInputManager.s_playerInputKeyboard.actions["Look"].performed += MoveTo;
        PersistentInputManager.s_playerInputKeyboard.actions["Look"].canceled += MoveStop;
        yield return null;
    }
    #endregion

    public IEnumerator RemoveControllerKeys()
    {
        // Removing the same method groups detaches the delegates that were added, so the camera
        // stops receiving input after the scene changes.
        PersistentInputManager.s_playerInput.actions["Camera Zoom In"].started -= ZoomControllerStart;
        PersistentInputManager.s_playerInput.actions["Camera Zoom In"].canceled -= ZoomControllerStop;

        PersistentInputManager.s_playerInput.actions["Camera Zoom Out"].started -= ZoomOutControllerStart;
        PersistentInputManager.s_playerInput.actions["Camera Zoom Out"].canceled -= ZoomOutControllerStop;

        PersistentInputManager.s_playerInput.actions["Look"].performed -= MoveTo;
        PersistentInputManager.s_playerInput.actions["Look"].canceled -= MoveStop;

        yield return null;
    }

    public IEnumerator RemoveKeyboardKeys()
    {
        PersistentInputManager.s_playerInputKeyboard.actions["Camera Zoom In"].performed -= ZoomInPress;
        PersistentInputManager.s_playerInputKeyboard.actions["Camera Zoom Out"].performed -= ZoomOutPress;

        PersistentInputManager.s_playerInputKeyboard.actions["Scroll Mouse"].performed -= ScrollZoomLevel;

        PersistentInputManager.s_playerInputKeyboard.actions["Look"].performed -= MoveTo;
        PersistentInputManager.s_playerInputKeyboard.actions["Look"].canceled -= MoveStop;
        yield return null;
    }

    //KeyboardInput
    private Vector2 KeyboardInput { get { return useKeyboardInput ? moveVal : Vector2.zero; } }
    /// <summary>
    /// Falls back to the screen center when no mouse is present, which keeps the screen-edge branch
    /// of Move at zero.
    /// </summary>
    private Vector2 MouseInput { get { return Mouse.current != null ? Mouse.current.position.ReadValue() : new Vector2(Screen.width / 2f, Screen.height / 2f); } }

    private float ScrollWheel { get { return this.scrollVal.y; } }
    private Vector2 MouseAxis { get { return Mouse.current != null ? Mouse.current.position.ReadValue() : Vector2.zero; } }
    /// <summary>
    /// Returns -1 while only zoom-in is held, +1 while only zoom-out is held, and 0 when both or
    /// neither are held. The negative value lowers zoomPos toward minHeight, which gives a smaller
    /// orthographic size.
    /// </summary>
    private int ZoomDirection
    {
        get
        {
            bool inPressed = zoomInKeyPressed;
            bool outPressed = zoomOutKeyPressed;

            if (inPressed && outPressed)
                return 0;
            if (!inPressed && outPressed)
                return 1;
            if (inPressed && !outPressed)
                return -1;

            return 0;
        }
    }
    private int RotationDirection
    {
        get
        {
            bool left = false;
            bool right = false;

            if (right && left)
                return 0;
            if (right && !left)
                return -1;
            if (!right && left)
                return 1;

            return 0;
        }
    }
    bool zoomInKeyPressed;
    bool zoomOutKeyPressed;


    //Start
    void Start()
    {
        // Caches the transform, starts at mid zoom (0.5), and registers both binding sets. OnExit
        // then removes them when the next scene starts loading.
        m_Transform = transform;// caching transform

        originalSize = GetComponent<Camera>().orthographicSize;
        SetZoomLevel(0.5f);
        PersistentInputManager.AddToActionMap(BindKeyboardKeys(), BindControllerKeys());
        SceneLoader.onSceneLoading += OnExit;
    }

    void OnExit()
    {
        // Unsubscribes itself before removing the bindings, so a later scene load does not call it
        // again.
        SceneLoader.onSceneLoading -= OnExit;
        PersistentInputManager.RemoveFromActionMap(RemoveKeyboardKeys(), RemoveControllerKeys());
    }


    //Update
    void Update()
    {
        if (!useFixedUpdate)
            CameraUpdate();
    }


    //FixedUpdate
    void FixedUpdate()
    {
        if (useFixedUpdate)
            CameraUpdate();
    }

    //CameraUpdate
    void CameraUpdate()
    {
        // Movement or following runs first, so that LimitPosition clamps the position after this
        // frame's translation.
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

    //Camera Movement
    void Move()
    {
        Vector3 desiredMove = new Vector3();

        if (useKeyboardInput)
        {
            desiredMove = new Vector3(KeyboardInput.x, 0, KeyboardInput.y);
            // The vector is scaled by both the local speed and the options multiplier: 5 * 1.0
            // gives 5 units per second at full deflection.
            desiredMove *= keyboardMovementSpeed * optionData.CameraMoveSpeed;
        }
        if (useScreenEdgeInput && KeyboardInput.x == 0 && KeyboardInput.y == 0)//only use screenedgeinput while not using keyboardinput
        {
            // The mouse must be within screenEdgeBorder pixels of an edge: on a 1920 pixel wide
            // screen, x = 10 gives -1 and x = 1910 gives 1 (1910 > 1905). These values overwrite x
            // and z.
            desiredMove.x = screenEdgeBorder > MouseInput.x ? -1 : Screen.width - screenEdgeBorder < MouseInput.x ? 1 : 0;
            desiredMove.z = screenEdgeBorder > MouseInput.y ? -1 : Screen.height - screenEdgeBorder < MouseInput.y ? 1 : 0;
            desiredMove *= screenEdgeMovementSpeed * optionData.CameraMoveSpeed;
        }
        if (usePanning && MouseAxis != Vector2.zero)
        {
        }
        desiredMove *= Time.deltaTime;
        // Turns the ground-plane vector by the camera's yaw only. InverseTransformDirection then
        // turns it into local space so that Translate moves along the world plane, and the pitch
        // never drops the camera toward the ground.
        desiredMove = Quaternion.Euler(new Vector3(0f, transform.eulerAngles.y, 0f)) * desiredMove;
        desiredMove = m_Transform.InverseTransformDirection(desiredMove);

        m_Transform.Translate(desiredMove, Space.Self);

    }

    void HeightCalculation()
    {
        DistanceToGround();

        // zoomPos combines the scroll, button and ToggleZoomLevel inputs before it is clamped.
        if (useScrollwheelZooming)
            zoomPos += ScrollWheel * Time.deltaTime * scrollWheelZoomingSensitivity;

        // both branches read optionData.CameraZoomSpeed. The flag picks which property supplies
        // the rate while a controller zoom button is held; with camera movement off neither runs.
        if (useKeyboardZooming)
        {
            zoomPos += ZoomDirection * Time.deltaTime * keyboardZoomingSensitivity;
        }
        else if (cameraMovementEnabled)
        {
            zoomPos += ZoomDirection * Time.deltaTime * ControllerZoomingSensitivity;
        }

        zoomPos = Mathf.Clamp01(zoomPos);


        // Maps zoomPos onto the size range: with the defaults, 0.5 gives 25 + 0.5 * 20 = 35. Lerp
        // with t = 1 returns the target, so each camera takes the size directly every frame.
        float targetSize = Mathf.Lerp(minHeight, maxHeight, zoomPos);

        GetComponent<Camera>().orthographicSize = Mathf.Lerp(GetComponent<Camera>().orthographicSize, targetSize, 1);
        if (SideCamera)
            SideCamera.orthographicSize = Mathf.Lerp(SideCamera.orthographicSize, targetSize, 1);
        if (CharacterCamera)
            CharacterCamera.orthographicSize = Mathf.Lerp(CharacterCamera.orthographicSize, targetSize, 1);
        if (UICamera)
            UICamera.orthographicSize = Mathf.Lerp(UICamera.orthographicSize, targetSize, 1);
    }

    /// <summary>
    /// True raises zoomPos toward maxHeight and false lowers it, at the keyboard rate. The cameras
    /// are resized immediately instead of waiting for HeightCalculation.
    /// </summary>
    public void Zooming(bool zoomDireciton)
    {
        //zooming based on hotkey direciton
        float theDirection = 0f;

        if (zoomDireciton)
        {
            theDirection = 1f;
        }
        else
        {
            theDirection = -1f;
        }

        zoomPos += theDirection * Time.deltaTime * keyboardZoomingSensitivity;

        zoomPos = Mathf.Clamp01(zoomPos);

        float targetSize = Mathf.Lerp(minHeight, maxHeight, zoomPos);

        GetComponent<Camera>().orthographicSize = Mathf.Lerp(GetComponent<Camera>().orthographicSize, targetSize, 1);
        if (SideCamera)
            SideCamera.orthographicSize = Mathf.Lerp(SideCamera.orthographicSize, targetSize, 1);
        if (CharacterCamera)
            CharacterCamera.orthographicSize = Mathf.Lerp(CharacterCamera.orthographicSize, targetSize, 1);
        if (UICamera)
            UICamera.orthographicSize = Mathf.Lerp(UICamera.orthographicSize, targetSize, 1);
    }

    void Rotation()
    {
        if (useKeyboardRotation)
            transform.Rotate(Vector3.up, RotationDirection * Time.deltaTime * rotationSped, Space.World);
    }

    /// <summary>
    /// Keeps the camera's own height and chases the target's x and z plus targetOffset, at
    /// followingSpeed units per second: a speed of 5 and a delta time of 0.02 move it 0.1 units per
    /// frame.
    /// </summary>
    void FollowTarget()
    {
        Vector3 targetPos = new Vector3(targetFollow.position.x, m_Transform.position.y, targetFollow.position.z) + targetOffset;
        m_Transform.position = Vector3.MoveTowards(m_Transform.position, targetPos, Time.deltaTime * followingSpeed);
    }

    /// <summary>
    /// parks CameraMoverObject at target and follows it plus offset at a high speed for one second
    /// so the camera all but jumps there, then drops the follow and restores the stored speed
    /// </summary>
    IEnumerator MoveToTargetSequence(Transform target)
    {
        // Only the target's position at this moment is copied, so the camera goes to where the
        // target was, not where it moves afterwards.
        CameraMoverObject.transform.position = new Vector3(target.position.x, target.position.y, target.position.z);

        targetFollow = CameraMoverObject.transform;

        moveTargetOldSpeed = followingSpeed;
        followingSpeed = 300f;

        yield return new WaitForSeconds(1f);

        targetFollow = null;

        followingSpeed = moveTargetOldSpeed;
        MoveTargetRoutine = null;
    }

    void LimitPosition()
    {
        if (!limitMap)
            return;

        // Clamps x to limitXNegative..limitX and z to limitZNegative..limitZ; the height is left
        // unchanged.
        m_Transform.position = new Vector3(Mathf.Clamp(m_Transform.position.x, limitXNegative, limitX), m_Transform.position.y, Mathf.Clamp(m_Transform.position.z, limitZNegative, limitZ));
    }
   
    #region Target
    /// <summary>
    /// Cancels a running MoveToTarget sequence and restores its speed so that the new target is
    /// followed at the normal followingSpeed.
    /// </summary>
    public void SetTarget(Transform target)
    {
        if (MoveTargetRoutine != null)
        {
            StopCoroutine(MoveTargetRoutine);
            followingSpeed = moveTargetOldSpeed;
            MoveTargetRoutine = null;
        }

        targetFollow = target;
    }

    public void ResetTarget()
    {
        targetFollow = null;

        if (MoveTargetRoutine != null)
        {
            StopCoroutine(MoveTargetRoutine);
            followingSpeed = moveTargetOldSpeed;
            MoveTargetRoutine = null;
        }
    }

    /// <summary>
    /// Casts straight down from the camera against groundMask and returns the distance to the hit
    /// point, or 0 when nothing is hit.
    /// </summary>
    float DistanceToGround()
    {
        RaycastHit hit;
        Ray ray = new Ray(m_Transform.position, Vector3.down);
        if (Physics.Raycast(ray, out hit, Mathf.Infinity, groundMask.value))
        {
            return (hit.point - m_Transform.position).magnitude;
        }

        return 0f;
    }
    #endregion
}
#pragma warning restore 0618
