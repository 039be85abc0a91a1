/*
 * Decides whether to play a random narration line and which voice-over categories to draw it from.
 * The PlayNarrationFor coroutines build a category list from the encounter, quest, region or boss,
 * then hand it to PlayNarration. PlayNarration skips when voice is already playing, rolls a chance
 * through CalculateNarrationChance, asks the VoiceOverController for a matching card and waits out
 * its length. The roll keeps two pieces of state across calls: a chance that grows after each
 * miss, and a count of narrations played, capped per screen until ResetNarrationAmount is called.
 */
using Nest.Core.Domain.Data;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Quests;
using UntamedTactics.Overworld.Domain.GameDesign.Region;
using UntamedTactics.Overworld.Domain.GameDesign.WorldSetup;

public class NarrationController : MonoBehaviour
{
    public GameDesignDataCard GameDesign;
    public SoundController SoundController;

    private Coroutine narrationRoutine;

    // limit total amount of narrations shown per screen: chance of narration is capped, to prevent excessive narration.
    public int NarrationAmountPerScreenMax;
    /// <summary>
    /// Counts narrations since the last ResetNarrationAmount. Forced plays count too, so they use
    /// up the capped budget.
    /// </summary>
    private int NarrationAmountTotal;

    // stepped increase in narration chance per interaction: as you repeatedly interact, you become more likely to trigger narration.
    private float narrationChance;
    public float narrationChanceBase; // the starting chance
    public float narrationChanceIncrease; // the stepped increment in chance for narration per failed roll

    void Start()
    {
        narrationChance = narrationChanceBase;
		ResetNarrationChance();
	}

    public void ResetNarrationChance()
    {
        narrationChance = narrationChanceBase;
    }

	public void ResetNarrationAmount()
	{
		NarrationAmountTotal = 0;
	}

	private bool CalculateNarrationChance(float chanceModifier)
    {
        // a chance modifier of 1 or more always plays narration, regardless of the per screen cap
        if (chanceModifier >= 1f)
        {
            // Resets the growing chance just as a successful roll does, so a forced play also
            // starts the next streak from the base value.
            narrationChance = narrationChanceBase;
            NarrationAmountTotal++;
            return true;
        }

        // otherwise, do a lottery chance for a narration, but this lottery is capped per screen:
        if (NarrationAmountTotal >= NarrationAmountPerScreenMax)
        {
            return false;
        }

        // Example: base 0.1, increase 0.05, modifier 0. After two misses the chance is 0.2, so a
        // roll of 0.15 succeeds and the chance drops back to 0.1.
        if (Random.Range(0f, 1f) <= (narrationChance + chanceModifier))
        {
            narrationChance = narrationChanceBase;
            NarrationAmountTotal++;
            return true;
        }
        else
        {
            // Only a failed roll raises the chance. Hitting the cap returns before this point, so
            // capped calls leave the chance unchanged.
            narrationChance += narrationChanceIncrease;
            return false;
        }
    }

    public IEnumerator PlayNarrationForBoss(string regionDisplayName)
    {
		List<VoiceOverCategory> vo = new List<VoiceOverCategory>();
		// Chapter_05 lines are always candidates. A known region adds its own chapter category,
		// and any other name leaves only Chapter_05.
		vo.Add(VoiceOverCategory.Chapter_05);

		switch (regionDisplayName)
        {
			case "Stranglevine Ridge":
				vo.Add(VoiceOverCategory.Chapter_06);
				break;

			case "Shattered Coast":
				vo.Add(VoiceOverCategory.Chapter_08);
				break;

			case "Murkfall":
				vo.Add(VoiceOverCategory.Chapter_07);
				break;

			case "New Gizmodan":
				vo.Add(VoiceOverCategory.Chapter_09);
				break;
		}


		// A modifier of 1 forces the play past the per-screen cap. It can still be skipped when
		// voice is already playing or no card is available.
		yield return StartCoroutine(PlayNarration(vo, 1f));
    }

	public IEnumerator PlayNarrationForEvent(Encounter encounter, float chanceModifier = 0f)
    {
        if (encounter == null) { yield break; }

        List<VoiceOverCategory> vo = new List<VoiceOverCategory>();
		// Non-event encounters leave the list empty, so PlayNarration returns at once without
		// rolling or changing the chance.
		if (encounter is EventEncounter)
        {
			vo.Add(VoiceOverCategory.Events);
			
            // Region names not listed add nothing, so only the generic Events category remains.
            switch (SoundController.SessionController.CurrentRegion.DisplayName)
			{
				case "Stranglevine Ridge":
					vo.Add(VoiceOverCategory.Events_General_Stranglevine);
					break;

				case "Shattered Coast":
					vo.Add(VoiceOverCategory.Events_General_Shattered);
					break;

				case "Murkfall":
					vo.Add(VoiceOverCategory.Events_General_Murkfall);
					break;

				case "New Gizmodan":
					vo.Add(VoiceOverCategory.Events_General_NewGiz);
					break;
			}
		}
		yield return StartCoroutine(PlayNarration(vo, chanceModifier));
    }

	public IEnumerator PlayNarrationForQuestEvent(Quest quest, float chanceModifier = 0f)
	{
		if (quest == null) { yield break; }

		List<VoiceOverCategory> vo = new List<VoiceOverCategory>();
		// Resolves the quest's encounter through its design card to see whether it is an event;
		// the rest mirrors PlayNarrationForEvent.
		if (GameDesign.GetDataCard(quest.EncounterName).DataObject is EventEncounter)
		{
			vo.Add(VoiceOverCategory.Events);

			switch (SoundController.SessionController.CurrentRegion.DisplayName)
			{
				case "Stranglevine Ridge":
					vo.Add(VoiceOverCategory.Events_General_Stranglevine);
					break;

				case "Shattered Coast":
					vo.Add(VoiceOverCategory.Events_General_Shattered);
					break;

				case "Murkfall":
					vo.Add(VoiceOverCategory.Events_General_Murkfall);
					break;

				case "New Gizmodan":
					vo.Add(VoiceOverCategory.Events_General_NewGiz);
					break;
			}
		}
		yield return StartCoroutine(PlayNarration(vo, chanceModifier));
	}

