/*
 * Keeps the current hero's hand of ability cards. Cards are spawned from a prefab, held in the
 * `abilities` list, kept in display order and marked playable or hidden. SpawnCards clears the old
 * hand and deals new cards in cost order through a coroutine. ActivateAbilities and the Escape,
 * Interact and Parley spawn methods attach callbacks that ask UTVisualizer for a target, report
 * the choice and then play the card. Removing a special or item card deals the rest of the hand
 * again. Keyboard shortcuts reach a card by its position in `abilities`, so that list's order is
 * shared by the input handlers, SortCards and the UI sibling order.
 */
using System;
using System.Linq;
using Nest.Core.Domain;
using Nest.Core.Domain.Messages;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Nest.Components.Grid;
using UnityEngine.InputSystem;
using UntamedTactics.Domain;
using UntamedTactics.Domain.Ability;
using Ability = UntamedTactics.Domain.Ability;

public class AbilityHandler : MonoBehaviour
{
    #region Variables

    public UTVisualizer UTVisualizer;
    public GameObject AbilityObjectPrefab;
    public Transform AbilityContainer;
    public TileHandler TileHandler;
    /// <summary>
    /// Set from outside; CancelCardTargeting calls StopTargeting on it whenever it is non-null.
    /// </summary>
    public AbilityObjectInteraction CurrentCardInteraction;

    public HeroVisualizer CurrentCharacter
    {
        get => currentCharacter;
        // Pushes the new hero onto every card already in the hand. Cards spawned later get the
        // hero through their own Set…Data call instead.
        set
        {
            currentCharacter = value;
            abilities.ForEach(c => c.character = value);
        }
    }

    /// <summary>
    /// The hand in display order. Shortcut keys index into it directly, and SortCards replaces it
    /// with a newly ordered list.
    /// </summary>
    public List<AbilityObject> abilities = new List<AbilityObject>();
    /// <summary>
    /// SortCards moves the first entry to the front and the second to the end of the container's
    /// children, so this list needs at least two entries.
    /// </summary>
    public List<GameObject> controllerPreviewImages = new List<GameObject>();

    private HeroVisualizer currentCharacter;
    public MinionVisualizer CurrentEnemy;

    public bool IsTargeting = false;

    /// <summary>
    /// Both coroutine handles are kept so that a new close or deal can stop the one already running
    /// before it starts.
    /// </summary>
    private Coroutine closeCardRoutine;
    private Coroutine spawnCardsRoutine;

    #endregion

    #region Controller

    private void Start()
    {
        // Keyboard shortcuts are registered in every session. The controller events below are only
        // hooked up when the session uses a controller.
        PersistentInputManager.AddToActionMap(BindKeyboardKeys());

        if (UTVisualizer.SessionController.UsesController)
        {
            SceneLoader.onSceneLoading += OnExit;
            PersistentInputManager.onControllerChange += ControllerActiveChanged;
            // Called once right away so the preview images match the controller state at startup,
            // not only after the next change.
            ControllerActiveChanged(PersistentInputManager.IsControllerActive);
        }
    }

    void OnExit()
    {
        // Removes exactly the two handlers that Start added, once a scene begins loading.
        SceneLoader.onSceneLoading -= OnExit;
        PersistentInputManager.onControllerChange -= ControllerActiveChanged;
    }

    /// <summary>
    /// As an iterator this body runs only when the returned enumerator is first advanced by
    /// AddToActionMap. Shortcut N selects card index N-1, and the secondary main button cancels
    /// targeting.
    /// </summary>
    public IEnumerator BindKeyboardKeys()
    {
        PersistentInputManager.s_playerInputKeyboard.actions["Shortcut 1"].performed += occurred => PressCardKey(0);
        PersistentInputManager.s_playerInputKeyboard.actions["Shortcut 2"].performed += occurred => PressCardKey(1);
        PersistentInputManager.s_playerInputKeyboard.actions["Shortcut 3"].performed += occurred => PressCardKey(2);
        PersistentInputManager.s_playerInputKeyboard.actions["Shortcut 4"].performed += occurred => PressCardKey(3);
        PersistentInputManager.s_playerInputKeyboard.actions["Shortcut 5"].performed += occurred => PressCardKey(4);
        PersistentInputManager.s_playerInputKeyboard.actions["Shortcut 6"].performed += occurred => PressCardKey(5);
        PersistentInputManager.s_playerInputKeyboard.actions["Shortcut 7"].performed += occurred => PressCardKey(6);
        PersistentInputManager.s_playerInputKeyboard.actions["Shortcut 8"].performed += occurred => PressCardKey(7);
        PersistentInputManager.s_playerInputKeyboard.actions["Shortcut 9"].performed += occurred => PressCardKey(8);
        PersistentInputManager.s_playerInputKeyboard.actions["Secondary Main Button"].performed += occurred => ShortcutCancelCardTargeting();

        yield return null;
    }

