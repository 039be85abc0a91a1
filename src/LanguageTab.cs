/*
 * Fills a dropdown with the localization handler's languages and selects the saved one.
 * UpdateLanguage applies and saves a new choice, while SetLanguage applies a language without
 * saving it. The tab hides itself when localisation is switched off.
 */
using I2.Loc;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LanguageTab : OptionsTab
{
    private List<string> Languages = new List<string>();

    public TMP_Dropdown LanguageDropdown;

    public TitleScreen TitleScreen;

    void OnEnable()
    {
        if (!LocalizationManager.localisationActivated)
        {
            this.gameObject.SetActive(false);
            // Both the tab and its TabPanel object are hidden so the tab cannot be reached.
            TabPanel.SetActive(false);
            return;
        }

        this.gameObject.SetActive(true);
    }

    public override void Refresh()
    {
        this.Languages = LocalizationHandler.Instance.Languages;

        Debug.Log(string.Format("[Language] Found {0} languages.", this.Languages.Count));

        // Null names become empty entries, so dropdown indices keep matching list indices in
        // UpdateLanguage.
        this.LanguageDropdown.options = this.Languages.Select(l => new TMP_Dropdown.OptionData(l ?? "")).ToList();
        // IndexOf gives -1 when the saved language is not in the list.
        this.LanguageDropdown.value = this.Languages.IndexOf(this.Options.Language);
    }

    public void UpdateLanguage()
    {
        // The dropdown index is used on the list from the last Refresh, so Refresh must have run
        // first.
        string lang = this.Languages[LanguageDropdown.value];
        LocalizationHandler.Instance.SetLanguage(lang);

        if (this.TitleScreen) { this.TitleScreen.RefreshLogo();}

        this.Options.Language = lang;
        this.Options.Save();
    }

    public void SetLanguage(string lang)//use to set the language in the main menu
    {
        LocalizationHandler.Instance.SetLanguage(lang);

        if (this.TitleScreen) { this.TitleScreen.RefreshLogo(); }
    }
}
