/*
 * Shows a camp building in the scene, links it to its Building record and highlights it on hover
 * only after it is unlocked. SetupBuilding stores the record and unlocks it at once if the record
 * is already unlocked, and UnlockBuilding can also be called later.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BuildingVisual : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
	public UntamedTactics.Overworld.Domain.GameDesign.Camp.Building Building { get; private set; }
	public string BuildingId;
	/// <summary>
	/// Stays false until UnlockBuilding runs, so locked buildings ignore pointer enter and exit.
	/// </summary>
	private bool interactable = false;
	public GameObject ActiveMarker;
	public GameObject HighlightImage;
	public AudioClip HoverSound;

	public CampController CampController { get; set; }
	public string BuildingName
	{
		get
		{
			return Building.DisplayName;
		}
	}
	public string BuildingDescription
	{
		get
		{
			// The description is read from the building's values under the key "Description".
			return Building.ValueOf<string>("Description");
		}
	}

	public void SetupBuilding(UntamedTactics.Overworld.Domain.GameDesign.Camp.Building building)
	{
		Building = building;
		if (building.Unlocked)
        {
			UnlockBuilding();
		}
	}

	public void UnlockBuilding()
    {
		ActiveMarker.SetActive(true);
		interactable = true;
	}

	private void HoverBuilding()
	{
		HighlightImage.SetActive(true);
	}

	private void UnhoverBuilding()
	{
		HighlightImage.SetActive(false);
	}


	public void OnPointerClick(PointerEventData eventData)
	{
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		if (interactable)
		{
			HoverBuilding();
			// Checked first so the hover highlight still works when no sound controller exists.
			if (SoundController.Instance)
			{
				SoundController.Instance.PlayEffect(HoverSound, 0.1f);
			}
		}
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		if (interactable)
		{
			UnhoverBuilding();
		}
	}
}
