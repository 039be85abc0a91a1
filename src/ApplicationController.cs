/*
 * Keeps one application object alive across scenes. It starts play-time tracking and, on quit,
 * saves play time, account and session. It also exposes window mode, resolution and brightness
 * setters for the options screens. The first instance registers itself, and any later copy
 * destroys itself in Start.
 */
using UnityEngine;

public class ApplicationController : MonoBehaviour
{
    public SessionController SessionController;

    public OptionsData Options;

    public static ApplicationController Instance { get; private set; }

    private void Start()
    {
        // When a later scene brings another copy, that copy is destroyed before it can restart the
        // play timer or replace Instance.
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        SessionController.StartPlayTime();

        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Play time is added before the account and session are saved, so the saved data includes this
    /// run's time.
    /// </summary>
    public void OnApplicationQuit()
    {
        SessionController.AddPlayTime();
        SessionController.SaveAccount();
        SessionController.SaveSession();
    }

    #region Window
    public void SetWindowed()
    {
        Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, FullScreenMode.Windowed);
        Cursor.lockState = CursorLockMode.None;
    }

    public void SetFullScreen()
    {
        Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, FullScreenMode.ExclusiveFullScreen);
        // Exclusive fullscreen is the only mode here that confines the cursor; windowed and
        // borderless free it.
        Cursor.lockState = CursorLockMode.Confined;
    }

    public void SetBorderless()
    {
        Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, FullScreenMode.FullScreenWindow);
        Cursor.lockState = CursorLockMode.None;
    }

    /// <summary>
    /// Keeps the current fullscreen mode and changes only the size; the Resolution overload below
    /// does the same.
    /// </summary>
    public void SetResolution(int width, int height)
    {
        Screen.SetResolution(width, height, Screen.fullScreenMode);
    }

    public void SetResolution(Resolution r)
    {
        Screen.SetResolution(r.width, r.height, Screen.fullScreenMode);
    }
    #endregion

    #region Brightness
    public void SetBrightness(float value)
    {
        Screen.brightness = value;
    }
    #endregion
}
