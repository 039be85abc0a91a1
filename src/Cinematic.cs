/*
 * Runs one cinematic sequence. On start it pushes its own volume settings to the sound system,
 * localizes every voice-over card and loads the first video clip. After that it steps through
 * voice-overs, music tracks and video clips one index at a time as outside calls arrive.
 * EndCinematic hands control back to the CinematicsController that spawned it, which must be
 * assigned before it runs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class Cinematic : MonoBehaviour
{
    public List<VoiceOverDataCard> VoiceOvers;
    public List<AudioClip> Music;
    /// <summary>
    /// Index of the next voice-over to play. PlayNarration and PlayNarrationById both advance it,
    /// so mixing the two shares one counter.
    /// </summary>
    private int currentVoiceOver = 0;
    private int currentMusic = 0;

    [Header("Audio Settings")]
    [SerializeField] float musicVolume = 80f;
    [SerializeField] float effectVolume = 85f;
    [SerializeField] float voiceVolume = 90f;
    
    public AudioClip PageTurnSound;

    public bool LoadWorldMap;


	public VideoPlayer VP;
	public List<VideoClip> VideoClips;
	private int currentVideoNr = 0;
	public CinematicsController CinematicsController;

	private void Start()
    {
		SoundController.Instance.optionsData.SetCinematicVolumes(musicVolume, effectVolume, voiceVolume);

		foreach (VoiceOverDataCard voiceOver in VoiceOvers)
        {
            voiceOver.LocalizeDialogues();
        }
	
		if (VideoClips.Count > 0)
		{
			VP.clip = VideoClips[0];
		}
    }

	public void NextVideo()
    {
		// The index keeps advancing past the end, so later calls keep returning early instead of
		// wrapping back to the first clip.
		currentVideoNr++;

		if (currentVideoNr >= VideoClips.Count)
		{
			return;
		}
		VP.clip = VideoClips[currentVideoNr];
    }

    public void PlayNarration()
    {
        if (currentVoiceOver >= VoiceOvers.Count) { return; }
        SoundController.Instance?.PlayVoiceOver(VoiceOvers[currentVoiceOver], 0f);
        currentVoiceOver++;
    }

	public void PlayNarrationById()
	{
		if (currentVoiceOver > VoiceOvers[0].DialogueSounds.Count) { return; }
		SoundController.Instance?.PlayVoiceOverById(VoiceOvers[0], currentVoiceOver, 0f);
		currentVoiceOver++;
	}

	public void PlayMusic()
    {
        if (currentMusic >= Music.Count) { return; }
        SoundController.Instance?.PlayAmbience(Music[currentMusic], 0.25f);
        currentMusic++;
    }

    public void PageTurn()
    {
    }

    public void EndCinematic()
    {
        CinematicsController.LoadPlayerLocation();
    }
}
