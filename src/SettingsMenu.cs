/*
 * Runs the pause menu, its sound and control submenus, and the exit and reload actions. The menu
 * key goes through ToggleMenuCallback, which blocks it during battle or while CharacterUI reports
 * an open menu. ToggleMenu then flips the main panel and closes both submenus when the panel
 * closes. The exit actions end the session with false before loading the next level. Instance is
 * set in Awake, so the most recently awakened menu is the one reached through it.
 */
using UnityEngine;
using UnityEngine.InputSystem;
public class SettingsMenu : MonoBehaviour
{
    public static SettingsMenu Instance { get; private set; }
    public SessionController SessionController;
    public CharacterUI CharacterUI;
    public GameObject MenuObject;
    public AudioClip OpenMenuSound;
    public AudioClip ButtonPressSound;
    public GameObject SoundMenuObject;
    public GameObject ExitToMenuButton;
    public GameObject ExitToMainMenuButton;
    public GameObject[] BattleMenuItems;
    public GameObject ControlMenuObject;

    public bool InBattle = false;
    private void Awake()
    {
        Instance = this;
    }
    private void Start()
    {
        // Both exit buttons are hidden while the current level is the main menu.
        ExitToMenuButton.SetActive(SceneLoader.Instance.CurrentLevel != Level.MainMenu);
        ExitToMainMenuButton.SetActive(SceneLoader.Instance.CurrentLevel != Level.MainMenu);
    }
    public void ToggleSettingsActive(bool status)
    {
        gameObject.SetActive(status);
    }
    public void ToggleControlMenu()
    {
        SoundController.Instance.PlayEffect(OpenMenuSound, 0.25f);
        ControlMenuObject.SetActive(!ControlMenuObject.activeSelf);
    }
    public void ToggleMenuCallback(InputAction.CallbackContext context)
    {
        if (!InBattle)
        {
            // A missing CharacterUI does not block the toggle; only an assigned one with a menu
            // open does.
            if (CharacterUI == null || (CharacterUI != null && !CharacterUI.AMenuIsOpen))
            {
                ToggleMenu();
            }
        }
    }
    public void ToggleMenu()
    {
        if (!MenuObject)
        {
            return;
        }
        SoundController.Instance.PlayEffect(OpenMenuSound, 0.25f);

        MenuObject.SetActive(!MenuObject.activeSelf);
        // Closing the main panel also closes both submenus, so reopening it never shows a submenu
        // left open.
        if (!MenuObject.activeSelf)
        {
            SoundMenuObject.SetActive(false);
            ControlMenuObject.SetActive(false);
        }
    }
    public void ToggleSoundMenu()
    {
        SoundController.Instance.PlayEffect(OpenMenuSound, 0.25f);
        SoundMenuObject.SetActive(!SoundMenuObject.activeSelf);
    }

    public void ReloadSceneCallback(InputAction.CallbackContext context)
    {
        // The reload hotkey does nothing outside development builds, while the ReloadScene button
        // method has no such check.
        if (Debug.isDebugBuild)
        {
            SceneLoader.Instance.ReloadScene();
        }
    }

    public void ReloadScene()
    {
        SoundController.Instance.PlayEffect(ButtonPressSound);
        MenuObject.SetActive(false);
        SceneLoader.Instance.ReloadScene();
    }

    public void ExitGame()
    {
        SoundController.Instance.PlayEffect(ButtonPressSound);
        Application.Quit();
    }
    public void ExitToMenu()
    {
        SessionController.CurrentSession.CompleteSession(false);
        SoundController.Instance.PlayEffect(ButtonPressSound);
        MenuObject.SetActive(false);
        SceneLoader.Instance.LoadLevel(Level.TitleScreen);
    }
    /// <summary>
    /// Unlike ExitToMenu, this ends the session through SessionController.CompleteCurrentSession
    /// and loads the Run level instead of the title screen.
    /// </summary>
    public void ExitRun()
    {
        SessionController.CompleteCurrentSession(false);
        SoundController.Instance.PlayEffect(ButtonPressSound);
        MenuObject.SetActive(false);
        SceneLoader.Instance.LoadLevel(Level.Run);
    }
}
