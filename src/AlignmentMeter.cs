/*
 * Shows two alignment bars, Chaos on EnemyBar and Order on AllyBar, from the session's threat and
 * stealth levels, which it reads as percentages out of 100. Start subscribes to the session's
 * change events and pulls the current levels. Each change animates its bar, locks or unlocks the
 * matching markers by their Requirement, pops up the signed amount with a sound, and enlarges the
 * icon. Close then runs a short countdown that clears the Animator's IsActive flag and restores
 * the icon. Markers call LoadHover and CloseHover to show their text in the shared panel.
 */
using System.Collections;
using Coffee.UIEffects;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UntamedTactics;
using UntamedTactics.Domain;

public class AlignmentMeter : MonoBehaviour, IPointerClickHandler
{
    public SessionController SessionController;

    public AlignmentUnlock[] ChaosUnlocks;
    public AlignmentUnlock[] OrderUnlocks;

    public Image AllyBar;
    public Image EnemyBar;
    public Animator Animator;
    public Image Icon;
    public int ThreatLevel;
    public int StealthLevel;

    public GameObject HoverObject;
    public TMPro.TMP_Text HoverTitleText;
    public TMPro.TMP_Text HoverDescriptionText;
    public TMPro.TMP_Text StealthText;
    public TMPro.TMP_Text ThreatText;

    public AudioClip GainThreatSound;
    public AudioClip GainStealthSound;

    private Coroutine CloseRoutine;
    /// <summary>
    /// Unity runs OnEnable before Start, so this flag stops the first OnEnable from subscribing a
    /// second time alongside Start.
    /// </summary>
    private bool Started;


    [Header("Popup")]
    public TMPro.TMP_Text PopupText;
    public GameObject PopupObject;

    private void Start() {
        // These handlers are removed in OnDisable and added again in OnEnable, leaving other
        // listeners in place.
        SessionController.API.OnChangeStealthLevel += OnChangeStealth;
        SessionController.API.OnChangeThreatLevel += OnChangeThreat;
        Started = true;

        foreach(AlignmentUnlock unlock in ChaosUnlocks) {
            unlock.ResetLock();
        }
        foreach(AlignmentUnlock unlock in OrderUnlocks) {
            unlock.ResetLock();
        }

        UpdateStealth(SessionController.API.GetStealthLevel());
        UpdateThreat(SessionController.API.GetThreatLevel());

        HoverObject.SetActive(false);
    }

    private void OnEnable() {
        if (Started) {
            SessionController.API.OnChangeStealthLevel += OnChangeStealth;
            SessionController.API.OnChangeThreatLevel += OnChangeThreat;
        }
    }

    private void OnDisable() {
        SessionController.API.OnChangeStealthLevel -= OnChangeStealth;
        SessionController.API.OnChangeThreatLevel -= OnChangeThreat;
    }
    
    /// <summary>
    /// Shines the bar of the side the bonus favours, shows the meter for 2.5 seconds, then
    /// deactivates the object, which also unsubscribes it through OnDisable. Any other bonus value
    /// gets no shine.
    /// </summary>
    public IEnumerator HighlightSide( BattleStartBonus bsb ) {

        if ( bsb == BattleStartBonus.DamageDown ) {
            EnemyBar.GetComponent<UIShiny>().Play(true);
        } else if( bsb == BattleStartBonus.DamageUp ) {
            AllyBar.GetComponent<UIShiny>().Play(true);
        }

        Animator.SetBool("IsActive", true);
        yield return new WaitForSeconds(2.5f);
        gameObject.SetActive(false);
    }

    public void OnPointerClick(PointerEventData eventData) {

        // A click has an effect only in development builds, where it raises Chaos by 30 through
        // the session.
        if (Debug.isDebugBuild) {
            SessionController.API.ChangeThreatLevel(30);
        }
    }

    public void LoadHover(string title, string desc) {
        HoverTitleText.text = title;
        HoverDescriptionText.text = desc;
        HoverObject.SetActive(true);
    }

    public void CloseHover() {
        HoverObject.SetActive(false);
    }

