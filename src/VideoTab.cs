/*
 * Options tab for video settings. Refresh fills the resolution and display-mode dropdowns and the
 * brightness slider from the stored Options. Each Update method writes one control's value back
 * into Options and saves it, indexing the lists that Refresh builds, so Refresh must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VideoTab : OptionsTab
{
    public TMP_Dropdown ResolutionDropdown;
    public TMP_Dropdown DisplayModeDropdown;
    public Slider BrightnessSlider;

    private List<Resolution> Resolutions;
    private List<FullScreenMode> DisplayModes;

    public override void Refresh()
    {
        var displayResolutions = Screen.resolutions.ToList();
        // Integer division keeps only 16:9 and 16:10 sizes. For example, 1920/16*9 = 1080 matches
        // 1920x1080, and 1280/16*9 = 720 passes 1280x720, while 1280x1024 fails both tests.
        Resolutions = displayResolutions.Where(resolution => resolution.width / 16 * 9 == resolution.height || resolution.width / 16 * 10 == resolution.height).ToList();

        ResolutionDropdown.options = Resolutions.Select(r => new TMP_Dropdown.OptionData($"{r.width}x{r.height}")).ToList();
        if(Resolutions.Count != 0)
        {
            // If the stored resolution is not in the list, FirstOrDefault returns a default
            // Resolution and IndexOf gives -1.
            ResolutionDropdown.value = Resolutions.IndexOf(Resolutions.FirstOrDefault(r => r.width == Options.Resolution.width && r.height == Options.Resolution.height));
        }

        // The order must match the three localized labels below, because the dropdown index is
        // used directly on this list.
        DisplayModes = new List<FullScreenMode>
        {
            FullScreenMode.ExclusiveFullScreen,
            FullScreenMode.FullScreenWindow,
            FullScreenMode.Windowed
        };
        DisplayModeDropdown.options = new List<TMP_Dropdown.OptionData>
        {
            new TMP_Dropdown.OptionData(LocalizationHandler.Localize("Fullscreen")),
            new TMP_Dropdown.OptionData(LocalizationHandler.Localize("Borderless")),
            new TMP_Dropdown.OptionData(LocalizationHandler.Localize("Windowed"))
        };
        DisplayModeDropdown.value = DisplayModes.IndexOf(Options.DisplayMode);

        BrightnessSlider.value = Options.Brightness;
    }

    public void UpdateDisplayMode()
    {
        var mode = DisplayModes[DisplayModeDropdown.value];

        Options.DisplayMode = mode;

        if(Options.DisplayMode == FullScreenMode.ExclusiveFullScreen)
        {
            // Exclusive fullscreen confines the cursor to the window; other modes release it.
            Cursor.lockState = CursorLockMode.Confined;
        }
        else
        {
            Cursor.lockState = CursorLockMode.None;
        }

        Options.Save();
    }

    public void UpdateResolution()
    {
        var res = Resolutions[ResolutionDropdown.value];

        Options.Resolution = res;

        Options.Save();
    }

    public void UpdateBrightness()
    {
        Options.Brightness = BrightnessSlider.value;

        Options.Save();
    }
}
