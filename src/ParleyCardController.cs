using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign;

/// <summary>
/// Runs the parley card game in battle: the acting hero plays parley cards against the target
/// unit, then the parley dialogue decides the effect, which reaches the parley action through
/// UTVisualizer.ParleyHandler.
/// </summary>
public class ParleyCardController : MonoBehaviour
{
    [Header("Card game")]
    public GameObject ParleyScreen;
    public Transform CardContainer;
    public GameObject ParleyCardPrefab;
    public TextMeshProUGUI QuestionText;

    private readonly List<ParleyCardObject> dealtCards = new List<ParleyCardObject>();
    private UnitVisualizer parleyHero;
    private UnitVisualizer parleyTarget;
    private UTVisualizer utVisualizer;

    /// <summary>
    /// The card the hero played in the last parley, and whether it hit the target's weakness.
    /// </summary>
    public ParleyCardDataCard PlayedCard { get; private set; }
    public bool HitWeakness { get; private set; }

    public IReadOnlyList<ParleyCardObject> DealtCards => dealtCards;

    /// <summary>
    /// Opens the card game for the hero against the target, dealing cardCount cards.
    /// </summary>
    public void SetupParley(UnitVisualizer hero, UnitVisualizer target, UTVisualizer utVisualizer, int cardCount)
    {
        parleyHero = hero;
        parleyTarget = target;
        this.utVisualizer = utVisualizer;
        PlayedCard = null;
        HitWeakness = false;
        ClearCards();

        // A boss only answers the cards that may target one.
        bool targetIsBoss = target != null && target.UnitDataCard is MinionDataCard minion && minion.IsBoss;
        var deck = ((hero != null ? hero.UnitDataCard as HeroDataCard : null)?.ParleyCards ?? new List<ParleyCardDataCard>())
            .Where(c => c != null && !(targetIsBoss && c.CannotTargetBoss))
            .OrderBy(_ => Random.value)
            .Take(cardCount)
            .ToList();

        if (deck.Count == 0)
        {
            // No card to play: the talk goes straight to the dialogue.
            StartDialogue();
            return;
        }

        if (QuestionText)
        {
            string name = target != null && target.UnitDataCard != null ? target.UnitDataCard.LocalizedDisplayName : "";
            QuestionText.text = LocalizationHandler.Localize("Parley with") + " " + name;
        }

        foreach (var card in deck)
        {
            var cardObject = Instantiate(ParleyCardPrefab, CardContainer).GetComponent<ParleyCardObject>();
            cardObject.gameObject.name = "ParleyCard " + card.Name;
            cardObject.gameObject.SetActive(true);
            cardObject.SetupCard(card, true);
            if (cardObject.Button)
            {
                var played = card;
                cardObject.Button.onClick.AddListener(() => PlayCard(played));
            }

            dealtCards.Add(cardObject);
        }

        if (ParleyScreen)
        {
            ParleyScreen.SetActive(true);
        }
    }

    /// <summary>
    /// The hero plays the card: it lands when its weakness is the target's personality. A card
    /// that overrides the parley effect ends the parley with its ability's effect (the one against
    /// a weak personality when it landed); any other card opens the target's parley dialogue,
    /// which decides the effect, and a landed card's ability is the effect unless the dialogue
    /// names another.
    /// </summary>
    public void PlayCard(ParleyCardDataCard card)
    {
        if (card == null || utVisualizer == null)
        {
            return;
        }

        PlayedCard = card;
        var personality = parleyTarget != null && parleyTarget.UnitDataCard is MinionDataCard minion
            ? minion.Personality
            : ParleyCard.Personality.None;
        HitWeakness = card.Weakness != ParleyCard.Personality.None && card.Weakness == personality;
        var ability = HitWeakness && card.AbilityAgainstWeakPersonality != null ? card.AbilityAgainstWeakPersonality : card.Ability;

        CloseScreen();
        if (card.ParleyEffectOverride && ability != null)
        {
            utVisualizer.ParleyHandler.SetParleyEffect(ability.Name);
            utVisualizer.ParleyHandler.ParleyDialogueCallback(0);
            return;
        }

        if (HitWeakness && ability != null)
        {
            utVisualizer.ParleyHandler.SetParleyEffect(ability.Name);
        }

        StartDialogue();
    }

    private void StartDialogue()
    {
        CloseScreen();
        utVisualizer.StartParleyDialogue(parleyHero != null ? parleyHero.UnitId : "", parleyTarget != null ? parleyTarget.UnitId : "");
    }

    private void CloseScreen()
    {
        if (ParleyScreen)
        {
            ParleyScreen.SetActive(false);
        }

        ClearCards();
    }

    private void ClearCards()
    {
        foreach (var card in dealtCards.Where(c => c != null))
        {
            Destroy(card.gameObject);
        }

        dealtCards.Clear();
    }
}
