/*
 * Buttons that open external pages in the system browser through Application.OpenURL. The object
 * deactivates itself at start in the full version, so the buttons appear only otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Convenience methods that open URLs.
/// </summary>
public class CTA : MonoBehaviour
{
    public SessionController SessionController;

    private void Start()
    {
        // The null check lets the object stay active when no SessionController is assigned.
        if (SessionController && SessionController.IsFullVersion)
        {
            gameObject.SetActive(false);
        }
    }

    public void OpenSteamPage()
    {
        Application.OpenURL("https://store.example/app/0000000/game");
    }

    public void OpenDiscordPage()
    {
        Application.OpenURL("https://chat.example/invite/placeholder");
    }

    public void OpenFeedbackPage()
    {
        Application.OpenURL("https://forms.example/feedback/placeholder");
    }
}