    private void ControllerActiveChanged(bool controllerActive)
    {
        // Shows every preview image while a controller is active and hides them otherwise.
        controllerPreviewImages.ForEach(x => x.SetActive(controllerActive));
    }

    #endregion

    #region Card

    /// <summary>
    /// Does nothing without a hero. A card with no data is playable. A card already used this turn,
    /// or whose Power cost is higher than the hero's Power, is hidden by category: for example,
    /// cost 3 against hero Power 2 hides it. Every other card is playable. The hand is re-sorted at
    /// the end.
    /// </summary>
    public void UpdateCardVisuals()
    {
        if (CurrentCharacter == null)
        {
            return;
        }

        for (int x = 0; x < abilities.Count; x++)
        {
            if (abilities[x].AbilityData == null)
            {
                abilities[x].SetIsPlayable(true);
            }
            else if (CurrentCharacter.AbilitiesUsedThisTurn.Contains(abilities[x].AbilityData.AbilityId) ||
                     CurrentCharacter && abilities[x].AbilityData.ValueOf<int>(Ability.Attr.Power.ToString()) >
                     CurrentCharacter.Power)
            {
                abilities[x].HideIfPlayedCategory();
            }
            else
            {
                abilities[x].SetIsPlayable(true);
            }
        }

        SortCards();
    }

    public void UpdateAbilitySlotsUI()
    {
        if (CurrentCharacter == null)
        {
            return;
        }

        for (int x = 0; x < abilities.Count; x++)
        {
            // Cards without data, or whose object is gone, are skipped.
            if (abilities[x] != null && abilities[x].AbilityData != null && abilities[x].gameObject != null)
            {
                abilities[x].UpdateUI();
            }
        }

        // After the card UIs change, the controller cursor is asked to select its move again.
        UTVisualizer.ControllerMouse.ReSellectMove();
    }
    
    public void ShortcutCancelCardTargeting()
    {
        // Shortcuts are ignored when no dialogue controller is set or while its dialogue is
        // showing.
        if (!UTVisualizer.DialogueController)
        {
            return;
        }

        if (UTVisualizer.DialogueController.gameObject.activeInHierarchy)
        {
            return;
        }

        // Cancels only while targeting is in progress and the hand is not empty, and plays sound
        // effect 0.
        if (IsTargeting && abilities.Count > 0)
        {
            CancelCardTargeting();
            SoundController.Instance.PlayEffect(SoundController.Instance.SoundEffects[0]);
        }
    }

    private void PressCardKey(int key)
    {
        if (!UTVisualizer.DialogueController)
        {
            return;
        }

        if (UTVisualizer.DialogueController.gameObject.activeInHierarchy)
        {
            return;
        }

        // A key past the end of the hand is ignored: for example key index 5 with three cards.
        if (abilities.Count <= key)
        {
            return;
        }

        // Pressing the key of the selected card toggles it off. Otherwise it acts as a click on
        // that card.
        if (abilities[key].IsSelected)
        {
            CancelCardTargeting();
        }
        else
        {
            abilities[key].CardInteraction.ClickCardInteraction();
        }
    }

