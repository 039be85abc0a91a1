/*
 * Displays the session's artefact count and keeps it current. OnEnable reads the total from
 * SessionController.API and subscribes to its gain event. After that, each change plays a gain or
 * loss sound, shows a signed popup and writes the new total. Hovering toggles a tooltip, and a
 * click awards 9999 artefacts in debug builds only.
 */
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;

public class ArtefactUI : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    public SessionController SessionController;

    public GameObject Visual;
    public TextMeshProUGUI Text;

    public GameObject Tooltip;

    private int currentEchoes;

    public AudioClip GainEchoesSound;
    public AudioClip LoseEchoesSound;

    [Header("Popup")]
    public TextMeshProUGUI PopupText;
    public GameObject PopupObject;

    void OnEnable()
    {
        SessionController.API.OnGainArtefacts += (x, y) => OnChangeArtefacts(x, y);
        // Reading the total here catches changes made while this component was disabled and not
        // subscribed.
        RefreshArtefacts();
    }

    private void OnDisable()
    {
        SessionController.API.OnGainArtefacts = null;
    }

    public void SetVisual(bool status)
    {
        Visual.SetActive(status);
    }

    public void RefreshArtefacts()
    {
        currentEchoes = SessionController.API.GetArtefacts();
        Text.text = $"{currentEchoes}";
    }

    void OnChangeArtefacts(int added, int total)
    {
        // Zero takes the gain branch and shows "+0"; negative values already carry their minus
        // sign.
        if (added < 0)
        {
            SoundController.Instance.PlayEffect(LoseEchoesSound, 1.0f);
            SpawnPopup($"{added}");
        }
        else
        {
            SoundController.Instance.PlayEffect(GainEchoesSound, 1.0f);
            SpawnPopup($"+{added}");
        }
        Text.text = $"{total}";
    }

    public void AwardMementos()
    {
        if (Debug.isDebugBuild)
        {
            SessionController.API.AwardArtefacts(9999);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        AwardMementos();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        Tooltip.SetActive(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Tooltip.SetActive(false);
    }

    #region Echoes floating text

    public void SpawnPopup(string val)
    {
        // Switching the popup off before on reruns its enable logic, so a new value restarts it
        // even while the previous popup is still visible.
        PopupObject.SetActive(false);
        PopupText.text = val;
        PopupObject.SetActive(true);
    }
    #endregion
}
