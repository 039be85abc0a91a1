/*
 * Binds six volume sliders and their number labels to the shared options data. Refresh copies the
 * stored volumes into the sliders and labels. Each Update method copies one slider back into
 * Options and redraws its label. ResetToDefault moves the sliders to the defaults of a freshly
 * built options record.
 */
using TMPro;
using UnityEngine.UI;

public class AudioTab : OptionsTab
{
    public Slider MasterSlider;
    public Slider MusicSlider;
    public Slider AmbientSlider;
    public Slider VoiceSlider;
    public Slider EffectsSlider;
    public Slider AbilitiesSlider;

    public TMP_Text MasterValue;
    public TMP_Text MusicValue;
    public TMP_Text AmbientValue;
    public TMP_Text VoiceValue;
    public TMP_Text EffectsValue;
    public TMP_Text AbilitiesValue;

    public override void Refresh()
    {
        MusicSlider.value = Options.MusicVolume;
        // Labels show the slider value truncated toward zero, so 74.9 is shown as 74.
        MusicValue.text = ((int)MusicSlider.value).ToString();

        AmbientSlider.value = Options.AmbienceVolume;
        AmbientValue.text = ((int)AmbientSlider.value).ToString();

        VoiceSlider.value = Options.VoicesVolume;
        VoiceValue.text = ((int)VoiceSlider.value).ToString();

        EffectsSlider.value = Options.EffectsVolume;
        EffectsValue.text = ((int)EffectsSlider.value).ToString();

        AbilitiesSlider.value = Options.AbilitySoundsVolume;
        AbilitiesValue.text = ((int)AbilitiesSlider.value).ToString();

        MasterSlider.value = Options.MasterVolume;
        MasterValue.text = ((int)MasterSlider.value).ToString();
    }

    /// <summary>
    /// Besides storing the master value, this re-stores every channel from its own slider and
    /// redraws its label. The channel values are not scaled by the master volume here.
    /// </summary>
    public void UpdateMasterSlider()
    {
        Options.MasterVolume = MasterSlider.value;
        MasterValue.text = ((int)MasterSlider.value).ToString();

        UpdateMusicSlider();
        UpdateAmbienceSlider();
        UpdateEffectsSlider();
        UpdateVoiceSlider();
        UpdateAbilitySlider();
    }

    public void UpdateMusicSlider()
    {
        Options.MusicVolume = MusicSlider.value;
        MusicValue.text = ((int)MusicSlider.value).ToString();
    }

    public void UpdateAmbienceSlider()
    {
        Options.AmbienceVolume = AmbientSlider.value;
        AmbientValue.text = ((int)AmbientSlider.value).ToString();
    }

    public void UpdateVoiceSlider()
    {
        Options.VoicesVolume = VoiceSlider.value;
        VoiceValue.text = ((int)VoiceSlider.value).ToString();
    }

    public void UpdateEffectsSlider()
    {
        Options.EffectsVolume = EffectsSlider.value;
        EffectsValue.text = ((int)EffectsSlider.value).ToString();
    }

    public void UpdateAbilitySlider()
    {
        Options.AbilitySoundsVolume = AbilitiesSlider.value;
        AbilitiesValue.text = ((int)AbilitiesSlider.value).ToString();
    }

    public void ResetToDefault()
    {
        // A new options record is built only to read its initial volume values. This method writes
        // nothing to Options directly; only the slider positions change.
        var defaultValues = new OptionsData.Options();

        MasterSlider.value = defaultValues.VolumeMaster;
        MusicSlider.value = defaultValues.VolumeMusic;
        AmbientSlider.value = defaultValues.VolumeAmbience;
        EffectsSlider.value = defaultValues.VolumeEffects;
        VoiceSlider.value = defaultValues.VolumeDialogue;
        AbilitiesSlider.value = defaultValues.VolumeAbilitySounds;
    }
}