    /// <summary>
    /// Stops the active interaction, resets tile highlights, cancels every non-null card and clears
    /// the selected ability, so no card stays selected.
    /// </summary>
    public void CancelCardTargeting()
    {
        if (CurrentCardInteraction != null)
        {
            CurrentCardInteraction.StopTargeting();
        }

        UTVisualizer.TileHandler.ResetTileHighlights(true);
        for (int x = 0; x < abilities.Count; x++)
        {
            if (abilities[x] != null)
            {
                abilities[x].CancelCard();
            }
        }
        UTVisualizer.SelectedAbility = null;
    }

    /// <summary>
    /// Refreshes the card UIs first. The action's ability comes from the "abilitydata" entry of
    /// actionData, and every regular card with that AbilityId gets a callback, the targets and the
    /// action. Parley, Interact and Escape cards are skipped because their callbacks come from
    /// their own spawn methods.
    /// </summary>
    public void ActivateAbilities(PlayerActionData actionData,
        Action<object[]> callback, List<int> availableTargets)
    {
        UpdateAbilitySlotsUI();
        for (int i = 0; i < abilities.Count; i++)
        {
            if (abilities[i].AbilityType == AbilityType.Parley || abilities[i].AbilityType == AbilityType.Interact || abilities[i].AbilityType == AbilityType.Escape)
            {
                continue;
            }

            if (abilities[i].AbilityData.AbilityId == actionData.ValueOf<AbilityData>("abilitydata").AbilityId)
            {
                // Copied into a local so the callback refers to this card. The loop variable `i`
                // is shared by all iterations and will have moved on by the time the callback
                // runs.
                AbilityObject card = abilities[i];
                abilities[i].Callback = () =>
                {
                    // An action without a target reports an empty array and does not call PlayCard
                    // here.
                    if (actionData.RequiresTarget)
                    {
                        if (card.AbilityData.IsSelfAoE)
                        {
                            // Self-centred area abilities ask for a target among the card's own
                            // AvailableTargets. The chosen target is not passed on: the callback
                            // gets the first entry of `availableTargets`.
                            UTVisualizer.RequestTarget(card.AvailableTargets,
                                target =>
                                {
                                    callback(new object[] { availableTargets.First() });
                                    card.PlayCard();
                                });
                        }
                        else
                        {
                            UTVisualizer.RequestTarget(availableTargets,
                                target =>
                                {
                                    // Reports the tile the player picked, then plays the card.
                                    callback(new object[] { target });
                                    card.PlayCard();
                                });
                        }
                    }
                    else
                    {
                        callback(new object[0]);
                    }
                };

                abilities[i].AvailableTargets = availableTargets;
                abilities[i].ActionData = actionData;

                // Applies the same used-this-turn and Power test as UpdateCardVisuals, but only
                // when a hero is set.
                if (CurrentCharacter != null)
                {
                    if (CurrentCharacter.AbilitiesUsedThisTurn.Contains(abilities[i].AbilityData.AbilityId) ||
                        CurrentCharacter && abilities[i].AbilityData.ValueOf<int>(Ability.Attr.Power.ToString()) >
                        CurrentCharacter.Power)
                    {
                        abilities[i].HideIfPlayedCategory();
                    }
                    else
                    {
                        abilities[i].SetIsPlayable(true);
                    }
                }
            }
        }
    }

    public void DisableAllCards()
    {
        // Leaves the cards in the hand and only marks each one unplayable.
        abilities.ForEach(c => c.SetIsPlayable(false));
    }

    public void CloseCardUI()
    {
        // Stops any close sequence already running, so only one close is ever pending.
        if (closeCardRoutine != null)
        {
            StopCoroutine(closeCardRoutine);
        }
        closeCardRoutine = StartCoroutine(CloseCardSequence());
    }

    /// <summary>
    /// Cancels targeting, tells each card to close, waits half a second and then destroys the whole
    /// hand.
    /// </summary>
    IEnumerator CloseCardSequence()
    {
        CancelCardTargeting();
        foreach (AbilityObject c in abilities)
        {
            c.CloseCardUI();
        }
        yield return new WaitForSeconds(0.5f);
        DestroySpawnedCards();
    }

    public void DestroySpawnedCards()
    {
        // Stopping a pending close sequence keeps it from destroying cards that are dealt after
        // this call.
        if (closeCardRoutine != null)
        {
            StopCoroutine(closeCardRoutine);
        }
        foreach (AbilityObject t in abilities)
        {
            Destroy(t.gameObject);
        }
        // Emptied after destroying so the list never holds references to destroyed cards.
        abilities.Clear();
    }

