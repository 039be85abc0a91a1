/*
 * Maps fixed string ids to clips from the sounds and music arrays, then plays a clip by id through
 * SoundController on its music, voice, effect or ambience channel. Setup must run first; until
 * then every Play method finds nothing and returns false.
 */
using System.Collections.Generic;
using UnityEngine;

public class DialogueSounds : MonoBehaviour
{
	public DialogueController DialogueController;

    public Dictionary<string, AudioClip> SoundDict = new Dictionary<string, AudioClip>();
    public AudioClip[] sounds;
    public AudioClip[] music;

	public void Setup()
	{
		FillSoundDictionary();
	}

    private void FillSoundDictionary()
    {
        // Clearing first lets Setup run again without Add throwing on duplicate keys. At least six
        // sounds and two music clips are needed, or the indexing below throws.
        SoundDict.Clear();

        SoundDict.Add("GainLoot",           sounds[1]);
        SoundDict.Add("EncounterCompleted", sounds[0]);
        SoundDict.Add("Occurrence",         sounds[2]);
        SoundDict.Add("Whispers",           sounds[3]);
        SoundDict.Add("Flute",              sounds[4]);
        SoundDict.Add("Gold",               sounds[5]);

        SoundDict.Add("CreepyMusic", music[1]);
    }

    public bool PlayMusic(string id)
    {
        // All four Play methods share one dictionary, so any id can go to any channel; the return
        // value tells the caller whether the id was known.
        bool hasSound = SoundDict.ContainsKey(id);

        if (hasSound)
        {
            SoundController.Instance.PlayMusic(SoundDict[id], 1.5f);
        }

        return hasSound;
    }

    public bool PlayVoice(string id)
    {
        bool hasSound = SoundDict.ContainsKey(id);

        if (hasSound)
        {
            SoundController.Instance.PlayVoiceTrack(SoundDict[id], 1f);
        }

        return hasSound;
    }

    public bool PlaySound(string id)
    {
        bool hasSound = SoundDict.ContainsKey(id);

        if (hasSound)
        {
            SoundController.Instance.PlayEffect(SoundDict[id], 1f);
        }

        return hasSound;
    }

	public bool PlayAmbient(string id)
	{
		bool hasSound = SoundDict.ContainsKey(id);

		if (hasSound)
		{
			SoundController.Instance.PlayAmbience(SoundDict[id], 2f);
		}

		return hasSound;
	}
}
