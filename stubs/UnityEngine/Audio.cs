// Stand-in for the Unity engine's audio and video playback (AudioSource, AudioClip, UnityEngine.Audio's mixer,
// UnityEngine.Video's VideoPlayer and VideoClip): no sound or picture is made, but playback is timed against game
// time, so isPlaying turns false once the clip's length has passed, and mixer parameters are kept.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A sound asset: its name and its length in seconds (set by the content).</summary>
    public class AudioClip : Object
    {
        public float length;
    }

    /// <summary>
    /// Plays clips silently. Play starts the clip at Time.time; isPlaying stays true for clip.length seconds, or
    /// until Stop or Pause, or for ever when loop is set. PlayOneShot layers a clip on top: isPlaying is also true
    /// while a one-shot lasts. Assigning another clip stops the source; disabling the source stops it too.
    /// </summary>
    public class AudioSource : Behaviour
    {
        [SerializeField] AudioClip clipValue;
        public float volume = 1f;
        public bool mute;
        public bool loop;
        [NonSerialized] bool playing;
        [NonSerialized] float startTime;
        [NonSerialized] float oneShotsEnd = float.NegativeInfinity;

        public AudioClip clip
        {
            get => clipValue;
            set
            {
                if (!ReferenceEquals(value, clipValue)) playing = false;
                clipValue = value;
            }
        }

        public bool isPlaying
        {
            get
            {
                if (Time.time < oneShotsEnd) return true;
                if (!playing || clipValue == null) return false;
                return loop || Time.time - startTime < clipValue.length;
            }
        }

        public void Play()
        {
            if (clipValue == null) return;
            playing = true;
            startTime = Time.time;
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            oneShotsEnd = Math.Max(oneShotsEnd, Time.time + clip.length);
        }

        public void Stop()
        {
            playing = false;
            oneShotsEnd = float.NegativeInfinity;
        }

        public void Pause() => Stop();

        void OnDisable() => Stop();
    }
}

namespace UnityEngine.Audio
{
    /// <summary>A mixer asset: its exposed parameters (for example volumes in dB) are kept by name.</summary>
    public class AudioMixer : ScriptableObject
    {
        [NonSerialized] Dictionary<string, float> parameters;

        Dictionary<string, float> Parameters => parameters ?? (parameters = new Dictionary<string, float>());

        public bool SetFloat(string name, float value)
        {
            Parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => Parameters.TryGetValue(name, out value);
    }

    /// <summary>
    /// A group of a mixer. The content names its mixer in the field "mixer"; a group without one gets a
    /// mixer of its own on first use.
    /// </summary>
    public class AudioMixerGroup : ScriptableObject
    {
        [SerializeField] AudioMixer mixer;

        public AudioMixer audioMixer
        {
            get
            {
                if (mixer == null)
                {
                    mixer = CreateInstance<AudioMixer>();
                    mixer.name = name;
                }
                return mixer;
            }
        }
    }
}

namespace UnityEngine.Video
{
    /// <summary>A video asset: its name and its length in seconds (set by the content).</summary>
    public class VideoClip : Object
    {
        public double length;
    }

    /// <summary>
    /// Plays videos silently and without pictures, timed like AudioSource: isPlaying is true for clip.length seconds
    /// of game time after Play, or for ever when isLooping is set. With playOnAwake (the default) the player starts
    /// whenever it is enabled; disabling it stops it. Assigning another clip while playing, or while enabled with
    /// playOnAwake set, starts that clip.
    /// </summary>
    public class VideoPlayer : Behaviour
    {
        [SerializeField] VideoClip clipValue;
        public bool playOnAwake = true;
        public bool isLooping;
        [NonSerialized] bool playing;
        [NonSerialized] float startTime;

        public VideoClip clip
        {
            get => clipValue;
            set
            {
                bool changed = !ReferenceEquals(value, clipValue);
                clipValue = value;
                if (!changed) return;
                if (value != null && (playing || (playOnAwake && isActiveAndEnabled))) Play();
                else playing = false;
            }
        }

        public bool isPlaying => playing && clipValue != null && (isLooping || Time.time - startTime < clipValue.length);

        public void Play()
        {
            if (clipValue == null) return;
            playing = true;
            startTime = Time.time;
        }

        public void Pause() => playing = false;

        public void Stop() => playing = false;

        void OnEnable()
        {
            if (playOnAwake) Play();
        }

        void OnDisable() => Stop();
    }
}