    public void SpawnCards(List<AbilityData> cardDataList)
    {
        // A hand still dealing (the respawn after an escape card) stops, so it cannot deal into the next hero's hand.
        if (spawnCardsRoutine != null)
        {
            StopCoroutine(spawnCardsRoutine);
        }
        spawnCardsRoutine = StartCoroutine(SpawnSpeedController(cardDataList));
    }

    /// <summary>
    /// The old hand is destroyed first. Cards are then dealt in ascending Cost order, one every 0.1
    /// s: costs 3, 1, 2 are dealt as 1, 2, 3 over about 0.3 s. OrderBy is stable, so cards of equal
    /// cost keep their input order. The visual pass runs once the last card is out.
    /// </summary>
    IEnumerator SpawnSpeedController(List<AbilityData> cardDataList)
    {
        DestroySpawnedCards();
        List<AbilityData> sortedList = cardDataList.OrderBy(x => x.ValueOf<int>(Ability.Attr.Cost.ToString())).ToList();
        for (int i = 0; i < sortedList.Count; i++)
        {
            SpawnCard(sortedList[i]);
            yield return new WaitForSeconds(0.1f);
        }

        UpdateCardVisuals();
    }

    public void SpawnCard(AbilityData cardData, bool hide = false)
    {
        // A card counts as already present when its object name or its ability id equals the new
        // AbilityId.
        AbilityObject check =
            abilities.FirstOrDefault(c => c.AbilityObjectName == cardData.AbilityId ||
                                          (c.AbilityData != null && c.AbilityData.AbilityId == cardData.AbilityId));
        if (check != null)
        {
            // A present card only gets its data refreshed and, unless hidden, shown again. This
            // path adds nothing and does not re-sort.
            check.SetCardData(cardData, CurrentCharacter);
            if (!hide)
            {
                check.OnVisualize();
            }

            return;
        }

        // A new card is added to the hand before its data is set, and receives this handler's
        // TileHandler and UTVisualizer.
        AbilityObject card = Instantiate(AbilityObjectPrefab, AbilityContainer).GetComponent<AbilityObject>();
        abilities.Add(card);
        card.SetCardData(cardData, CurrentCharacter);
        card.TileHandler = TileHandler;
        card.UTVisualizer = UTVisualizer;
        if (!hide)
        {
            card.OnVisualize();
        }

        SortCards();
    }

    #endregion

    #region Interact

    public void RemoveInteractCard()
    {
        // Only the first Interact card found is removed. It is made unplayable before its object
        // is destroyed.
        AbilityObject card = abilities.FirstOrDefault(x => x.AbilityType == AbilityType.Interact);
        if (card != null)
        {
            abilities.Remove(card);
            card.SetIsPlayable(false);
            Destroy(card.gameObject);
        }
    }

    #endregion

    #region Escape

    public void RemoveEscapeCard()
    {
        // A card counts as Escape by its type or by the ability id "Escape". Nothing happens when
        // there is none.
        if (!abilities.Exists(x => x.AbilityType == AbilityType.Escape || x.AbilityData?.AbilityId == "Escape"))
        {
            return;
        }

        AbilityObject card = abilities.FirstOrDefault(x => x.AbilityType == AbilityType.Escape || x.AbilityData?.AbilityId == "Escape");

        abilities.RemoveAll(x => x.AbilityType == AbilityType.Escape || x.AbilityData?.AbilityId == "Escape");

        if(card != null)
        {
            Destroy(card.gameObject);
        }

        // The remaining cards are dealt again from their data. Cards without AbilityData are left
        // out, and SpawnCards destroys the current objects before dealing fresh ones in cost
        // order.
        List<AbilityData> cardData = abilities.Select(c => c.AbilityData).Where(d => d != null).ToList();
        SpawnCards(cardData);
    }

