/*
 * Keeps the player's settings in one serializable Options object inside a ScriptableObject asset.
 * It stores them as a string under the PlayerPrefs key "Options" and pushes them to the screen,
 * the audio mixers and the localization handler. Load must run first: it restores or seeds the
 * options, saves the seeded case and calls ApplyAll. Property setters change the in-memory options
 * and mostly apply at once, but nothing reaches PlayerPrefs until Save runs.
 */
using System.Linq;
using UnityEngine;

[CreateAssetMenu(menuName = "Options")]
public class OptionsData : ScriptableObject
{
    [SerializeField]
    private Options CurrentOptions;

    /// <summary>
    /// The parent mixer of each group receives that channel's exposed volume parameter, so each
    /// group must be assigned before its volume setter or SetCinematicVolumes runs.
    /// </summary>
    public UnityEngine.Audio.AudioMixerGroup EffectsMixer;
    public UnityEngine.Audio.AudioMixerGroup AbilitySoundsMixer;
    public UnityEngine.Audio.AudioMixerGroup MusicMixer;
    public UnityEngine.Audio.AudioMixerGroup AmbienceMixer;
    public UnityEngine.Audio.AudioMixerGroup VoicesMixer;

    public void Load()
    {
        if (PlayerPrefs.HasKey("Options"))
        {
            try
            {
                CurrentOptions = (Options) Nest.Core.Util.Serializer.DeserializeFromString(PlayerPrefs.GetString("Options"));
            }
            catch (System.Exception e)
            {
                // If deserializing or the cast fails, CurrentOptions keeps the values the asset
                // already held, and only its resolution is reset to the largest display mode.
                Debug.LogWarning($"[Options] Failed to deserialize options from save. {e}");

                // Setup defaults

                var maxRes = GetMaxResolution();
                CurrentOptions.Resolution = new Options.Res
                {
                    Height = maxRes.height,
                    RefreshRate = maxRes.refreshRate,
                    Width = maxRes.width
                };
                // Saving here overwrites the unreadable string with the current options.
                Save();
            }
        }
        else
        {

            // Setup defaults
            var maxRes = GetMaxResolution();
            // On first run the field defaults of Options stay, except the 1920x1080 default
            // resolution, which is replaced by the largest mode the display reports.
            CurrentOptions.Resolution = new Options.Res
            {
                Height = maxRes.height,
                RefreshRate = maxRes.refreshRate,
                Width = maxRes.width
            };
            Save();
        }

        ApplyAll();
    }

    private Resolution GetMaxResolution()
    {
        // Modes are ranked by width plus height, so 2560x1440 (4000) beats 1920x1200 (3120). Among
        // equal sums OrderByDescending keeps the order Screen.resolutions gives, and First throws
        // if the list is empty.
        return Screen.resolutions
            .OrderByDescending(r => r.height + r.width)
            .First();
    }

    /// <summary>
    /// Only this writes to PlayerPrefs. The setters change CurrentOptions in memory, so their
    /// changes are kept only once this runs.
    /// </summary>
    public void Save()
    {
        var json = Nest.Core.Util.Serializer.SerializeToString(CurrentOptions);
        PlayerPrefs.SetString("Options", json);
    }

    public void ApplyAll()
    {
        Screen.brightness = CurrentOptions.Brightness;
        Screen.SetResolution(CurrentOptions.Resolution.Width, CurrentOptions.Resolution.Height, CurrentOptions.DisplayMode);

        // Master is assigned first because each of the five channel setters that follow multiplies
        // by MasterVolume when it writes its mixer. Setting the master alone touches no mixer.
        MasterVolume = CurrentOptions.VolumeMaster;
        MusicVolume = CurrentOptions.VolumeMusic;
        AbilitySoundsVolume = CurrentOptions.VolumeAbilitySounds;
        EffectsVolume = CurrentOptions.VolumeEffects;
        AmbienceVolume = CurrentOptions.VolumeAmbience;
        VoicesVolume = CurrentOptions.VolumeDialogue;
        Language = CurrentOptions.Language;
    }
    
