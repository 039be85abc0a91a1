/*
 * Runs the character screen: a portrait strip for the party and one CharacterDetails panel per
 * hero. OpenCharacterScreen passes the UI and tutorial gates, re-runs Initialize to refresh the
 * party and portraits, loads each hero into the panel of the same index, and shows the screen. It
 * also stops camera movement and, with a controller, binds Cancel to close and links the panels'
 * buttons left and right. CloseCharacterScreen undoes this: it resets the tooltip, restores camera
 * movement, hides the screen and removes the Cancel binding.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;
using System.Linq;
using Nest.Core.Domain.Data;

public class CharacterScreen : MonoBehaviour
{
	/// <summary>
	/// When true, the portrait panel is hidden outside the open screen; otherwise it stays visible.
	/// </summary>
	public bool InBattle;
	public SessionController SessionController;
	public UTVisualizer UTVisualizer;
	public GameObject CharacterScreenObject;
	public FirstSelectedUIComponent firstSelected;
	public Tooltip Tooltip;
	public AudioClip SoundOpen;

	[Header("Portraits")]
	public GameObject[] PortraitObjects;
	public GameObject PortraitPanel;
	public GameObject[] PortraitBackgrounds;
	public Image[] Portraits;
	/// <summary>
	/// Set only when Initialize finds both a session and a party; portraits and opening read it
	/// from here.
	/// </summary>
	private UntamedTactics.Overworld.Domain.SaveState.Party party;

	/// <summary>
	/// Panel i shows party.Heroes[i], so there must be at least as many panels as heroes.
	/// </summary>
	public CharacterDetails[] CharacterDetails;

	/// <summary>
	/// With no session or party, the screen and portrait panel are hidden and party keeps its old
	/// value. Otherwise the portraits are rebuilt, the screen is hidden and the portrait panel
	/// shows only outside battle.
	/// </summary>
	public void Initialize()
	{
		if (SessionController.CurrentSession == null || SessionController.CurrentSession.Party == null)
		{
			if (CharacterScreenObject)
			{
				CharacterScreenObject.SetActive(false);
			}
			if (PortraitPanel)
			{
				PortraitPanel.SetActive(false);
			}
			return;
		}
		party = SessionController.CurrentSession.Party;
		SetupCharacterPortraits();
		if (CharacterScreenObject)
		{
			CharacterScreenObject.SetActive(false);
		}

		if (PortraitPanel)
		{
			PortraitPanel.SetActive(!InBattle);
		}

	}

	/// <summary>
	/// Cancel closes the screen. RemoveControllerKeys takes it off again through
	/// RemoveControlerSuport when the screen closes.
	/// </summary>
	public IEnumerator BindControllerKeys()
	{
		PersistentInputManager.s_playerInput.actions["Cancel"].performed += CloseCharacterScreenCallback;

		yield return null;
	}

	private void RemoveControlerSuport()
	{
		PersistentInputManager.RemoveFromActionMap(null, RemoveControllerKeys());
	}

	public IEnumerator RemoveControllerKeys()
	{
		PersistentInputManager.s_playerInput.actions["Cancel"].performed -= CloseCharacterScreenCallback;

		yield return null;
	}

	/// <summary>
	/// True only sets the portrait panel's visibility and leaves the screen object as it is. False
	/// also hides the screen.
	/// </summary>
	public void ToggleCharacterScreen(bool status)
	{
		if (status)
		{
			PortraitPanel.SetActive(!InBattle);
		}
		else
		{
			if (CharacterScreenObject)
			{
				CharacterScreenObject.SetActive(false);
			}
			if (PortraitPanel)
			{
				PortraitPanel.SetActive(!InBattle);
			}
		}
	}

	/// <summary>
	/// Hides every portrait object, then shows one per hero in party order. The hero kit's circle
	/// portrait is used when there is one; otherwise the data card's is used.
	/// </summary>
	void SetupCharacterPortraits()
	{
		if ((PortraitObjects == null))
		{
			return;
		}
		PortraitObjects.ToList()
		.ForEach(x =>
		{
			if (x)
			{
				x.SetActive(false);
			}
		});
		var heroids = party.Heroes.Select(h => h.Name).ToList();
		for (var i = 0; i < heroids.Count; i++)
		{
			// Hero names look up cards through the session controller; a card that is not a
			// HeroDataCard gives null.
			var datacard = SessionController.GetDataCard(heroids[i]) as HeroDataCard;
			if ((SessionController.CurrentSession != null))
			{
				// The hero kit's circle portrait wins over the data card's; First() throws if the
				// hero is not found, and a kit that is not found falls back to the data card's.
				var dat = SessionController.CurrentSession.Party.Heroes.Where(x => x.Name == datacard.Name).First();
				var portrait = datacard.HeroKits.Where(x => x.Name == dat.HeroKit).FirstOrDefault();
				if (portrait != null && portrait.PortraitCircle != null)
				{
					Portraits[i].sprite = portrait.PortraitCircle;
				}
				else
				{
					Portraits[i].sprite = datacard.PortraitCircle;
				}
			}
			else
			{
				Portraits[i].sprite = datacard.PortraitCircle;
			}
			if (PortraitObjects[i])
			{
				PortraitObjects[i].SetActive(true);
			}
		}
	}

	/// <summary>
	/// Returns early with no screen object, or when another UI is open while this screen is closed,
	/// or before the tutorial is done. An already open screen passes the UI check and is reloaded.
	/// </summary>
	public void OpenCharacterScreen()
	{
		if (CharacterScreenObject == null)
		{
			return;
		}
		if (!CharacterScreenObject.activeInHierarchy && InputControllerManager.AnyUIopen())
		{
			return;
		}
		if (!InputControllerManager.TutorialCompleted())
		{
			return;
		}


		// Initialize refreshes the party and portraits but also hides the screen object, which is
		// shown again below once the panels are filled.
		Initialize();
		if (PortraitPanel)
		{
			PortraitPanel.SetActive(true);
		}

		for (var i = 0; i < party.Heroes.Count; i++)
		{
			CharacterDetails[i].LoadCharacterInformation(party.Heroes[i]);
		}

		if (CharacterScreenObject)
		{
			CharacterScreenObject.SetActive(true);
		}
		// Closing plays the same clip.
		SoundController.Instance.PlayEffect(SoundOpen, 0.25f);
		UTVisualizer?.ToggleCameraMovement(false);

		if (SessionController.UsesController)
		{
			PersistentInputManager.AddToActionMap(null, BindControllerKeys());
		}

		// Runs after the panels are loaded. Each panel's load rebuilt its up and down links with
		// fresh Navigation structs, and this then adds left and right links on top.
		if (SessionController.UsesController)
		{
			SetupHorizontalNavigation();
		}
	}

	/// <summary>
	/// Ignores Cancel while the screen is not active in the hierarchy.
	/// </summary>
	public void CloseCharacterScreenCallback(InputAction.CallbackContext context)
	{
		if (CharacterScreenObject.activeInHierarchy)
		{
			CloseCharacterScreen();
		}
	}

	public void CloseCharacterScreen()
	{
		if (Tooltip)
		{
			Tooltip.ResetTooltip();
		}
		UTVisualizer?.ToggleCameraMovement(true);

		// The tooltip reset and camera re-enable run even when the screen is already closed. The
		// sound, hiding and unbinding only run when it is open or the object is missing.
		if (CharacterScreenObject && CharacterScreenObject.activeSelf == false) return;

		SoundController.Instance.PlayEffect(SoundOpen, 0.25f);

		if (CharacterScreenObject)
		{
			CharacterScreenObject.SetActive(false);
		}

		// In battle the portrait panel hides with the screen; outside battle it stays visible.
		if (InBattle && PortraitPanel)
		{
			PortraitPanel.SetActive(false);
		}

		if (SessionController.UsesController)
		{
			RemoveControlerSuport();
		}

	}

	public void ToggleCharacterScreenCallback(InputAction.CallbackContext context)
	{
		ToggleCharacterScreen();
	}

	/// <summary>
	/// A missing screen object counts as closed, so opening is tried and returns at its first
	/// check.
	/// </summary>
	public void ToggleCharacterScreen()
	{
		if (CharacterScreenObject && CharacterScreenObject.activeSelf)
		{
			CloseCharacterScreen();
		}
		else
		{
			OpenCharacterScreen();
		}
	}

	/// <summary>
	/// True takes the Cancel binding off so Cancel no longer closes this screen; false puts it
	/// back.
	/// </summary>
	public void TogglePartlyCardsScreen(bool ScreenSetToActive)
	{
		if (ScreenSetToActive)
		{
			PersistentInputManager.RemoveFromActionMap(null, RemoveControllerKeys());
		}
		else
		{
			PersistentInputManager.AddToActionMap(null, BindControllerKeys());
		}
	}

	/// <summary>
	/// Links panel c's buttons to panels c-1 and c+1 at the same index. This only happens when that
	/// neighbour slot exists and is unlocked, and locked slots in panel c are skipped. Parley
	/// buttons chain across panels without wrapping, unlike the vertical loop. Navigation is a
	/// struct, so each one is copied, edited and assigned back for the change to take effect. If
	/// ability 4 is locked in panel 0, panel 1's ability 4 gets no left link and keeps its earlier
	/// one.
	/// </summary>
	void SetupHorizontalNavigation()
	{
		for (int c = 0; c < CharacterDetails.Length; c++)
		{
			var buttonnav = CharacterDetails[c].Parleybutton.navigation;

			if (c > 0)
			{
				buttonnav.selectOnLeft = CharacterDetails[c - 1].Parleybutton;
			}

			if (c < CharacterDetails.Count() - 1)
			{
				buttonnav.selectOnRight = CharacterDetails[c+1].Parleybutton;
			}

			CharacterDetails[c].Parleybutton.navigation = buttonnav;

			for (int i = 0; i < CharacterDetails[c].Abilities.Length; i++)
			{
				if (CharacterDetails[c].Abilities[i].isLocked)
				{
					continue;
				}

				var nav = CharacterDetails[c].Abilities[i].button.navigation;

				if (c > 0)
				{
					if (i < CharacterDetails[c - 1].Abilities.Length
						&& CharacterDetails[c - 1].Abilities[i].isLocked == false)
					{
						nav.selectOnLeft = CharacterDetails[c - 1].Abilities[i].button;
					}
				}

				if (c < CharacterDetails.Count() - 1)
				{
					if (i < CharacterDetails[c + 1].Abilities.Length
						&& CharacterDetails[c + 1].Abilities[i].isLocked == false)
					{
						nav.selectOnRight = CharacterDetails[c + 1].Abilities[i].button;
					}
				}

				CharacterDetails[c].Abilities[i].button.navigation = nav;
			}


			// Runes, reactions and item slots below follow the same neighbour rule as abilities.
			for (int i = 0; i < CharacterDetails[c].Runes.Length; i++)
			{
				if (CharacterDetails[c].Runes[i].isLocked)
				{
					continue;
				}

				var nav = CharacterDetails[c].Runes[i].button.navigation;

				if (c > 0)
				{
					if (i < CharacterDetails[c - 1].Runes.Length
						&& CharacterDetails[c - 1].Runes[i].isLocked == false)
					{
						nav.selectOnLeft = CharacterDetails[c - 1].Runes[i].button;
					}
				}

				if (c < CharacterDetails.Count() - 1)
				{
					if (i < CharacterDetails[c + 1].Runes.Length
						&& CharacterDetails[c + 1].Runes[i].isLocked == false)
					{
						nav.selectOnRight = CharacterDetails[c + 1].Runes[i].button;
					}
				}

				CharacterDetails[c].Runes[i].button.navigation = nav;
			}


			for (int i = 0; i < CharacterDetails[c].Reaction.Length; i++)
			{
				if (CharacterDetails[c].Reaction[i].isLocked)
				{
					continue;
				}

				var nav = CharacterDetails[c].Reaction[i].button.navigation;

				if (c > 0)
				{
					if (i < CharacterDetails[c - 1].Reaction.Length
						&& CharacterDetails[c - 1].Reaction[i].isLocked == false)
					{
						nav.selectOnLeft = CharacterDetails[c - 1].Reaction[i].button;
					}
				}

				if (c < CharacterDetails.Count() - 1)
				{
					if (i < CharacterDetails[c + 1].Reaction.Length
						&& CharacterDetails[c + 1].Reaction[i].isLocked == false)
					{
						nav.selectOnRight = CharacterDetails[c + 1].Reaction[i].button;
					}
				}

				CharacterDetails[c].Reaction[i].button.navigation = nav;
			}

			for (int i = 0; i < CharacterDetails[c].AbilitiesItems.Length; i++)
			{
				if (CharacterDetails[c].AbilitiesItems[i].isLocked)
				{
					continue;
				}

				var nav = CharacterDetails[c].AbilitiesItems[i].button.navigation;

				if (c > 0)
				{
					if (i < CharacterDetails[c - 1].AbilitiesItems.Length
						&& CharacterDetails[c - 1].AbilitiesItems[i].isLocked == false)
					{
						nav.selectOnLeft = CharacterDetails[c - 1].AbilitiesItems[i].button;
					}
				}

				if (c < CharacterDetails.Count() - 1)
				{
					if (i < CharacterDetails[c + 1].AbilitiesItems.Length
						&& CharacterDetails[c + 1].AbilitiesItems[i].isLocked == false)
					{
						nav.selectOnRight = CharacterDetails[c + 1].AbilitiesItems[i].button;
					}
				}

				CharacterDetails[c].AbilitiesItems[i].button.navigation = nav;
			}
		}
	}


}
