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

    // Start is called before the first frame update
    void Start()
    {
        I2.Loc.LocalizationManager.OnUpdateLocalization += Localize;

        Localize();
    }

    /// <summary>
    /// Unsubscribing here while subscribing in Start means a re-enabled object is not resubscribed.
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