    #region Gameplay Settings


    public float AnimationSpeed
    {
        get
        {
            // The stored value is kept unclamped and only reads are limited, so a saved 6 reads as
            // 4.
            return Mathf.Clamp(CurrentOptions.AnimationSpeed, 1f, 4f);
        }
        set
        {
            CurrentOptions.AnimationSpeed = value;
            // Only a visualizer present in the loaded scene is told to pick up the new speed.
            // Otherwise the value just waits in the options.
            var visualizer = FindObjectOfType<UTVisualizer>();
            if (visualizer)
            {
                visualizer.SetGameSpeed();
            }
        }
    }

    public float DialogueSpeed
    {
        get
        {
            return Mathf.Clamp(CurrentOptions.DialogueSpeed, 1f, 2f);
        }
        set
        {
            CurrentOptions.DialogueSpeed = value;
        }
    }

    public float CameraZoomSpeed
    {
        get
        {
            return Mathf.Clamp(CurrentOptions.CameraZoomSpeed, 1f, 8f);
        }
        set
        {
            CurrentOptions.CameraZoomSpeed = value;
        }
    }

    public float CameraMoveSpeed
    {
        get
        {
            // Reads are held to 4..8, so the stored default of 3 reads as 4.
            return Mathf.Clamp(CurrentOptions.CameraMoveSpeed, 4f, 8f);
        }
        set
        {
            CurrentOptions.CameraMoveSpeed = value;
        }
    }

    public bool ShakeCamera
    {
        get => CurrentOptions.ShakeCamera; 
        set => CurrentOptions.ShakeCamera = value;
    }

    public bool HumblewoodDLCContentActive
    {
        get => CurrentOptions.HumblewoodDLCContentActive; 
        set => CurrentOptions.HumblewoodDLCContentActive = value;
    }
    #endregion

    #region Display Settings
    public Resolution Resolution
    {
        get
        {
            return new Resolution()
            {
                height = CurrentOptions.Resolution.Height,
                refreshRate = CurrentOptions.Resolution.RefreshRate,
                width = CurrentOptions.Resolution.Width,
            };
        }
        set
        {
            CurrentOptions.Resolution = new Options.Res
            {
                Height = value.height,
                RefreshRate = value.refreshRate,
                Width = value.width
            };

            // Applies the new size at once, keeping the stored DisplayMode.
            Screen.SetResolution(value.width, value.height, DisplayMode);
        }
    }