	public IEnumerator PlayNarrationForBattleEncounter(BattleEncounter encounter, float chanceModifier = 0f)
	{
		if (encounter == null) { yield break; }

        List<VoiceOverCategory> vo = new List<VoiceOverCategory>();
        vo.Add(VoiceOverCategory.Battle);

		// Reward categories are added only when the current region encounter has a reward. Each
		// reward type then adds a more specific category on top of Battle_Reward.
		if (SoundController.SessionController.API.CurrentRegionEncounter != null && SoundController.SessionController.API.CurrentRegionEncounter.Reward != null)
        {
            vo.Add(VoiceOverCategory.Battle_Reward);
            switch (SoundController.SessionController.API.CurrentRegionEncounter.Reward.Type)
            {
				case EncounterReward.EncounterRewardType.Item:
					vo.Add(VoiceOverCategory.Battle_Reward_Item);
					break;

				case EncounterReward.EncounterRewardType.Heroes:
					vo.Add(VoiceOverCategory.Battle_Reward_Heroes);
					break;

				case EncounterReward.EncounterRewardType.Gold:
					vo.Add(VoiceOverCategory.Battle_Reward_Gold);
					break;

				case EncounterReward.EncounterRewardType.Tome:
					vo.Add(VoiceOverCategory.Battle_Reward_Tome);
					break;

				case EncounterReward.EncounterRewardType.Artefact:
					vo.Add(VoiceOverCategory.Battle_Reward_Artefact);
					break;
			}
        }

		switch (encounter.WinCondition)
		{
			case WinCondition.Default:
				vo.Add(VoiceOverCategory.Battle_Condition_Default);
				break;

			case WinCondition.Survive:
			// Mercy shares the Survive lines, and Adjacent shares the AtLocation lines.
			case WinCondition.Mercy:
				vo.Add(VoiceOverCategory.Battle_Condition_Survive);
				break;

			case WinCondition.AtLocation:
			case WinCondition.Adjacent:
				vo.Add(VoiceOverCategory.Battle_Condition_AtLocation);
				break;

			case WinCondition.Rescue:
				vo.Add(VoiceOverCategory.Battle_Condition_Rescue);
				break;

			case WinCondition.Treasure:
				vo.Add(VoiceOverCategory.Battle_Condition_Treasure);
				break;
		}
        if (SoundController.SessionController.CurrentRegion != null)
        {
			switch (SoundController.SessionController.CurrentRegion.DisplayName)
			{
				case "Stranglevine Ridge":
					// Interior maps pick the interior variant of the region's general battle
					// category.
					if (encounter.Map.IsInterior)
					{
						vo.Add(VoiceOverCategory.Battle_General_Stranglevine_Interior);
					}
					else
					{
						vo.Add(VoiceOverCategory.Battle_General_Stranglevine);
					}
					break;

				case "Shattered Coast":
					if (encounter.Map.IsInterior)
					{ 
						vo.Add(VoiceOverCategory.Battle_General_Shattered_Interior);
					}
					else
					{
						vo.Add(VoiceOverCategory.Battle_General_Shattered);
					}
					break;

				case "Murkfall":
					if (encounter.Map.IsInterior)
					{ 
						vo.Add(VoiceOverCategory.Battle_General_Murkfall_Interior);
					}
					else
					{
						vo.Add(VoiceOverCategory.Battle_General_Murkfall);
					}
					break;

				case "New Gizmodan":
					if (encounter.Map.IsInterior)
					{ 
						vo.Add(VoiceOverCategory.Battle_General_NewGiz);
					}
					else
					{
						vo.Add(VoiceOverCategory.Battle_General_NewGiz);
					}
					break;
			}
		}

		yield return StartCoroutine(PlayNarration(vo, chanceModifier));
	}


	public IEnumerator PlayNarration(VoiceOverCategory cat, float chanceModifier = 0f)
    {
        // Wraps the single category in a list so every play goes through the list overload and its
        // chance roll.
        yield return StartCoroutine(PlayNarration(new List<VoiceOverCategory> { cat }, chanceModifier));
    }

    // choose a random voice over from any of the categories:
    public IEnumerator PlayNarration(List<VoiceOverCategory> categories, float chanceModifier = 0f)
    {
        // if there's no categories we can't play anything:
        if (categories.Count < 1) { yield break; }

        // if we're currently playing voice over, don't play anything else.
        if (SoundController.AudioSourceVoice.isPlaying) { yield break; }

        // roll the dice to see if we get narration:
        if (!CalculateNarrationChance(chanceModifier)) { yield break; }

        // check that a voice over is available for the given categories:
        if (!SoundController.VoiceOverController.CanGetVoiceOver(categories)) { yield break; }

        // go ahead and play it:
        SoundController.StopVoiceOver(false);
        // The card is drawn only after CanGetVoiceOver has confirmed that one exists for these
        // categories.
        VoiceOverDataCard vodc = SoundController.VoiceOverController.GetVoiceOverDataCard(categories);
        SoundController.PlayVoiceOver(vodc, 0f);

        // wait for the length of this narration:
        yield return new WaitForSeconds(vodc.GetRandomVoiceClip().Audio.length + 0.5f);
    }
}
