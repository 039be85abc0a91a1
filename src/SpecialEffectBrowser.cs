/*
 * Drives a browser that previews effect prefabs on one SpecialEffectVisualSequence. It keeps two
 * slots, the main visual and the splash played on projectile hit, and each slot remembers its own
 * collection. CurrentSet and CurrentCollectionIndex track the list being browsed. Every change
 * ends in RefreshUI, which redraws the controls from the preview's state and calls RefreshEffect
 * so the SpecialEffectTest replays. The splash slot is offered only for projectile effects.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SpecialEffectBrowser : MonoBehaviour
{
    public SpecialEffectTest CurrentPreview;

    public SpecialEffectVisualSequence EffectPreview;

    public SpecialEffectCollection DefaultCollection;
    SpecialEffectCollection.EffectCollection mainCollection;
    SpecialEffectCollection.EffectCollection splashCollection;

    /// <summary>
    /// This is the list currently shown, shared by whichever slot is selected. It needs at least
    /// one effect, since index 0 and the current index are read without a check.
    /// </summary>
    SpecialEffectCollection.EffectCollection CurrentSet;

    int CurrentCollectionIndex = 0;

    public bool mainSelected = true;


    [Header("UI")]

    public GameObject SelectMainButton;
    public GameObject SelectSplashButton;
    public TMP_Text CollectionTitle;
    public TMP_Text CurrentEffectTitle;
    public Slider SpeedSlider;
    public Slider ScaleMainSlider, ScaleSplashSlider;
    public TMP_Text SpeedValue;
    public TMP_Text ScaleMainValue, ScaleSplashValue;

    public GameObject TypeStaticButton;
    public GameObject TypeProjectileButton;

    public GameObject ProjectileSpeedPanel;
    public GameObject SplashScalePanel;

    public Color SelectedColor = Color.cyan;
    public Color NormalColor = Color.gray;

    public void Start()
    {
        // Both slots start on the default collection. The preview's current prefab stays selected
        // when that list contains it.
        mainCollection = DefaultCollection.Collection;
        splashCollection = DefaultCollection.Collection;
        SelectCollection(DefaultCollection.Collection, EffectPreview.VisualPrefab);
        RefreshUI();
    }

    public void SelectCollection(SpecialEffectCollection.EffectCollection collection,GameObject specificEffect = null)
    {
        CurrentSet = collection;
        if (mainSelected)
        {
            mainCollection = collection;
        }
        else
        {
            splashCollection = collection;
        }
        // An effect missing from the new list falls back to the list's first entry, with the index
        // reset to 0.
        if (specificEffect && CurrentSet.Effects.Contains(specificEffect))
        {
            CurrentCollectionIndex = CurrentSet.Effects.IndexOf(specificEffect);
        }
        else
        {
            specificEffect = CurrentSet.Effects[0];
            CurrentCollectionIndex = 0;
        }
        SelectEffect(specificEffect);
    }

    public void SelectEffect(GameObject effect)
    {
        // The list is searched again only when the effect differs from the entry at the current
        // index.
        if (CurrentSet.Effects[CurrentCollectionIndex] != effect)
        {
            CurrentCollectionIndex = CurrentSet.Effects.IndexOf(effect);
        }
        // The chosen effect goes to whichever slot is selected: either the main prefab or the
        // on-hit prefab.
        if (mainSelected)
        {
            EffectPreview.VisualPrefab = effect;
        }
        else
        {
            EffectPreview.VisualEffectOnProjectileHit = effect;
        }
        RefreshUI();
    }

    public void SelectMain()
    {
        mainSelected = true;
        if (mainCollection != null)
        {
            // Restores the main slot's collection and reselects the prefab that slot already
            // holds, so switching slots changes neither effect.
            SelectCollection(mainCollection, EffectPreview.VisualPrefab);
        }
        else
        {
            mainCollection = CurrentSet;
            SelectEffect(CurrentSet.Effects[CurrentCollectionIndex]);
        }
    }
    public void SelectSplash()
    {
        mainSelected = false;
        if (splashCollection != null)
        {
            SelectCollection(splashCollection, EffectPreview.VisualEffectOnProjectileHit);
        }
        else
        {
            SelectEffect(CurrentSet.Effects[CurrentCollectionIndex]);
        }
    }

    public void ToggleEffectType()
    {
        // Flips between Projectile and StaticEffect. Leaving projectile mode while the splash slot
        // is selected moves selection back to main, whose collection is then shown.
        EffectPreview.Type = EffectPreview.Type == SpecialEffectVisualSequence.EffectType.Projectile ? SpecialEffectVisualSequence.EffectType.StaticEffect : SpecialEffectVisualSequence.EffectType.Projectile;
        if(EffectPreview.Type != SpecialEffectVisualSequence.EffectType.Projectile)
        {
            if (!mainSelected)
            {
                SelectMain();
            }
        }
        RefreshUI();
    }

    public void UpdateSpeed()
    {
        EffectPreview.TravelSpeed = SpeedSlider.value;
        RefreshUI();
    }
    public void UpdateScaleMain()
    {
        // The sliders drive a uniform scale, and RefreshUI reads back only the x component.
        EffectPreview.Scale = new Vector3(ScaleMainSlider.value, ScaleMainSlider.value, ScaleMainSlider.value);
        RefreshUI();
    }
    public void UpdateScaleSplash()
    {
        EffectPreview.HitScale = new Vector3(ScaleSplashSlider.value, ScaleSplashSlider.value, ScaleSplashSlider.value);
        RefreshUI();
    }
    public void SetStatic()
    {
        EffectPreview.Type = SpecialEffectVisualSequence.EffectType.StaticEffect;
        if (!mainSelected)
        {
            SelectMain();
        }
        RefreshUI();
    }
    public void SetProjectile()
    {
        EffectPreview.Type = SpecialEffectVisualSequence.EffectType.Projectile;
        RefreshUI();
    }

    public void RefreshUI()
    {
        if(EffectPreview.Type == SpecialEffectVisualSequence.EffectType.Projectile)
        {
            SelectSplashButton.SetActive(true);
        }
        else
        {
            // Static mode forces the main slot, even if a caller left mainSelected false.
            mainSelected = true;
            SelectSplashButton.SetActive(false);
        }
        SelectSplashButton.GetComponent<Image>().color = mainSelected ? NormalColor : SelectedColor;
        SelectMainButton.GetComponent<Image>().color = mainSelected ? SelectedColor : NormalColor;

        // Shows a one-based position; for example, index 2 in a list of 12 reads as "Name (3/12)".
        CollectionTitle.text = $"{CurrentSet.Name} ({CurrentCollectionIndex + 1}/{CurrentSet.Effects.Count})";
        CurrentEffectTitle.text = CurrentSet.Effects[CurrentCollectionIndex].name;

        SpeedSlider.value = EffectPreview.TravelSpeed;
        ScaleMainSlider.value = EffectPreview.Scale.x;
        ScaleSplashSlider.value = EffectPreview.HitScale.x;

        // Speed is truncated, so 7.9 shows as 7. The splash format "##.00" shows 1.5 as 1.50 and
        // 0.5 as .50, while main scale uses the default float text.
        SpeedValue.text = ((int)EffectPreview.TravelSpeed).ToString();
        ScaleSplashValue.text = EffectPreview.HitScale.x.ToString("##.00");
        ScaleMainValue.text = EffectPreview.Scale.x.ToString();

        ProjectileSpeedPanel.SetActive(EffectPreview.Type == SpecialEffectVisualSequence.EffectType.Projectile);
        SplashScalePanel.SetActive(EffectPreview.Type == SpecialEffectVisualSequence.EffectType.Projectile);

        TypeProjectileButton.GetComponent<Image>().color = EffectPreview.Type == SpecialEffectVisualSequence.EffectType.Projectile ? SelectedColor : NormalColor;
        TypeStaticButton.GetComponent<Image>().color = EffectPreview.Type == SpecialEffectVisualSequence.EffectType.Projectile ? NormalColor : SelectedColor;

        // Every refresh ends by asking the test rig to replay, so each control change shows at
        // once.
        RefreshEffect();
    }

    public void RefreshEffect()
    {
        CurrentPreview.ResetCurrentEffect();
    }

    public void Next()
    {
        // Navigation wraps around: with 12 effects, Next from index 11 goes to 0, and Previous
        // from 0 goes to 11.
        CurrentCollectionIndex++;
        if (CurrentCollectionIndex >= CurrentSet.Effects.Count)
        {
            CurrentCollectionIndex = 0;
        }
        SelectEffect(CurrentSet.Effects[CurrentCollectionIndex]);
        RefreshUI();
    }
    public void Previous()
    {
        CurrentCollectionIndex--;
        if (CurrentCollectionIndex < 0)
        {
            CurrentCollectionIndex = CurrentSet.Effects.Count - 1;
        }
        SelectEffect(CurrentSet.Effects[CurrentCollectionIndex]);
        RefreshUI();
    }
}
