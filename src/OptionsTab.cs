/*
 * One tab of a settings menu. Opening it closes every sibling tab listed on the shared
 * MenuSettings, then shows this tab's panel and highlights its title. Pointer hover and UI
 * selection show a background highlight, and selection also opens the tab without moving
 * controller focus.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class OptionsTab : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    public MenuSettings SettingsUI;
    public OptionsData Options;
    public GameObject TabPanel;

    public FirstSelectedUIComponent TabPanelFirstSellected;

    public TMP_Text TabTitleName;
    public Color TitleSelectedColor;
    public Color TitleDeselectedColor;
    public GameObject Background;
    public Button button;

    private void Start()
    {
        // Focus handling stays off until Open runs while a controller is active.
        TabPanelFirstSellected.enabled = false;
    }

    public void Open()
    {
        SettingsUI.Tabs.ForEach(t => t.Close());
        SettingsUI.TabPannels.ForEach(t => t.enabled = (false));
        
        if(PersistentInputManager.IsControllerActive)
        {
            TabPanelFirstSellected.enabled = true;
            // With a controller, the panel's first-selected component is switched on and reset so
            // focus moves into the panel. Mouse use leaves it off.
            TabPanelFirstSellected.SetCurrenltySellected(null);
        }
        TabPanel.SetActive(true);
        TabTitleName.color = TitleSelectedColor;
        Background.SetActive(false);
        Refresh();
    }
    /// <summary>
    /// Runs on selection, so moving between tabs switches panels without pulling focus into a
    /// panel.
    /// </summary>
    private void SoftOpen()
    {
        SettingsUI.Tabs.ForEach(t => t.Close());
        SettingsUI.TabPannels.ForEach(t => t.enabled = (false));

        TabPanel.SetActive(true);
        TabTitleName.color = TitleSelectedColor;
        Background.SetActive(false);
        Refresh();
    }

    public void Close()
    {
        TabPanel.SetActive(false);
        TabTitleName.color = TitleDeselectedColor;
        TabPanelFirstSellected.enabled = false;
    }

    /// <summary>
    /// Empty hook called at the end of Open and SoftOpen, which derived tabs can override to update
    /// their contents.
    /// </summary>
    public virtual void Refresh()
    {
    }

    
    public void OnPointerEnter(PointerEventData eventData)
    {
        SettingsUI.PlayTabHover();
        Background.SetActive(true);
    }
    public void OnSelect(BaseEventData eventData)
    {
        SettingsUI.PlayTabHover();
        Background.SetActive(true);
        SoftOpen();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Background.SetActive(false);
    }

    public void OnDeselect(BaseEventData eventData)
    {
        Background.SetActive(false);
    }

}