    public void RemoveParleyCard()
    {
        // Works like RemoveEscapeCard, matching Parley by type or by the ability id "Parley".
        if (!abilities.Exists(x => x.AbilityType == AbilityType.Parley || x.AbilityData?.AbilityId == "Parley"))
        {
            return;
        }

        AbilityObject card = abilities.FirstOrDefault(x => x.AbilityType == AbilityType.Parley || x.AbilityData?.AbilityId == "Parley");

        abilities.RemoveAll(x => x.AbilityType == AbilityType.Parley || x.AbilityData?.AbilityId == "Parley");

        if (card != null)
        {
            Destroy(card.gameObject);
        }

        List<AbilityData> cardData = abilities.Select(c => c.AbilityData).Where(d => d != null).ToList();
        SpawnCards(cardData);
    }

    #endregion

    #region Items

    public void RefreshItemCard()
    {
        // Every Item card is removed and destroyed, and the rest of the hand is dealt again.
        if (!abilities.Exists(x => x.AbilityType == AbilityType.Item))
        {
            return;
        }

        List<AbilityObject> card = abilities.Where(x => x.AbilityType == AbilityType.Item).ToList();

        abilities.RemoveAll(x => x.AbilityType == AbilityType.Item);

        if (card?.Count > 0)
        {
            card.ForEach(x => Destroy(x.gameObject));
        }

        List<AbilityData> cardData = abilities.Select(c => c.AbilityData).Where(d => d != null).ToList();
        SpawnCards(cardData);
    }

    /// <summary>
    /// Reuses an Escape card found by type or id when there is one. It refreshes the card's data,
    /// callback, targets and action and makes it playable, without adding a card or re-sorting.
    /// Otherwise a new card is created, shown, wired the same way and sorted into place.
    /// </summary>
    public void SpawnEscapeCard(PlayerActionData actionData,
        Action<int> callback, List<int> availableTargets)
    {
        AbilityObject existingCard =
            abilities.FirstOrDefault(x => x.AbilityType == AbilityType.Escape || x.AbilityData?.AbilityId == "Escape");

        if (existingCard != null)
        {
            existingCard.SetEscapeData(CurrentCharacter);
            existingCard.Callback = () =>
            {
                // The callback only acts when the action needs a target: it reports the picked
                // target and then plays the card.
                if (actionData.RequiresTarget)
                {
                    UTVisualizer.RequestTarget(availableTargets,
                        target =>
                        {
                            callback(target);
                            existingCard.PlayCard();
                        });
                }
            };

            existingCard.AvailableTargets = availableTargets;
            existingCard.ActionData = actionData;
            existingCard.SetIsPlayable(true);
            return;
        }

        GameObject cardObject = Instantiate(AbilityObjectPrefab, AbilityContainer);
        AbilityObject card = cardObject.GetComponent<AbilityObject>();

        abilities.Add(card);

        card.SetEscapeData(CurrentCharacter);
        card.TileHandler = TileHandler;
        card.UTVisualizer = UTVisualizer;
        card.OnVisualize();
        
        card.Callback = () =>
        {
            if (actionData.RequiresTarget)
            {
                UTVisualizer.RequestTarget(availableTargets,
                    target =>
                    {
                        callback(target);
                        card.PlayCard();
                    });
            }
        };

        card.AvailableTargets = availableTargets;
        card.ActionData = actionData;
        card.SetIsPlayable(true);
        
        SortCards();
    }

    #endregion

    #region Parley

    /// <summary>
    /// Same reuse-or-create pattern as SpawnEscapeCard, with the existing card found only by the
    /// Interact type.
    /// </summary>
    public void SpawnInteractCard(PlayerActionData actionData,
        Action<int> callback, List<int> availableTargets)
    {
        AbilityObject existingCard = abilities.FirstOrDefault(x => x.AbilityType == AbilityType.Interact);

        if (existingCard != null)
        {
            existingCard.SetInteractData(CurrentCharacter);
            existingCard.Callback = () =>
            {
                if (actionData.RequiresTarget)
                {
                    UTVisualizer.RequestTarget(availableTargets,
                        target =>
                        {
                            callback(target);
                            existingCard.PlayCard();
                        });
                }
            };

            existingCard.AvailableTargets = availableTargets;
            existingCard.ActionData = actionData;
            existingCard.SetIsPlayable(true);
            return;
        }

        GameObject cardObject = Instantiate(AbilityObjectPrefab, AbilityContainer);
        AbilityObject card = cardObject.GetComponent<AbilityObject>();

        abilities.Add(card);

        card.SetInteractData(CurrentCharacter);
        card.TileHandler = TileHandler;
        card.UTVisualizer = UTVisualizer;
        card.OnVisualize();
        
        card.Callback = () =>
        {
            if (actionData.RequiresTarget)
            {
                UTVisualizer.RequestTarget(availableTargets,
                    target =>
                    {
                        callback(target);
                        card.PlayCard();
                    });
            }
        };

        card.AvailableTargets = availableTargets;
        card.ActionData = actionData;
        card.SetIsPlayable(true);
        
        
        SortCards();
    }
    
