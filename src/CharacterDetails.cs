/*
 * Fills one hero's panel on the character screen with stats, portrait, class name, ability, rune,
 * item and reaction slots and the hero's parley cards, then chains the panel's unlocked buttons
 * into a vertical controller loop. Initialize comes first: it clears the panel, hides the screen
 * object and, when a controller is in use, hands the parley toggle binding to the persistent input
 * manager and hooks scene loading so bindings come off again. LoadCharacterInformation resets
 * every slot before the Setup methods refill them, so nothing carries over from the hero shown
 * before. The hero data card it looks up stays in a field that LoadParleyCards reads.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using System;
using System.Security.Principal;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;
using UntamedTactics.Overworld.Domain.SaveState;
using UntamedTactics.Domain.Unit;
using RSG;
using Nest.Core.Domain.Data;

public class CharacterDetails : MonoBehaviour
{
    /// <summary>
    /// Card of the hero last loaded. LoadCharacterInformation sets it and LoadParleyCards reads it,
    /// so parley cards can only be loaded after a hero.
    /// </summary>
    HeroDataCard currentHeroDataCard;
    public SessionController SessionController;
    public GameObject CharacterScreenObject;
    [SerializeField][Space] public TextMeshProUGUI CharacterName;
    public TextMeshProUGUI Class;
    public TextMeshProUGUI HealthText;
    public TextMeshProUGUI AttackText;
    public TextMeshProUGUI DefenseText;
    public TextMeshProUGUI SpeedText;
    public TextMeshProUGUI MoveText;
    public TextMeshProUGUI CriticalHitText;
    public TextMeshProUGUI CriticalDamageText;
    public TextMeshProUGUI DodgeText;
    public Image CharacterImage;
    public AbilityObjectUI[] Abilities;
    public RuneObjectUI[] Runes;
    public AbilityObjectUI[] AbilitiesItems;
    public AbilityObjectUI[] Reaction;
    public Tooltip Tooltip;
    public AudioClip SoundOpen;

    [Header("Parley")] public Button Parleybutton;
    public GameObject ParleyPanel;
    public ParleyCardObject[] ParleyCardObjects;


    /// <summary>
    /// True while ExitScene is subscribed to scene loading. Whether OnDisable or a scene load calls
    /// ExitScene first, the unsubscribe and binding removal run once per Initialize.
    /// </summary>
    bool onExitConnected;


    /// <summary>
    /// The binding is passed to the input manager as an enumerator rather than run here; its body
    /// only subscribes when something iterates it.
    /// </summary>
    public void Initialize()
    {
        ResetCharacterScreen();
        if (CharacterScreenObject)
        {
            CharacterScreenObject.SetActive(false);
        }

        if (SessionController.UsesController)
        {
            PersistentInputManager.AddToActionMap(null, BindControllerKeys());
        }

        if (SessionController.UsesController)
        {
            SceneLoader.onSceneLoading += ExitScene;
            onExitConnected = true;
        }
    }

    /// <summary>
    /// Disabling the component takes the bindings off too; the flag makes a later scene load do
    /// nothing.
    /// </summary>
    void OnDisable()
    {
        ExitScene();
    }

    void ExitScene()
    {
        if (onExitConnected)
        {
            onExitConnected = false;
            SceneLoader.onSceneLoading -= ExitScene;
            if (SessionController.UsesController)
            {
                PersistentInputManager.RemoveFromActionMap(null, RemoveControllerKeys());
            }

            if (SessionController.UsesController)
            {
                PersistentInputManager.RemoveFromActionMap(null, RemoveParleyControllerKeys());
            }
        }
    }

    /// <summary>
    /// Puts every slot back to a default: runes emptied, ability, item and reaction slots hidden,
    /// and all of them flagged locked. Navigation later skips any slot still flagged locked. Null
    /// array entries are skipped.
    /// </summary>
    void ResetCharacterScreen()
    {
        if (this.gameObject == null)
        {
            return;
        }

        if (ParleyPanel)
        {
            ParleyPanel.SetActive(false);
        }

        foreach (var r in Runes)
        {
            if (r)
            {
                r.SetEmpty();
            }

            if (r)
            {
                r.isLocked = true;
            }
        }

        foreach (var ability in Abilities)
        {
            if (ability)
            {
                ability.gameObject.SetActive(false);
            }

            if (ability)
            {
                ability.isLocked = true;
            }
        }

        foreach (var abilityitem in AbilitiesItems)
        {
            if (abilityitem)
            {
                abilityitem.gameObject.SetActive(false);
            }

            if (abilityitem)
            {
                abilityitem.isLocked = true;
            }
        }

        foreach (var rea in Reaction)
        {
            if (rea)
            {
                rea.gameObject.SetActive(false);
            }

            if (rea)
            {
                rea.isLocked = true;
            }
        }
    }

    /// <summary>
    /// Convenience overload that shows the Hero held by the data card.
    /// </summary>
    public void LoadCharacterInformation(HeroDataCard hero)
    {
        LoadCharacterInformation(hero.Hero);
    }

    /// <summary>
    /// Order matters: the reset runs first, and the lookup by name sets currentHeroDataCard before
    /// LoadParleyCards needs it. Navigation is built last, once every Setup call has settled which
    /// slots are locked.
    /// </summary>
    public void LoadCharacterInformation(Hero character)
    {
        ResetCharacterScreen();
        // The card found under the hero's name must be a HeroDataCard; the `as` cast yields null
        // otherwise, and the next lines read from it.
        currentHeroDataCard = SessionController.GameDesignCard.GetDataCard(character.Name) as HeroDataCard;
        var herokitdatacard = SessionController.GameDesignCard.GetDataCard(character.HeroKit);
        // The name is wrapped in a TextMeshPro link tag with the id "Character".
        CharacterName.text = $"<link=Character>{currentHeroDataCard.LocalizedDisplayName}</link>";
        Class.text = currentHeroDataCard.LocalisedClass ?? "";

        // FirstOrDefault() gives null when no kit matches, so the null checks below keep the
        // hero's own class name and portrait; a matching kit's class name and portrait win.
        var hkdata = currentHeroDataCard.HeroKits.Where(x => x.Name == character.HeroKit).FirstOrDefault();

        if (hkdata != null)
        {
            Class.text = hkdata.LocalizedDisplayName ?? "";
        }

        if (hkdata != null && hkdata.Portrait != null)
        {
            if (CharacterImage)
            {
                CharacterImage.sprite = hkdata.Portrait;
            }
        }
        else
        {
            if (CharacterImage)
            {
                CharacterImage.sprite = currentHeroDataCard.Portrait;
            }
        }

        // The image is enabled whichever portrait was chosen.
        if (CharacterImage)
        {
            CharacterImage.enabled = true;
        }

        SetupStats(character);
        SetupRunes(character);
        SetupAbilities(character.Abilities, character);
        SetupItems(character.Items, character);
        // The reaction card is looked up by the name of the hero's react ability. If it is not an
        // AbilityDataCard the cast gives null, and SetupReaction leaves the slot hidden.
        var reaction = SessionController.GameDesignCard.GetDataCard(character.ReactAbility.Name) as AbilityDataCard;
        SetupReaction(reaction, character);
        LoadParleyCards();

        SetupHorizontalNavigation();

    }

    /// <summary>
    /// Each stat is read with the UnitAttr enum name as its string key and shown as white rich
    /// text. Only HealthText is checked for null; the other stat fields must be assigned.
    /// </summary>
    void SetupStats(Hero character)
    {
        var hp = character.ValueOf<int>(UnitAttr.MaxHealth.ToString());
        var attack = character.ValueOf<int>(UnitAttr.Attack.ToString());
        var defence = character.ValueOf<int>(UnitAttr.Defense.ToString());
        var speed = character.ValueOf<int>(UnitAttr.Speed.ToString());
        var movementrange = character.ValueOf<int>(UnitAttr.Move.ToString());
        var criticalHitChance = character.ValueOf<int>(UnitAttr.CriticalChance.ToString());
        var criticalHitDamage = character.ValueOf<int>(UnitAttr.CriticalDamageBonus.ToString());
        var defencePhysical = character.ValueOf<int>(UnitAttr.Dodge.ToString());

        if (HealthText)
            HealthText.text = $"<color=white>{hp}</color>";
        AttackText.text = $"<color=white>{attack}</color>";
        DefenseText.text = $"<color=white>{defence}</color>";
        SpeedText.text = $"<color=white>{speed}</color>";
        MoveText.text = $"<color=white>{movementrange}</color>";
        CriticalHitText.text = $"<color=white>{criticalHitChance}</color>";
        CriticalDamageText.text = $"<color=white>{criticalHitDamage}</color>";
        DodgeText.text = $"<color=white>{defencePhysical}</color>";

        var exp = SessionController.CurrentSession.Party.Experience;
        var maxexp = SessionController.CurrentSession.Party.MaxExperience;
    }

    /// <summary>
    /// Two passes. First, every non-null slot is shown empty, and a slot is locked when its counter
    /// passes 3 plus the account's AbilitySlotBonus. With bonus 0, counters 0 to 3 stay open and 4
    /// onward lock; with bonus 1, counter 4 also opens. Second, the hero's abilities fill slots by
    /// array position.
    /// </summary>
    void SetupAbilities(List<AbilityData> abilities, Hero character)
    {
        var i = 0;
        foreach (var ability in Abilities)
        {
            // `continue` skips the increment, so the lock counter counts only non-null slots.
            if (ability == null)
            {
                continue;
            }

            ability.gameObject.SetActive(true);
            ability.SetEmpty();
            if (i > 3 + SessionController.Account.Progression.AbilitySlotBonus)
            {
                ability.SetLocked();
            }

            i++;
        }

        for (var i2 = 0; i2 < abilities.Count; i2++)
        {
            // If there are more abilities than slots, a message is printed and the extra abilities
            // are not shown.
            if (i2 >= Abilities.Length)
            {
                print("Too many abilities to show.");
                return;
            }

            // The first null ability or null slot ends the fill, so every later ability stays
            // empty.
            if (abilities[i2] == null || Abilities[i2] == null)
            {
                return;
            }

            Abilities[i2].gameObject.SetActive(true);
            Abilities[i2].Tooltip = this.Tooltip;
            Abilities[i2].SetupAbilityObject(abilities[i2], character);
        }
    }

    /// <summary>
    /// Same two passes as abilities, but with a base of 1 plus RuneSlotBonus: with bonus 0, two
    /// rune slots stay open. Unlike abilities, a null slot is skipped and filling goes on. Runes
    /// past the end of the array are dropped.
    /// </summary>
    void SetupRunes(Hero hero)
    {
        var i = 0;
        foreach (var rune in Runes)
        {
            if (rune == null)
            {
                continue;
            }

            rune.SetEmpty();
            if (i > 1 + SessionController.Account.Progression.RuneSlotBonus)
            {
                rune.SetLocked();
            }

            i++;
        }

        for (var i2 = 0; i2 < hero.Runes.Count; i2++)
        {
            if (i2 > (Runes.Length - 1))
            {
                break;
            }

            if (Runes[i2] == null)
            {
                continue;
            }

            Runes[i2].Tooltip = this.Tooltip;
            Runes[i2].SetupRuneObject(hero.Runes[i2]);
        }
    }

    /// <summary>
    /// Item i goes into item slot i, so AbilitiesItems needs at least as many entries as the hero
    /// has items. A null item, or one with no AbilityData, leaves its slot hidden from the reset.
    /// </summary>
    void SetupItems(List<UntamedTactics.Overworld.Domain.GameDesign.Loot.Item> items, Hero character)
    {
        for (var i = 0; i < items.Count; i++)
        {
            if (items[i] == null || items[i].AbilityData == null)
            {
                continue;
            }

            AbilitiesItems[i].gameObject.SetActive(true);
            AbilitiesItems[i].Tooltip = this.Tooltip;
            AbilitiesItems[i].SetupAbilityObject(items[i].AbilityData, character);

            
        }
    }

    /// <summary>
    /// Only the first reaction slot is used. With no card or no slot it stays hidden and locked
    /// from the reset.
    /// </summary>
    void SetupReaction(AbilityDataCard reaction, Hero character)
    {
        if (reaction == null || Reaction[0] == null)
        {
            return;
        }
        Reaction[0].gameObject.SetActive(true);
        Reaction[0].Tooltip = this.Tooltip;
        Reaction[0].SetupAbilityObjectReaction(reaction, character);
    }

    /// <summary>
    /// Input System callback form, so it can be subscribed to an action; the context is ignored.
    /// </summary>
    void ToggleParleyPanel(InputAction.CallbackContext c)
    {
        ToggleParleyPanel();
    }

    /// <summary>
    /// Before flipping the panel, the exit-hover handler runs on every item slot, ending any hover
    /// there. Every item slot must be assigned here, since none is null-checked.
    /// </summary>
    public void ToggleParleyPanel()
    {
        foreach (var ability in AbilitiesItems)
        {
            ability.OnExitHover();
        }

        ParleyPanel.SetActive(!ParleyPanel.activeSelf);
    }

    /// <summary>
    /// Hides every card object, then shows one per parley card on currentHeroDataCard, in order.
    /// This needs at least as many card objects as the hero has parley cards.
    /// </summary>
    void LoadParleyCards()
    {
        ParleyCardObjects.ToList()
            .ForEach(card => { card.gameObject.SetActive(false);});

        for (var i = 0; i < currentHeroDataCard.ParleyCards.Count; i++)
        {
            ParleyCardObjects[i].gameObject.SetActive(true);
            ParleyCardObjects[i].SetupCard(currentHeroDataCard.ParleyCards[i], false);
        }
    }

    /// <summary>
    /// Builds one vertical list: the parley button, then the unlocked abilities, reactions, runes
    /// and items. Each button's up and down point to its neighbours and wrap at the ends. With 3
    /// buttons, button 0 goes up to 2 and down to 1, and button 2 goes down to 0. A new Navigation
    /// replaces the whole struct, so any left or right links set before this are cleared.
    /// </summary>
    void SetupHorizontalNavigation()
    {
        List<Button> allButtons = new List<Button>();
        allButtons.Add(Parleybutton);

        Abilities.Where(b => !b.isLocked)
            .ToList()
            .ForEach(x => { allButtons.Add(x.button); });
        
        Reaction.Where(b => !b.isLocked)
            .ToList()
            .ForEach(x => { allButtons.Add(x.button); });

        Runes.Where(b => !b.isLocked)
            .ToList()
            .ForEach(x => { allButtons.Add(x.button); });

        AbilitiesItems.Where(b => !b.isLocked)
            .ToList()
            .ForEach(x => { allButtons.Add(x.button); });

        for (int i = 0; i < allButtons.Count; i++)
        {
            var nav = new Navigation();
            // Explicit mode makes Unity follow only the links set here.
            nav.mode = Navigation.Mode.Explicit;

            if (i > 0)
            {
                nav.selectOnUp = allButtons[i - 1];
            }
            else
            {
                nav.selectOnUp = allButtons[allButtons.Count() - 1];
            }

            if (i < allButtons.Count() - 1)
            {
                nav.selectOnDown = allButtons[i + 1];
            }
            else
            {
                nav.selectOnDown = allButtons[0];
            }

            allButtons[i].navigation = nav;
        }
    }

    /// <summary>
    /// Each bind and remove pair adds and takes away the same method group on one action, so a
    /// removal only matches a callback added by its partner.
    /// </summary>
    public IEnumerator BindParleyControllerKeys()
    {
        PersistentInputManager.s_playerInput.actions["Back"].performed += ToggleParleyPanel;
        yield return null;
    }

    public IEnumerator RemoveParleyControllerKeys()
    {
        PersistentInputManager.s_playerInput.actions["Back"].performed -= ToggleParleyPanel;
        yield return null;
    }

    /// <summary>
    /// Ties the "Character Toggle Parley" action to showing and hiding the parley panel.
    /// </summary>
    public IEnumerator BindControllerKeys()
    {
        PersistentInputManager.s_playerInput.actions["Character Toggle Parley"].performed += ToggleParleyPanel;
        yield return null;
    }

    public IEnumerator RemoveControllerKeys()
    {
        PersistentInputManager.s_playerInput.actions["Character Toggle Parley"].performed -= ToggleParleyPanel;
        yield return null;
    }
}
