/*
 * Asset describing a parley card's abilities, weakness, question and answers. Instance yields an
 * empty ParleyCard, while the localized question and answer text comes from LocalizationHandler,
 * given this card.
 */
using UnityEngine;

using UntamedTactics.Overworld.Domain.GameDesign;

[CreateAssetMenu(menuName = "Design/ParleyCard")]
public class ParleyCardDataCard : DataCard
{
    public AbilityDataCard Ability;
    public AbilityDataCard AbilityAgainstWeakPersonality;
    public ParleyCard.Personality Weakness;
    public bool ParleyEffectOverride;
    public string Question;
    public string[] Answers;
    public bool CannotTargetBoss;
    public Sprite HumblewoodSprite;

    protected override DataObject Instance => new ParleyCard();

    public string LocalizedQuestion => LocalizationHandler.GetParleyQuestion(this);

    public string LocalizedAnswer(int listNumber) => LocalizationHandler.GetParleyAnswer(this, listNumber);
}