    /// <summary>
    /// Same pattern again for the Parley type. The new card gets its callback after OnVisualize,
    /// and SortCards places it at the end.
    /// </summary>
    public void SpawnParleyCard(PlayerActionData actionData,
        Action<int> callback, List<int> availableTargets)
    {
        AbilityObject existingCard = abilities.FirstOrDefault(x => x.AbilityType == AbilityType.Parley);

        if (existingCard != null)
        {
            existingCard.AvailableTargets = availableTargets;
            existingCard.ActionData = actionData;
            existingCard.SetIsPlayable(true);
            existingCard.SetParleyData(CurrentCharacter);
            existingCard.Callback = () =>
            {
                if (actionData.RequiresTarget)
                {
                    UTVisualizer.RequestTarget(availableTargets,
                        target =>
                        {
                            callback(target);
                            existingCard.PlayCard();
                        });
                }
            };
            
            existingCard.AvailableTargets = availableTargets;
            existingCard.ActionData = actionData;
            existingCard.SetIsPlayable(true);
            return;
        }

        GameObject cardObject = Instantiate(AbilityObjectPrefab, AbilityContainer);
        AbilityObject card = cardObject.GetComponent<AbilityObject>();

        abilities.Add(card);

        card.SetParleyData(CurrentCharacter);
        card.TileHandler = TileHandler;
        card.UTVisualizer = UTVisualizer;
        card.OnVisualize();
        
        card.Callback = () =>
        {
            if (actionData.RequiresTarget)
            {
                UTVisualizer.RequestTarget(availableTargets,
                    target =>
                    {
                        callback(target);
                        card.PlayCard();
                    });
            }
        };

        card.AvailableTargets = availableTargets;
        card.ActionData = actionData;
        card.SetIsPlayable(true);

        SortCards();
    }

    #endregion

    #region Helpers
    public void AddOwner(HeroVisualizer character)
    {
        // Assigning through the property hands the hero to every card before playability is
        // evaluated again.
        CurrentCharacter = character;
        UpdateCardVisuals();
    }

    public void RemoveOwner()
    {
        // Clears the hero on every card too. UpdateCardVisuals and UpdateAbilitySlotsUI then
        // return without doing anything.
        CurrentCharacter = null;
    }

    /// <summary>
    /// Uses the same name-or-id test as SpawnCard's reuse check.
    /// </summary>
    public bool HasAlreadySpawnedCard(string id)
    {
        foreach (AbilityObject t in abilities)
        {
            if (t.AbilityObjectName == id)
            {
                return true;
            }

            if (t.AbilityData != null && t.AbilityData.AbilityId == id)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Orders the hand by OrderNr and gives the cards sibling indices 0 to n-1, so the on-screen
    /// order matches the list order that shortcut keys use. Example: OrderNr 5, 2, 9 become 2, 5,
    /// 9. The preview images are then moved to the front and the back, which shifts the cards to
    /// indices 1 to 3.
    /// </summary>
    public void SortCards()
    {
        int num = 0;
        abilities = abilities.OrderBy(c => c.OrderNr).ToList();
        abilities.ForEach(c => c.transform.SetSiblingIndex(num++));
        controllerPreviewImages[0].transform.SetAsFirstSibling();
        controllerPreviewImages[1].transform.SetAsLastSibling();
    }

    #endregion
}