    private void OnChangeThreat(int addedVal, int totalVal) {
        Animator.SetBool("IsActive", true);
        // Turning the popup off and then on again makes Unity rerun its enable callbacks even when
        // it is still showing from an earlier change.
        PopupObject.SetActive(false);

        UpdateThreat(totalVal);

        SoundController.Instance.PlayEffect(GainThreatSound, 1.0f);
        PopupText.color = EnemyBar.color;
        // For example, -5 gives "-5 Chaos" and 0 gives "+0 Chaos".
        PopupText.text = (addedVal < 0) ? $"-{-addedVal} Chaos" : $"+{addedVal} Chaos";
        
        PopupObject.SetActive(true);

        Icon.gameObject.transform.localScale = new Vector3(1.25f, 1.25f, 1);

        Close();
    }

    /// <summary>
    /// Sets the fill at once without animation, and unlike UpdateThreat it neither stores
    /// ThreatLevel nor touches the label.
    /// </summary>
    public void UpdateChaosInstant(int newVal) {
        EnemyBar.fillAmount = newVal / 100f;
        foreach(AlignmentUnlock unlock in ChaosUnlocks) {
            if (newVal >= unlock.Requirement) {
                unlock.Unlock();
            } else {
                unlock.Lock();
            }
        }
        
    }
    public void UpdateOrderInstant(int newVal) {
        AllyBar.fillAmount = newVal / 100f;
        foreach(AlignmentUnlock unlock in OrderUnlocks) {
            if (newVal >= unlock.Requirement) {
                unlock.Unlock();
            } else {
                unlock.Lock();
            }
        }
    }

    /// <summary>
    /// Markers unlock at or above their Requirement. With a Requirement of 50, a value of 50
    /// unlocks the marker and 49 locks it.
    /// </summary>
    public void UpdateThreat(int newVal) {
        ThreatLevel = newVal;
        ThreatText.text = "<link>Chaos</link>";

        StartCoroutine(FillBar(ThreatLevel / 100f, EnemyBar));
        foreach(AlignmentUnlock unlock in ChaosUnlocks) {
            if (newVal >= unlock.Requirement) {
                unlock.Unlock();
            } else {
                unlock.Lock();
            }
        }
    }

    private void OnChangeStealth(int addedVal, int totalVal) {
        Animator.SetBool("IsActive", true);
        PopupObject.SetActive(false);

        UpdateStealth(totalVal);

        SoundController.Instance.PlayEffect(GainStealthSound, 1.0f);
        PopupText.color = AllyBar.color;
        PopupText.text = (addedVal < 0) ? $"-{-addedVal} Order" : $"+{addedVal} Order";
        
        PopupObject.SetActive(true);

        Icon.gameObject.transform.localScale = new Vector3(1.25f, 1.25f, 1);

        Close();
    }

    public void UpdateStealth(int newVal) {
        StealthLevel = newVal;
        StealthText.text = "<link>Order</link>";

        StartCoroutine(FillBar(StealthLevel / 100f, AllyBar));
        foreach(AlignmentUnlock unlock in OrderUnlocks) {
            if (newVal >= unlock.Requirement) {
                unlock.Unlock();
            } else {
                unlock.Lock();
            }
        }
    }


    /// <summary>
    /// Raises the fill by a thirtieth of the target each frame, so a level of 45 climbs from empty
    /// in steps of 0.015 over about 30 frames. If the bar is already at or above the target, the
    /// loop is skipped and the last line sets it straight down.
    /// </summary>
    private IEnumerator FillBar(float fillNew, Image image) {
        float fillIncrement = fillNew / 30;
        while (image.fillAmount < fillNew) {
            image.fillAmount += fillIncrement;
                yield return null;
        }
        image.fillAmount = fillNew;
    }

    public void Close() {
        // Stopping the previous countdown restarts the 0.1 second delay, so a burst of changes
        // keeps the meter active until 0.1 seconds after the last one.
        if (CloseRoutine != null) {
            StopCoroutine(CloseRoutine);
        }
        CloseRoutine = StartCoroutine(CloseCountdown());
    }
    private IEnumerator CloseCountdown() {
        yield return new WaitForSeconds(0.1f);

        Animator.SetBool("IsActive", false);
        Icon.gameObject.transform.localScale = Vector3.one;

    }

}
