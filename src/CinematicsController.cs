/*
 * Chooses what to show when the cinematic scene opens, then leaves for the scene that matches the
 * party's state. PlayCinematic runs once from Start and picks the first case that applies: a
 * preset cinematic in debug test mode, the last boss outro flagged by SceneLoader, the active
 * chapter's outro or intro, or a direct jump to LoadPlayerLocation. Each spawned Cinematic gets a
 * reference back to this controller so it can end itself. Update watches for any key, mouse click
 * or gamepad button: the first press shows the start text and the second leaves the scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UntamedTactics.Overworld.Domain.GameDesign;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

public class CinematicsController : MonoBehaviour
{
    public SessionController SessionController;
    public GameDesignDataCard GameDesign;

    /// <summary>
    /// Set on the first detected press; after that, any press leaves the cinematic.
    /// </summary>
    private bool keyPressed;

    public GameObject StartTextObject;

    public bool LoadWorldMap;

    public GameObject CinematicCurrent;

    private ChapterDataCard chapter;

    public bool IsTestingCinematic = false;

    /// <summary>
    /// Read from the session API on each access, so it reflects where the party is at the moment a
    /// scene is chosen.
    /// </summary>
    private PartyLocation PartyLocation => SessionController.API.ActiveParty.Location;


    private void Start()
    {
        PlayCinematic();
    }


    void Update()
    {
        if (CheckInteraction() && !keyPressed)
        {
            keyPressed = true;
            StartTextObject.SetActive(true);
        }
        else if(CheckInteraction() && keyPressed)
        {
			LoadPlayerLocation();
		}
	}

    public void LoadPlayerLocation()
    {
		Debug.Log($"[Cinematic] Loading location: {PartyLocation}");
		// A finished session goes to the Run level, whatever the party's location.
		if (SessionController.CurrentSession.IsComplete)
		{
			SceneLoader.Instance.LoadLevel(Level.Run);
			return;
		}

		switch (PartyLocation)
        {
            case PartyLocation.Camp:
                SceneLoader.Instance.LoadLevel(Level.Camp);
                break;
            case PartyLocation.NavigateMap:
                SceneLoader.Instance.LoadLevel(Level.WorldMap);
                break;
            case PartyLocation.Battle:
                SceneLoader.Instance.LoadLevel(Level.Battle);
                break;
            default:
                SceneLoader.Instance.LoadLevel(Level.Camp);
                break;
        }
    }

    private bool CheckInteraction()
    {
		if ((Keyboard.current != null && Keyboard.current.anyKey.wasPressedThisFrame) || (Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame))
		{
			return true;
		}

		if (Gamepad.current != null)
        {
			// Scans every control on the active gamepad, so any button counts as a press, not just
			// a fixed set.
			for (int i = 0; i < Gamepad.current.allControls.Count; i++)
			{
				InputControl input = Gamepad.current.allControls[i];

				if (input is ButtonControl)
				{
					if (((ButtonControl)input).wasPressedThisFrame)
					{
						return true;
					}
				}
			}
		}

		return false;
	}

    private void PlayCinematic()
    {
		Debug.Log($"[Cinematic] Attempting to play cinematic.");

		if (CinematicCurrent != null)
		{
			// Hides the preset cinematic first, so it stays visible only in the test branch below.
			CinematicCurrent.SetActive(false);
		}

		if (IsTestingCinematic && Debug.isDebugBuild && CinematicCurrent != null)
		{
			CinematicCurrent.SetActive(true);
			CinematicCurrent.GetComponent<Cinematic>().CinematicsController = this;
			return;
		}

		if (SceneLoader.Instance.lastBossDefeated && SceneLoader.Instance.lastBossChapter != null)
		{
			Debug.Log($"[Cinematic] Playing Last Boss outro.");
			CinematicCurrent = Instantiate(SceneLoader.Instance.lastBossChapter.CinematicOutro);
			CinematicCurrent.SetActive(true);
			CinematicCurrent.GetComponent<Cinematic>().CinematicsController = this;
			// Clears both flags so the boss outro plays once and a later visit falls through to
			// the chapter checks.
			SceneLoader.Instance.lastBossDefeated = false;
			SceneLoader.Instance.lastBossChapter = null;
			return;
		}

		Chapter currentChapter = SessionController.API.Campaign.ActiveChapter;

        if (currentChapter == null)
        {
            LoadPlayerLocation();
            return;
        }

		// Looks up the design card by the chapter's name; the outro and intro checks below read
		// its cinematic fields.
		chapter = GameDesign.GetDataCard(currentChapter.Name) as ChapterDataCard;

		if (chapter.CinematicOutro != null)
		{
            // The lastBossDefeated check here only matters when the earlier branch was skipped
            // because lastBossChapter was null.
            if(currentChapter.IsComplete || SceneLoader.Instance.lastBossDefeated)
			{
				SceneLoader.Instance.lastBossDefeated = false;
                Debug.Log($"[Cinematic] Playing outro.");
                CinematicCurrent = Instantiate(chapter.CinematicOutro);
                CinematicCurrent.SetActive(true);
                CinematicCurrent.GetComponent<Cinematic>().CinematicsController = this;
                return;
            }
		}

        if (chapter.CinematicIntro != null && currentChapter.CompletedQuests.Count == 0)
		{
            Debug.Log($"[Cinematic] Playing intro.");
			CinematicCurrent = Instantiate(chapter.CinematicIntro);
			CinematicCurrent.SetActive(true);
			CinematicCurrent.GetComponent<Cinematic>().CinematicsController = this;
			return;
        }

        LoadPlayerLocation();
	}
}
