/*
 * Handles the crash screen. It shows the panel and hides the echoes award object. It can reload
 * the battle, or complete the current session with false and load the run level.
 */
using UnityEngine;

public class CrashHandler : MonoBehaviour
{
    public SessionController SessionController;

    public GameObject EchoesAward;
    public GameObject CrashUI;

    public void Show()
    {
        CrashUI.SetActive(true);
    }

    public void AwardEchoes()
    {
        EchoesAward.SetActive(false);
    }

    public void RestartBattle()
    {
        SceneLoader.Instance.LoadBattle();
    }

    public void ExitToMenu()
    {
        // The session is completed before the scene load is requested.
        SessionController.CompleteCurrentSession(false);
        SceneLoader.Instance.LoadLevel(Level.Run);
    }
}
