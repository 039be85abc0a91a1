/*
 * Drives one unit portrait in the UI, showing its frame, image, health bar, power and sleep, stun
 * and played states. SetupPortrait binds a UnitVisualizer and starts LazySetup, which waits until
 * the unit has its HeroId or MinionId before it sets the image and subscribes to health changes.
 * Health and power updates are applied through the unit's task list. Hover scales the portrait and
 * highlights the unit, and a click focuses its tile and the camera. isLoaded gates hover and click
 * and is cleared on death.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UntamedTactics.Domain.Unit;

public class PortraitVisualizer : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [Header("Setup")] public GameDesignDataCard GameDesign;

    [Header("Character Info")] 
    public TMP_Text NameText;
    public Image CharacterImage;
    public GameObject SleepIndicator;
    public GameObject StunIndicator;

    [Header("Panels")]
    public GameObject Visual;

    public GameObject Highlight;
    public GameObject PlayedPanel;
    public Image BackgroundImage;
    public Sprite[] AllyFrames;
    public Sprite[] EnemyFrames;
    public Sprite[] AllyMinionFrames;

    public Sprite[] EnemyHealthbars;
    public Sprite[] AllyHealthbars;
    public Sprite[] AllyMinionHealthbars;
        
    [Header("Health")] 
    public Image Healthbar;

    public TMP_Text Healthtext;
    public Color FriendlyColor;

    public Color EnemyColor;

    public Color CriticalHealthOverlayColor;
        
    [Header("Power")]
    public GameObject PowerBar;
    public TMP_Text PowerText;

    [Header("Debug")] public UnitVisualizer Character;
    /// <summary>
    /// Set by SetupPortrait and cleared by OnDeath; while false, hover and click do nothing to the
    /// unit.
    /// </summary>
    private bool isLoaded;

    private bool isHero;
    public bool isSelected;

    private bool isPlaying;

    public void EnablePortraitVisual()
    {
        // A missing or dead unit keeps the portrait hidden.
        if (Character == null || !Character.isAlive)
        {
            return;
        }
            
        Visual.SetActive(true);
    }

    public void SetupPortrait(UnitVisualizer unit)
    {
        // Must be set before SetHealthbar, which picks the hero or minion sprite set from it.
        isHero = unit is HeroVisualizer;
        Character = unit;
        
        SetHealthbar(false);

        // Half of the portraits get a background mirrored around the Y axis, for variety.
        if (Random.Range(0, 2) == 0)
        {
            BackgroundImage.GetComponent<RectTransform>().eulerAngles = new Vector3(0, 180, 0);
        }

        gameObject.SetActive(true);

        isLoaded = true;

        UpdateHealth(Character.Value<int>(UnitAttr.Health.ToString()));
        // The image and the health listener wait for LazySetup, because the unit's id may not be
        // set yet.
        StartCoroutine(LazySetup());
    }

    IEnumerator LazySetup()
    {
        // Wait until Piece has initialized HeroId
        var heroId = isHero ? Character.Value<string>("HeroId") : Character.Value<string>("MinionId");
        // Polls once per frame; a unit that never gets an id leaves this coroutine running until
        // the object is disabled.
        while (string.IsNullOrEmpty(heroId))
        {
            yield return null;
            heroId = isHero ? Character.Value<string>("HeroId") : Character.Value<string>("MinionId");
        }

        UpdateHealth(Character.Value<int>(UnitAttr.Health.ToString()));
        CharacterImage.sprite = Character.PortraitSquare;

        // The listener is added only here, so health changes before the id exists reach the
        // portrait only through the two direct UpdateHealth calls.
        Character.AddValueListener<int>(UnitAttr.Health.ToString(), UpdateHealth);
    }

    /// <summary>
    /// Picks a random frame and health bar sprite from the set for heroes, owned minions or enemy
    /// minions; each array used must be non-empty, or the index is out of range.
    /// </summary>
    public void SetHealthbar(bool isAlly)
    {
        if(isHero) // Hero
        {
            BackgroundImage.sprite = AllyFrames[Random.Range(0, AllyFrames.Length)];
            Healthbar.sprite = AllyHealthbars[Random.Range(0, AllyHealthbars.Length)];
        }
        else // Minion
        {
            if(Character.Owned) // Ally
            {
                BackgroundImage.sprite = AllyMinionFrames[Random.Range(0, AllyMinionFrames.Length)];
                Healthbar.sprite = AllyMinionHealthbars[Random.Range(0, AllyMinionHealthbars.Length)];
            }
            else // Enemy Minions
            {
                BackgroundImage.sprite = EnemyFrames[Random.Range(0, EnemyFrames.Length)];
                Healthbar.sprite = EnemyHealthbars[Random.Range(0, EnemyHealthbars.Length)];
            }
        }
    }

    public void SetSleepStatus(bool isSleeping)
    {
        SleepIndicator.SetActive(isSleeping);
        PlayedPanel.SetActive(isSleeping);
    }

    public void SetStunnedStatus(bool isStunned)
    {
        StunIndicator.SetActive(isStunned);
    }

    public void OnPlayedStateChange(bool played)
    {
        // SetSleepStatus already shows the played panel for a sleeping unit, so here it is shown
        // only when the sleep indicator is off.
        PlayedPanel.SetActive(played && !SleepIndicator.activeInHierarchy);
            
        if (played)
        {
            isSelected = false;
            Highlight.SetActive(false);
            DisableSelection();
        }
    }

    public void DisablePortrait()
    {
        gameObject.SetActive(false);
    }

    public void OnActivation()
    {
        Highlight.SetActive(true);
        isSelected = true;
    }

    public void OnDeath()
    {
        // Stops hover and click from reaching the dead unit.
        isLoaded = false;

        CharacterImage.color = CriticalHealthOverlayColor;
        Healthbar.fillAmount = 0;

        gameObject.SetActive(false);
    }

    public void EnableSelection()
    {
        if (Character)
        {
            CharacterImage.sprite = Character.PortraitSquare;
        }
    }

    public void DisableSelection()
    {
    }

    public void UpdateHealth(int newHealth)
    {
        // Updates are dropped while the portrait is hidden; LazySetup calls this again once the
        // unit has its id.
        if (!Character || !gameObject.activeInHierarchy)
        {
            return;
        }

        // Max health is read when the update arrives, but the bar is set later in the queued task.
        int maxHealth = Character.Value<int>(UnitAttr.MaxHealth.ToString());

        Character.TaskList.EnqueueTask(() =>
        {
            if (Character.isAlive)
            {
                // Example: 12 of 40 health gives 0.3, which is not below the threshold, so the
                // image stays white; 11 of 40 gives 0.275 and turns the image the critical colour.
                Healthbar.fillAmount = (float) newHealth / maxHealth;
                Healthtext.text = $"{newHealth}";

                if (Healthbar.fillAmount < 0.3f)
                {
                    CharacterImage.color = CriticalHealthOverlayColor;
                }
                else
                {
                    CharacterImage.color = Color.white;
                }
            }
        });
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Hover enlarges the portrait to 1.2 times on X and Y; OnPointerExit resets it to 1.
        gameObject.GetComponent<RectTransform>().localScale = new Vector3(1.2f, 1.2f, 1);

        if (isLoaded && Character != null)
        {
            Character.HighlightCharacterPortrait();
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        gameObject.GetComponent<RectTransform>().localScale = Vector3.one;

        if (isLoaded && Character != null)
        {
            Character.UnhighlightCharacterPortrait();
        }
    }

    public void OnClickPortrait()
    {
        if (!isLoaded)
        {
            return;
        }

        // A click needs a live unit standing on a tile; the tile then handles the click and the
        // camera moves to the unit.
        if (Character == null || !Character.isAlive || Character.currentTile == null)
        {
            return;
        }

        Character.currentTile.OnClickPortrait();
        Character.Camera.MoveToTarget(Character.transform);
    }
    
    public void UpdatePower(int val)
    {
        // Queued on the unit's task list like the health updates, so the text changes in the same
        // order as the other unit visuals.
        Character.TaskList.EnqueueTask(() =>
        {
            PowerText.text = val.ToString();
        });
    }
}
