/*
 * Plays the game's audio through five AudioSources: music and ambience that crossfade, voice lines
 * shown with their dialogue text, and one-shot effects. Only the first instance registers itself
 * and survives scene loads; any later copy destroys its GameObject in Awake. Music and ambient
 * starts run as coroutines that fade the old clip out, swap the clip and fade back in. Stop
 * requests for those two sources are stored per source in stopRoutines, so that a later start can
 * cancel a stop that is still pending. Voice-over requests wait for a delay, pick a clip from a
 * data card, play it and pass its text and length to NarratorDialogue.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pairs a voice audio clip with its text; PlayNarration(category) plays Audio, uses its length and
/// shows Text.
/// </summary>
public struct VoiceClip
{
    public AudioClip Audio;
    public string Text;

    public VoiceClip(AudioClip audio, string text)
    {
        Audio = audio;
        Text = text;
    }
}

public class SoundController : MonoBehaviour
{
    public AudioClip[] MusicTracks;
    public AudioSource AudioSourceMusic;
    public AudioClip[] AmbientTracks;
    public AudioSource AudioSourceAmbient;
    public AudioSource AudioSourceVoice;

    public AudioClip[] SoundEffects;
    public AudioSource AudioSourceEffects;
    public AudioSource AudioSourceAbilitySounds;


    /// <summary>
    /// Index into MusicTracks of the last track requested by index or at random;
    /// PlayMusic(AudioClip) leaves it unchanged.
    /// </summary>
    private int currentSong;

    /// <summary>
    /// Holds the StopTrack coroutine that StopMusic or StopAmbient started for each source, so
    /// CancelStop can halt it. Without this, a fade-out still running would pull the volume down
    /// under a newly started track and then stop it.
    /// </summary>
    private readonly Dictionary<AudioSource, Coroutine> stopRoutines = new Dictionary<AudioSource, Coroutine>();

    #region Dialogue

    public VoiceOverControllerDataCard VoiceOverController;
    public NarratorDialogue NarratorDialogue;
    public NarrationController NarrationController;

    #endregion

    public OptionsData optionsData;
    public SessionController SessionController;

    #region Standard Sounds

    [Header("Standard Sounds")]
    public AudioClip PressButtonSound;

    #endregion

    #region MonoBehaviour Functions

    /// <summary>
    /// Mutes only on a real loss of focus and unmutes only on a real regain, so repeated focus
    /// events with the same value change nothing.
    /// </summary>
    private bool isPaused = false;
    
    private void OnApplicationFocus(bool hasFocus)
    {
        if (!hasFocus && !isPaused) {
            isPaused = true;
            AudioSourceMusic.mute = true;
            AudioSourceAmbient.mute = true;
            AudioSourceVoice.mute = true;
            AudioSourceEffects.mute = true;
            AudioSourceAbilitySounds.mute = true;
        }
        if (hasFocus && isPaused) {
            isPaused = false;
            AudioSourceMusic.mute = false;
            AudioSourceAmbient.mute = false;
            AudioSourceVoice.mute = false;
            AudioSourceEffects.mute = false;
            AudioSourceAbilitySounds.mute = false;
        }
    }
    
    public static SoundController Instance { get; private set; }

    /// <summary>
    /// A duplicate returns before localising or registering, so the localisation below runs only on
    /// the kept instance.
    /// </summary>
    private void Awake()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;

        VoiceOverController.LocaliseAllVoiceOverCards();

        DontDestroyOnLoad(gameObject);
    }

    #endregion

    #region Extra

    /// <summary>
    /// Music, ambience and voice each fade out over one second in their own coroutines; the
    /// dialogue close sequence is given 0.5.
    /// </summary>
    public void StopAllSounds()
    {
        StopMusic();
        StopAmbient();
        StopVoiceOver();
        StartCoroutine(NarratorDialogue.CloseDialogueSequence(0.5f));
    }

    #endregion

    #region Music

    /// <summary>
    /// The int is an index into MusicTracks; an out-of-range value throws before any coroutine
    /// starts.
    /// </summary>
    public void PlayMusic(int audioClip, float fadeDuration = 1.5f)
    {
        currentSong = audioClip;
        StartCoroutine(StartMusicTrack(MusicTracks[currentSong], fadeDuration));
    }

    public void PlayMusic(float fadeDuration = 1.5f)
    {
        currentSong = 0;
        StartCoroutine(StartMusicTrack(MusicTracks[currentSong], fadeDuration));
    }

    public void PlayMusic(AudioClip audioClip, float fadeDuration = 1.5f)
    {
        StartCoroutine(StartMusicTrack(audioClip, fadeDuration));
    }

    /// <summary>
    /// The integer overload of Random.Range excludes the upper bound, so any index from 0 to Length
    /// - 1 can come up.
    /// </summary>
    public void PlayRandomMusic(float fadeDuration = 1.5f)
    {
        currentSong = Random.Range(0, MusicTracks.Length);
        StartCoroutine(StartMusicTrack(MusicTracks[currentSong], fadeDuration));
    }

    /// <summary>
    /// Each phase takes half of fadeDuration. With the default 1.5, a different playing track fades
    /// to 0 over 0.75 s, and the new clip starts at that silent volume and rises to 1 over 0.75 s.
    /// If nothing is playing, the clip starts at the source's current volume.
    /// </summary>
    private IEnumerator StartMusicTrack(AudioClip audioClip, float fadeDuration)
    {
        // Cancelling first keeps a pending StopTrack from fading out or stopping the clip this
        // routine is about to play.
        CancelStop(AudioSourceMusic);
        // A request for the clip that is already playing only restores full volume, so the track
        // neither restarts nor dips.
        if (AudioSourceMusic.isPlaying && audioClip == AudioSourceMusic.clip)
        {
            yield return StartFade(AudioSourceMusic, fadeDuration / 2f, 1f);
            yield break;
        }

        if (AudioSourceMusic.isPlaying)
        {
            yield return StartFade(AudioSourceMusic, fadeDuration / 2f, 0f);
        }
        AudioSourceMusic.clip = audioClip;
        AudioSourceMusic.Play();

        yield return StartFade(AudioSourceMusic, fadeDuration / 2f, 1f);
    }

    /// <summary>
    /// The coroutine is stored so that a later PlayMusic can halt it through CancelStop.
    /// </summary>
    public void StopMusic(bool fade = true)
    {
        stopRoutines[AudioSourceMusic] = StartCoroutine(StopTrack(AudioSourceMusic, fade));
    }

    public void PauseMusic(bool fade = true)
    {
        StartCoroutine(PauseTrack(AudioSourceMusic, fade));
    }
    #endregion

    #region Ambience
    public void PlayAmbience(AudioClip audioClip, float fadeDuration = 2f)
    {
        StartCoroutine(StartAmbientTrack(audioClip, fadeDuration));
    }

    public void PlayAmbient(int nr, float fadeDuration = 2f)
    {
        StartCoroutine(StartAmbientTrack(AmbientTracks[nr], fadeDuration));
    }

    /// <summary>
    /// Runs the same sequence as StartMusicTrack; the default of 2 gives one second of fade out and
    /// one second of fade in.
    /// </summary>
    private IEnumerator StartAmbientTrack(AudioClip audioClip, float fadeDuration)
    {
        CancelStop(AudioSourceAmbient);
        if (AudioSourceAmbient.isPlaying && audioClip == AudioSourceAmbient.clip)
        {
            yield return StartFade(AudioSourceAmbient, fadeDuration / 2f, 1f);
            yield break;
        }
        
        if (AudioSourceAmbient.isPlaying)
        {
            yield return StartFade(AudioSourceAmbient, fadeDuration / 2f, 0f);
        }
        
        AudioSourceAmbient.clip = audioClip;
        AudioSourceAmbient.Play();

        yield return StartFade(AudioSourceAmbient, fadeDuration / 2f, 1f);
    }

    public void StopAmbient(bool fade = true)
    {
        stopRoutines[AudioSourceAmbient] = StartCoroutine(StopTrack(AudioSourceAmbient, fade));
    }

    public void PauseAmbient(bool fade = true)
    {
        StartCoroutine(PauseTrack(AudioSourceAmbient, fade));
    }
    #endregion

    #region Voice Over

    /// <summary>
    /// Voice switches at once without a fade. A request for the clip already playing is ignored, so
    /// the line does not restart. Volume is set before Play so the new clip starts at that level.
    /// </summary>
    public void PlayVoiceTrack(AudioClip audioClip, float volume = 1f)
    {
        if (AudioSourceVoice.isPlaying && audioClip == AudioSourceVoice.clip)
        {
            return;
        }
        AudioSourceVoice.Stop();
        AudioSourceVoice.volume = volume;
        AudioSourceVoice.clip = audioClip;
        AudioSourceVoice.Play();
    }

    public void PlayVoiceOver(VoiceOverCategory category, float timer = 0f)
    {
        if (NarratorDialogue == null) {
            Debug.LogWarning("No Narrator Dialogue object found");
            return;
        }

        StartCoroutine(PlayNarration(category, timer));
    }

    /// <summary>
    /// The delay comes before the availability check, so the card's state when the delay ends
    /// decides whether anything plays.
    /// </summary>
    private IEnumerator PlayNarration(VoiceOverCategory category, float timer)
    {
        yield return new WaitForSeconds(timer);
        if (!VoiceOverController.CanGetVoiceOver(category)) yield break;
        VoiceClip voiceClip = VoiceOverController.GetVoiceOver(category);
        PlayVoiceTrack(voiceClip.Audio);
        NarratorDialogue.ShowVoiceDialogue(voiceClip.Text, voiceClip.Audio.length);
    }
    
    public void PlayVoiceOver(VoiceOverDataCard voiceover, float timer = 0f)
    {
        if (NarratorDialogue == null) {
            Debug.LogWarning("No Narrator Dialogue object found");
            return;
        }
        
        if (voiceover == null) return;

        StartCoroutine(PlayNarration(voiceover, timer));
    }

    /// <summary>
    /// Localises the card, then exits if it has no sounds. The same random index i selects both the
    /// sound and its text, so they always match. This one is public and can be yielded on directly,
    /// but it lacks the null checks that PlayVoiceOver makes.
    /// </summary>
    public IEnumerator PlayNarration(VoiceOverDataCard voiceover, float timer = 0f)
    {
        voiceover.LocalizeDialogues();
        
        if (voiceover.DialogueSounds == null || voiceover.DialogueSounds.Count < 1) yield break;
        yield return new WaitForSeconds(timer);
        int i = Random.Range(0, voiceover.DialogueSounds.Count);
        PlayVoiceTrack(voiceover.DialogueSounds[i]);
        NarratorDialogue.ShowVoiceDialogue(voiceover.GetDialogueText(i), voiceover.DialogueSounds[i].length);
    }
    
    public void PlayVoiceOverById(VoiceOverDataCard voiceover, int id, float timer = 0f)
    {
        if (NarratorDialogue == null) {
            Debug.LogWarning("No Narrator Dialogue object found");
            return;
        }
        
        if (voiceover == null) return;

        StartCoroutine(PlayNarrationById(voiceover, id, timer));
    }

    /// <summary>
    /// Unlike PlayNarration(category), the checks run before the delay. With three sounds, id 3
    /// makes id greater than Count - 1, so the routine exits.
    /// </summary>
    private IEnumerator PlayNarrationById(VoiceOverDataCard voiceover, int id, float timer)
    {
        if (voiceover.DialogueSounds == null || voiceover.DialogueSounds.Count < 1 
            || id > voiceover.DialogueSounds.Count - 1) yield break;
        yield return new WaitForSeconds(timer);
        PlayVoiceTrack(voiceover.DialogueSounds[id]);
        NarratorDialogue.ShowVoiceDialogue(voiceover.GetDialogueText(id), voiceover.DialogueSounds[id].length);
    }

    /// <summary>
    /// The voice fades over one second, but the dialogue closes at once.
    /// </summary>
    public void StopVoiceOver(bool fade = true)
    {
        StartCoroutine(StopTrack(AudioSourceVoice, fade));
        NarratorDialogue.CloseDialogue();
    }
    #endregion

    #region Sound Effects
    /// <summary>
    /// PlayOneShot lets effects overlap on one source without replacing its clip; volume scales
    /// only this shot.
    /// </summary>
    public void PlayEffect(AudioClip audioClip, float volume = 1f)
    {
        AudioSourceEffects.PlayOneShot(audioClip, volume);
    }

    public void PlayEffect(int soundEffect, float volume = 1f)
    {
        AudioSourceEffects.PlayOneShot(SoundEffects[soundEffect], volume);
    }

    public void PlayAbilitySound(AudioClip audioClip, float volume = 1f)
    {
        AudioSourceAbilitySounds.PlayOneShot(audioClip, volume);
    }
    #endregion

    #region Fade

    /// <summary>
    /// Removes the entry even when no routine was found, so a stop that has finished or been
    /// cancelled is never cancelled again.
    /// </summary>
    private void CancelStop(AudioSource audioSource)
    {
        Coroutine routine;
        if (stopRoutines.TryGetValue(audioSource, out routine) && routine != null)
        {
            StopCoroutine(routine);
        }
        stopRoutines.Remove(audioSource);
    }

    /// <summary>
    /// Clearing the clip means the start routines' isPlaying/clip check finds no current track.
    /// After a faded stop the volume stays at 0, which is why the start routines fade back up to 1.
    /// </summary>
    private IEnumerator StopTrack(AudioSource audioSource, bool fade, float fadeDuration = 1f)
    {
        if (fade)
        {
            yield return StartFade(audioSource, fadeDuration, 0);
        }


        audioSource.Stop();
        audioSource.clip = null;
    }

    /// <summary>
    /// Fades over one second by default, then pauses and clears the clip.
    /// </summary>
    private IEnumerator PauseTrack(AudioSource audioSource, bool fade, float fadeDuration = 1f)
    {
        if (fade)
        {
            yield return StartFade(audioSource, fadeDuration, 0);
        }

        audioSource.Pause();
        audioSource.clip = null;
    }

    /// <summary>
    /// Interpolates from the volume at entry toward targetVolume by elapsed/duration. Mathf.Lerp
    /// clamps t to 1, so the last frame lands exactly on the target; at 60 fps a 0.75 s fade takes
    /// about 45 frames. If duration is 0 or less, the loop never runs and the volume is left
    /// unchanged. Callers yield on this enumerator, so Unity runs it nested inside their coroutine.
    /// </summary>
    public static IEnumerator StartFade(AudioSource audioSource, float duration, float targetVolume)
    {
        float currentTime = 0;
        float start = audioSource.volume;

        while (currentTime < duration)
        {
            currentTime += Time.deltaTime;
            audioSource.volume = Mathf.Lerp(start, targetVolume, currentTime / duration);
            yield return null;
        }
    }
    #endregion
}
