/*
 * Shows the session's upgrade count, called echoes here, and reacts to changes with a sound and a
 * short "+n" or "-n" popup. In debug builds, a click awards 9999.
 */
using Nest.Core;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;


public class UpgradesUI: MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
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

    private void OnEnable()
    {
        // The handler is subscribed as a lambda, which holds no reference that could later be used
        // to remove it.
        SessionController.API.OnGainUpgrades += (x, y) =>
        {
            OnChangeEchoes(x, y);
        };

        RefreshEchoes();
    }

    private void OnDisable()
    {
        if (SessionController)
        {
            // Setting the delegate to null removes every handler on OnGainUpgrades, including this
            // one.
            SessionController.API.OnGainUpgrades = null;
        }
    }

    public void SetVisual(bool status)
    {
        Visual.SetActive(status);
    }

    public void RefreshEchoes()
    {
        currentEchoes = SessionController.API.GetUpgrades();
        this.Text.text = $"{currentEchoes}";
    }

    private void OnChangeEchoes(int added, int total)
    {
        if (added < 0)
        {
            SoundController.Instance.PlayEffect(LoseEchoesSound, 1f);
            // A negative value already carries its minus sign, and zero is shown as "+0".
            SpawnPopup($"{added}");
        }
        else
        {
            SoundController.Instance.PlayEffect(GainEchoesSound, 1f);
            SpawnPopup($"+{added}");
        }
        // Shows the total reported by the event; only RefreshEchoes updates currentEchoes.
        this.Text.text = $"{total}";
    }


    public void AwardMementos()
    {
        if(Debug.isDebugBuild)
            SessionController.API.AwardUpgrades(9999);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (Debug.isDebugBuild)
            this.SessionController.API.AwardUpgrades(9999);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        this.Tooltip.SetActive(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        this.Tooltip.SetActive(false);
    }

    public void SpawnPopup(string val)
    {
        // Turning the popup off first means each change enables it again, even if it is still
        // showing.
        PopupObject.SetActive(false);
        PopupText.text = val;
        PopupObject.SetActive(true);
    }
}
