using TMPro;
using UnityEngine;

/// <summary>
/// Keeps a TMP label in sync with a localisation card, refreshing whenever I2 reports a language
/// change.
/// </summary>
public class LocalizationLinkTranslation : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI textObject;
    [SerializeField] LocalisationDataCard linkLocalisationCard;

    private void OnEnable()
    {
        I2.Loc.LocalizationManager.OnUpdateLocalization += Localize;

        Localize();
    }

    // Start is called before the first frame update
    void Start()
    {
        Localize();
    }

    /// <summary>
    /// Unsubscribing here pairs with subscribing in OnEnable, so a re-enabled object is resubscribed.
    /// </summary>
    private void OnDisable()
    {
        I2.Loc.LocalizationManager.OnUpdateLocalization -= Localize;
    }

    private void Localize()
    {
        if (gameObject == null || textObject == null || linkLocalisationCard == null)
        {
            return;
        }
        textObject.text = linkLocalisationCard.LocalizedDescription;
    }
}