    public FullScreenMode DisplayMode
    {
        get
        {

            return CurrentOptions.DisplayMode;
        }
        set
        {
            CurrentOptions.DisplayMode = value;
            // The size comes from Screen.currentResolution rather than the stored Resolution.
            Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, value);
        }
    }

    public float Brightness
    {
        get
        {

            return CurrentOptions.Brightness;
        }
        set
        {

            Screen.brightness = value;
            CurrentOptions.Brightness = value;
        }
    }
    #endregion

    #region Sound Settings

    /// <summary>
    /// Maps a 0..100 percentage to mixer decibels. Below 1 it returns -80; otherwise it returns -60
    /// + 0.65 * percentage, clamped to -60..5. For example 75 gives -60 + 48.75 = -11.25 dB, 100
    /// gives 5 dB and 0.5 gives -80.
    /// </summary>
    public float PercentageToDecibel(float percentage)
    {
        if (percentage < 1f)
        { return -80f; }
        return Mathf.Clamp(-60f + (65f * percentage / 100), -60f, 5f);
    }
    public float MasterVolume
    {
        get
        {
            return CurrentOptions.VolumeMaster;
        }
        set
        {
            CurrentOptions.VolumeMaster = value;
        }
    }

    public float MusicVolume
    {
        get
        {
            return CurrentOptions.VolumeMusic;
        }
        set
        {
            CurrentOptions.VolumeMusic = value;
            // The channel value is scaled by master before conversion: music 75 at master 50 gives
            // 0.75 * 50 = 37.5, so -60 + 24.375 = -35.625 dB is written to "volume-music". The
            // other channel setters use the same formula with their own parameter name.
            MusicMixer.audioMixer.SetFloat("volume-music", PercentageToDecibel(value/100f * MasterVolume));
        }
    }

    public float EffectsVolume
    {
        get
        {
            return CurrentOptions.VolumeEffects;
        }
        set
        {
            CurrentOptions.VolumeEffects = value;
            EffectsMixer.audioMixer.SetFloat("volume-effects", PercentageToDecibel(value/100f * MasterVolume));
        }
    }

    public float AbilitySoundsVolume
    {
        get
        {
            return CurrentOptions.VolumeAbilitySounds;
        }
        set
        {
            CurrentOptions.VolumeAbilitySounds = value;
            AbilitySoundsMixer.audioMixer.SetFloat("volume-abilitysounds", PercentageToDecibel(value/100f * MasterVolume));
        }
    }

    public float VoicesVolume
    {
        get
        {
            return CurrentOptions.VolumeDialogue;
        }
        set
        {
            CurrentOptions.VolumeDialogue = value;
            VoicesMixer.audioMixer.SetFloat("volume-voices", PercentageToDecibel(value/100f * MasterVolume));
        }
    }

    public float AmbienceVolume
    {
        get
        {
            return CurrentOptions.VolumeAmbience;
        }
        set
        {
            CurrentOptions.VolumeAmbience = value;
            AmbienceMixer.audioMixer.SetFloat("volume-ambience", PercentageToDecibel(value/100f * MasterVolume));
        }
    }

    public string Language
    {
        get { return CurrentOptions.Language; }
        set
        {
            CurrentOptions.Language = value;
            // Without a LocalizationHandler instance the language is only stored, and it takes
            // effect when this setter runs again with one present.
            LocalizationHandler.Instance?.SetLanguage(CurrentOptions.Language);
        }
    }
    #endregion


    /// <summary>
    /// Writes temporary levels straight to the music, effects and voice mixers without touching
    /// CurrentOptions. Assigning the stored volumes again, as ApplyAll does, restores the player's
    /// levels. Each percentage is still scaled by the master volume.
    /// </summary>
    public void SetCinematicVolumes(float musicPercentage, float effectPercentage, float voicePercentage)
    {
        MusicMixer.audioMixer.SetFloat("volume-music", PercentageToDecibel(musicPercentage/100f * CurrentOptions.VolumeMaster));
        EffectsMixer.audioMixer.SetFloat("volume-effects", PercentageToDecibel(effectPercentage/100f * CurrentOptions.VolumeMaster));
        VoicesMixer.audioMixer.SetFloat("volume-voices", PercentageToDecibel(voicePercentage/100f * CurrentOptions.VolumeMaster));
    }

    [System.Serializable]
    public class Options
    {
        /// <summary>
        /// These field values are the defaults a fresh Options gets. The serialized asset can hold
        /// its own copy, which Load replaces whenever saved data is read.
        /// </summary>
        [Header("Caution, these values are set in script, not in the scriptable")]
        public FullScreenMode DisplayMode;

        public bool HumblewoodDLCContentActive;

        [System.Serializable]
        public class Res
        {
            public int Height;
            public int Width;
            public int RefreshRate;
        }
        public Res Resolution = new Res
        {
            Height = 1080,
            RefreshRate = 60,
            Width = 1920
        };
        public float Brightness = 0.5f;
        public float VolumeMaster = 100f;
        public float VolumeMusic = 75;
        public float VolumeAmbience = 55;
        public float VolumeAbilitySounds = 80;
        public float VolumeEffects = 80;
        public float VolumeDialogue = 90;
        public float AnimationSpeed = 1f;
        public float DialogueSpeed = 2f;
        public float CameraZoomSpeed = 3f;
        public float CameraMoveSpeed = 3f;
        public bool ShakeCamera = true;
        public string Language = "English";
    }
}
