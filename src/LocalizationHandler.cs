/*
 * Turns data assets, dialogue graphs and plain UI strings into display text through I2
 * Localization, using one persistent MonoBehaviour reached through the lazily created Instance.
 * Each Get method builds a lookup key from a prefix, an optional localization id, a cleaned asset
 * name and sometimes an index. It then passes the key and the asset's own text to LocalizeTerm,
 * which returns that fallback text whenever localisation is off or the key is unusable. The static
 * flag LocalizationManager.localisationActivated, copied from the session controller once it
 * exists, decides which path each method takes. Most results then swap "||" for a newline and '@'
 * for a double quote.
 */
using I2.Loc;
using Dorrador.DialogueSystem.DataContainers;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public class LocalizationHandler : MonoBehaviour
{
    /// <summary>
    /// Scratch value that every LocalizeTerm call overwrites before using it, so it carries no
    /// state from one call to the next.
    /// </summary>
    private LocalizedString localizedString = "";
    /// <summary>
    /// Each key builder turns this character into a space and then strips all spaces, so it never
    /// appears in a key; for example "Frog;Talk" becomes "FrogTalk".
    /// </summary>
    public char Delimiter = ';';
    /// <summary>
    /// Backing field read and written by the Instance property.
    /// </summary>
    private static LocalizationHandler instance;
    /// <summary>
    /// GetDialogueResponse compares a port name against these labels after trimming it, using
    /// exact, case-sensitive matching. A match is translated as a plain term through Localize
    /// instead of through a per-node key.
    /// </summary>
    public static string[] responseExclusionString = new string[] { "[End Dialogue]", "[continue]", "Next", "Choice 1", "[end]", "[end dialogue]", "[end battle]", "[start battle]", "…", "[end event]", "...", "[Map]" };
    /// <summary>
    /// Fixed keyword terms, static so they exist without any LocalizationHandler instance.
    /// </summary>
    public static string[] datacardKeywords =
{
        "Physical",
"Magical",
"Mental",
"Neutral",
"damage",
"Applies",
"self",
"On self",
"turn",
"turns",
"and",
"Health",
"Attack",
"Defense",
"Dodge",
"Critical",
"Speed",
"Move",
"Crit. Damage",
"Crit. Chance",
"Critical Damage",
"Critical Chance",
"You have unlocked",
"Echoes",
"can now be found",
"Gold",
"Gem",
"Rune",
"Scroll",
"Tome",
"Bonus Experience",
"Reward",
"COMPLETED",
"Cost",
"for",
                };
    /// <summary>
    /// Fixed list of interface and gameplay phrases, shared statically like datacardKeywords.
    /// </summary>
    public static string[] ingameKeywords = { "Replay Tutorials", "The Beginning", "New Game", "Continue Game", "Continue", "continue", "Play", "Settings", "Exit", "Exit Game", "Quit Run", "Main Menu", "Restart Battle", "Video", "Audio", "Gameplay", "Language", "Account", "Resolution", "Display Mode", "Brightness", "Music Volume", "Ambient Volume", "Voice Volume", "Effects Volume", "Abilities Volume", "Gameplay", "Animation Speed", "Controls", "Language", "Credits", "Press any button to continue", "Mouse Lock, fullscreen only", "New Game", "Wishlist on Steam", "Discuss on Discord", "Give Feedback", "Reset to default", "Camera Shake", "Objectives", "Main Objective", "Status Effects", "Master Volume", "Fullscreen", "Borderless", "Windowed", "Info", "App Version", "Camera Move Speed", "Reset Account Progress", "Streamer Demo Version", "Demo Version", "Version", "keyboard", "gamepad", "Press a key", "button", "Reset Keybindings", "Change Difficulty", "Back", "Scolling  instant", "Controller Support", "Camera Zoom Speed", "Unlock", "Unlock!", "Wall of Wisdom", "Wisdom", "Unlock unique upgrades", "required to unlock", "Level", "Rare", "Epic", "Legendary", "Elite", "Buy Gems & Potions", "Buy Forbidden Artifacts", "Buy Runes & Tomes", "Story Complete!", "Story Rewards", "Orb", "Item", "Class", "Ability", "out of", "Click anywhere to continue",
 "Start a new", "run", "Adventure", "Campaign", "Yes", "No", "Tell you a story", "Beginner", "Expert", "Tactician", "Difficulty", "Adventurer", "Press any key to skip", "Fast Forward", "A place to rest your feet, meet your friends and spend your hard-earned Gold.", "Hero", "Unit", "not found in database", "Shrine", "Obstacle", "Loot", "Something made for picking up. Perhaps try walking over it?", "Unit not found in database", "Reaction", "Interactable", "Resistances", "Reset Account", "Victory", "Player Turn", "Defeat all enemies", "Defeat the Elite enemy", "Escape the area with all Heroes alive", "enemies", "Defeat", "Retry Battle", "Skip upgrade", "Skip", "Select a Hero", "enemy", "player", "Strong", "Weak", "Immune", "Runes", "Parley Ready!", "No Damage", "Push", "Resist", "Miss", "Reaction triggered", "CRITICAL!", "Wet", "Current Gold", "Tab", "Difficulty Level", "World Map", "Achievement Unlocked!", "Collision Damage", "Choose Parley target", "End Turn", "GEM GAINED!", "RUNE GAINED!", "POTION GAINED!", "TOME GAINED!", "Power", "RESISTED", "IMMUNE", "STRONG", "WEAK", "Healing", "CRIT", "ERROR: No ability type!", "Potion", "Talk to this Animal.", "Do you want to equip", "in this slot?", "Do you want to replace", "by buying", "with", "Click here to assign Rune to this slot.", "Assigns", "to this slot.", "Replaces", "Defeat the Boss", "Collect Reward", "???", "Traveller", "Event", "Character Event", "Defeat Leader", "Escape", "Escort", "Defeat X", "Available encounter", "enabled for selection.", "Missing Encounter", "has grown stronger!", "Welcome, traveller.", "Dodge Chance", "Choose an Ability to replace", "Choose a Reaction to replace", "Choose a Rune to replace", "Salvage for", "Common", "Do you want to purchase", "Do you want to assign", "Do you want to salvage", "end dialogue", "End dialogue", "Next", "Choice 1", "end", "end battle", "start battle", "end event", "Map", "Statue", "Coin", "Lost Soul", "Frog", "Angered Tiger", "Totem", "Snake", "grew stronger through reflection", "You have gained", "You have lost", "Your choice will not be forgotten.", "the enemy!", "You", "Something is different, but you're not sure what exactly..", "They joined you in battle.", "They moved to your Camp.", "They ran away from battle.", "They gave you bonus loot.", "They took massive Mental damage.", "Pull", "Dialogue",  "Chosen Upgrade",  "Current Reaction", "Current Abilities", "Current Runes", "Other", "Heal", "Starting Gold", "Escape from combat.", "Interact with an object.", "Target an Animal to have a mostly civil conversation.", "Interact", "parley", "Rune Recipes Discovered", "Gem Recipes Discovered", "Artefacts Remaining", "Do you wish to craft", "Artefacts", "Venture forth and leave the Camp?", "Tribute Chest", "Camp", "Defeat All", "Defeat Boss", "Battle", "XP", "LEVEL UP!", "HP", "Do you want to use", "on this character?", "gained", "Experience Gained", "Charming Joke", "Personality", "None", "Fearful", "Enthusiastic", "Calm", "Grumpy", "Insecure", "Experience", "Equipment", "Quests", "Encounters", "Bosses", "Sand", "Grass", "Rocks", "Ground", "Water", "Spikes", "Bush", "Ooze", "Tile", "Shock", "Portal", "Range", "All Directions", "Targets Self", "Single-Target Melee", "Targets all in Melee Range", "Targets Self", "Area", "Cast Range", "Line", "Complete 2 Regions and defeat the Boss.", "Defend the Wilds", "Click to assign Rune"};
    /// <summary>
    /// Lazy singleton: a read with no registered instance creates a new GameObject carrying this
    /// component and marks it to survive scene loads, so the getter never returns null.
    /// </summary>
    public static LocalizationHandler Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameObject("LocalizationHandler").AddComponent<LocalizationHandler>();
                DontDestroyOnLoad(instance.gameObject);
            }
            return instance;
        }
        // Private setter; only Start registers an instance through it.
        private set { instance = value; }
    }

    /// <summary>
    /// Asks I2 Localization for its language list on each read; nothing is cached here.
    /// </summary>
    public System.Collections.Generic.List<string> Languages
    {
        get
        {
            return LocalizationManager.GetAllLanguages(true);
        }
    }

    /// <summary>
    /// Only the object registered as Instance is kept. Any other copy destroys its GameObject and
    /// returns before the coroutine starts, so only one object reads the session flag.
    /// </summary>
    private void Start()
    {
        if (Instance != null && Instance.gameObject != null && Instance.gameObject != this.gameObject)
        {
            Destroy(this.gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(this.gameObject);

        StartCoroutine(CheckForSessionController());
    }

    /// <summary>
    /// Polls once per frame, at end of frame, until SceneLoader.Instance exists, then copies the
    /// session's IsLocalized into the static flag the Get methods check. Until then the flag keeps
    /// whatever value it already had.
    /// </summary>
    IEnumerator CheckForSessionController()
    {
        while (SceneLoader.Instance == null)
        {
            yield return new WaitForEndOfFrame();
        }
        LocalizationManager.localisationActivated = SceneLoader.Instance.SessionController.IsLocalized;
    }

    /// <summary>
    /// Switches I2's current language only when the name is known; an unknown name logs a warning
    /// and leaves the current language unchanged.
    /// </summary>
    public void SetLanguage(string language)
    {
        if (LocalizationManager.HasLanguage(language, true, true, true))
        {
            LocalizationManager.CurrentLanguage = language;
        }
        else
        {
            Debug.LogWarning("[Localization] Language " + language + " is not supported.");
        }
    }

    /// <summary>
    /// The key is "Dialogue_" plus the cleaned container name, "_" and the node GUID, with the
    /// node's text as fallback. There is no localisation-off branch here; LocalizeTerm returns the
    /// fallback in that case and the replacements still run. Empty text returns "" before any key
    /// is built.
    /// </summary>
    public static string GetDialogueText(DialogueNodeData card, DialogueContainer container)
    {
        if (card == null)
        {
            Debug.LogWarning("<color=red>Datacard = null</color>");
            return "";
        }
        if (card.DialogueText == "")
        {
            return "";
        }
        // Delimiter and newlines become spaces, backticks become apostrophes, then all spaces are
        // removed. For example "Frog Talk;\nPart`2" gives "FrogTalkPart'2".
        string sourceName = container.name.Replace(Instance.Delimiter, ' ').Replace('\n', ' ').Replace('`', '\'').Replace(" ", "");
        string dialogueString = Instance.LocalizeTerm("Dialogue_" + sourceName + "_" + card.NodeGUID, card.DialogueText);
        // "||" marks a line break, '@' a double quote, and a left single quotation mark becomes a
        // straight apostrophe. For example "Hi||@Go@" becomes Hi, a newline, then Go in double
        // quotes.
        dialogueString = dialogueString.Replace("||", "\n").Replace('@', '"').Replace('‘', '\'');
        return dialogueString;
    }

    /// <summary>
    /// Returns the node's speaker as stored; no key is built and no translation is attempted.
    /// </summary>
    public static string GetDialogueSpeakerName(DialogueNodeData card, DialogueContainer container)
    {
        if (card == null)
        {
            Debug.LogWarning("<color=red>Datacard = null</color>");
            return "";
        }
        return card.Speaker;
    }

    /// <summary>
    /// listNumber is the response's zero-based position, but the key stores it one-based, so the
    /// first response's key ends in "_1".
    /// </summary>
    public static string GetDialogueResponse(NodeLinkData card, DialogueContainer container, int listNumber)
    {
        if (card == null)
        {
            Debug.LogWarning("<color=red>Datacard = null</color>");
            return "";
        }
        // Trim() lets " [end] " match "[end]", but matching is case-sensitive, so "[End]" would
        // not match.
        if (responseExclusionString.Any(item => item == card.PortName.Trim()))
        {
            // Localize strips the brackets, translates the bare label and wraps the result in
            // brackets again.
            return LocalizationHandler.Localize(card.PortName.Trim());
        }

        string sourceName = container.name.Replace(Instance.Delimiter, ' ').Replace('\n', ' ').Replace('`', '\'').Replace(" ", "");
        string responseString = Instance.LocalizeTerm("Response_" + sourceName + "_" + card.BaseNodeGUID + "_" + (listNumber+1), card.PortName);
        responseString = responseString.Replace("||", "\n").Replace('@', '"').Replace('‘', '\'');

        return responseString;
    }

    /// <summary>
    /// When localisation is off, the card's LocalizedQuestion field is returned; Question serves
    /// only as the fallback on the key path. The key is "Parley_" plus LocalizationId, "_", the
    /// cleaned name and "_Question".
    /// </summary>
    public static string GetParleyQuestion(ParleyCardDataCard card)
    {
        if (card == null)
        {
            Debug.LogWarning("<color=red>Datacard = null</color>");
            return "";
        }
        if (!LocalizationManager.localisationActivated)
        {
            return card.LocalizedQuestion;
        }
        // The trailing Trim() also drops any tabs or other whitespace left at the ends after the
        // spaces are removed.
        string sourceName = card.name.Replace(Instance.Delimiter, ' ').Replace('\n', ' ').Replace('`', '\'').Replace(" ", "").Trim();
        string question = Instance.LocalizeTerm("Parley_" + card.LocalizationId + "_" + sourceName + "_Question", card.Question);
        question = question.Replace("||", "\n").Replace('@', '"');
        return question;
    }

    /// <summary>
    /// listNumber indexes card.Answers directly on both paths and must be in range. Here the key
    /// keeps it zero-based, so the first answer's key ends in "_Answer_0", unlike
    /// GetDialogueResponse.
    /// </summary>
    public static string GetParleyAnswer(ParleyCardDataCard card, int listNumber)
    {
        if (card == null)
        {
            Debug.LogWarning("<color=red>Datacard = null</color>");
            return "";
        }
        if (!LocalizationManager.localisationActivated)
        {
            return card.Answers[listNumber];
        }
        string sourceName = card.name.Replace(Instance.Delimiter, ' ').Replace('\n', ' ').Replace('`', '\'').Replace(" ", "").Trim();
        string answer = Instance.LocalizeTerm("Parley_" + card.LocalizationId + "_" + sourceName + "_Answer_" + listNumber, card.Answers[listNumber]);
        answer = answer.Replace("||", "\n").Replace('@', '"');

        return answer;
    }

    /// <summary>
    /// Instance method that uses this object's Delimiter. The name is translated without the "||"
    /// and '@' expansion that the longer texts get.
    /// </summary>
    public string GetSODisplayName(DataCard card)
    {
        if (card == null)
        {
            Debug.LogWarning("<color=red>Datacard = null</color>");
            return "";
        }
        if (!LocalizationManager.localisationActivated)
        {
            return card.DisplayName;
        }
        
        string sourceName = card.name.Replace(Delimiter, ' ').Replace('\n', ' ').Replace('`', '\'').Replace(" ","");
        string displayName = LocalizeTerm("SO_" + card.LocalizationId + "_" + sourceName, card.DisplayName);
        return displayName;
    }

    /// <summary>
    /// The key ends in "_Desc". An empty description returns "" before any key is built only when
    /// localisation is on; when it is off, the raw field is returned as is.
    /// </summary>
    public string GetSODescription(DataCard card)
    {
        if (card == null)
        {
            Debug.LogWarning("<color=red>Datacard == null</color>");
            return "";
        }
        if (!LocalizationManager.localisationActivated)
        {
            return card.Description;
        }
        if (card.Description == "")
        {
            return "";
        }

        string sourceName = card.name.Replace(Delimiter, ' ').Replace('\n', ' ').Replace('`', '\'').Replace(" ", "");
        string description = LocalizeTerm("SO_" + card.LocalizationId + "_" + sourceName + "_Desc", card.Description);
        description = description.Replace("||", "\n").Replace('@', '"');
        return description;
    }

    /// <summary>
    /// Same flow as GetSODescription, with the "_Flavr" suffix and FlavorDescription as the source
    /// text.
    /// </summary>
    public string GetSOFlavorText(DataCard card)
    {
        if (card == null)
        {
            Debug.LogWarning("<color=red>Datacard = null</color>");
            return "";
        }
        if (!LocalizationManager.localisationActivated)
        {
            return card.FlavorDescription;
        }
        if (card.FlavorDescription == "")
        {
            return "";
        }

        string sourceName = card.name.Replace(Delimiter, ' ').Replace('\n', ' ').Replace('`', '\'').Replace(" ", "");
        string flavorText = LocalizeTerm("SO_" + card.LocalizationId + "_" + sourceName + "_Flavr", card.FlavorDescription);
        flavorText = flavorText.Replace("||", "\n").Replace('@', '"');

        return flavorText;
    }

    /// <summary>
    /// When localisation is off the card is cast to UnitDataCard, so the card must be one; the
    /// as-cast yields null for any other type. The key path reads Class from DataCard itself and
    /// adds no markup expansion.
    /// </summary>
    public string GetSOClassText(DataCard card)
    {
        if (card == null)
        {
            Debug.LogWarning("No SO datacard found for localisation");
            return "";
        }
        if (!LocalizationManager.localisationActivated)
        {
            return (card as UnitDataCard).Class;
        }
        if (card.Class == "")
        {
            return "";
        }

        string sourceName = card.name.Replace(Delimiter, ' ').Replace('\n', ' ').Replace('`', '\'').Replace(" ", "");
        string classText = LocalizeTerm("SO_" + card.LocalizationId + "_" + sourceName + "_Class", card.Class);

        return classText;
    }

    /// <summary>
    /// The key is "Parley_" plus LocalizationId, "_", the cleaned name and "_DPrefix" followed
    /// directly by the index, for example "_DPrefix2". listNumber must be a valid index into
    /// DialoguePrefixes.
    /// </summary>
    public static string GetDialoguePrefix(UnitDataCard card, int listNumber)
    {
        if (card == null)
        {
            Debug.LogWarning("<color=red>Datacard = null</color>");
            return "";
        }
        if (!LocalizationManager.localisationActivated)
        {
            return card.DialoguePrefixes[listNumber];
        }

        string sourceName = card.name.Replace(Instance.Delimiter, ' ').Replace('\n', ' ').Replace('`', '\'').Replace(" ", "").Trim(); ;
        string dialoguePrefix = Instance.LocalizeTerm("Parley_" + card.LocalizationId + "_" + sourceName + "_DPrefix" + listNumber, card.DialoguePrefixes[listNumber]);
        dialoguePrefix = dialoguePrefix.Replace("||", "\n").Replace('@', '"');
        return dialoguePrefix;
    }

    /// <summary>
    /// Mirrors GetDialoguePrefix, reading DialogueSuffixes and using the "_DSufix" suffix.
    /// </summary>
    public static string GetDialogueSufix(UnitDataCard card, int listNumber)
    {
        if (card == null)
        {
            Debug.LogWarning("<color=red>Datacard = null</color>");
            return "";
        }
        if (!LocalizationManager.localisationActivated)
        {
            return card.DialogueSuffixes[listNumber];
        }

        string sourceName = card.name.Replace(Instance.Delimiter, ' ').Replace('\n', ' ').Replace('`', '\'').Replace(" ", "").Trim(); ;
        string dialogueSufix = Instance.LocalizeTerm("Parley_" + card.LocalizationId + "_" + sourceName + "_DSufix" + listNumber, card.DialogueSuffixes[listNumber]);
        dialogueSufix = dialogueSufix.Replace("||", "\n").Replace('@', '"');

        return dialogueSufix;
    }

    /// <summary>
    /// Takes a raw name rather than a card, so there is no null check and no localisation-off
    /// branch beyond LocalizeTerm's own. The cleaning also drops straight apostrophes, including
    /// those made from backticks, so "Tiger`s Den" becomes "TigersDen".
    /// </summary>
    public string GetVoiceoverDialogueText(string dialogueCardName, int listNumber, string defaultText)
    {
        string sourceName = dialogueCardName.Replace(Delimiter, ' ').Replace('\n', ' ').Replace('`', '\'').Replace(" ", "").Replace("'", "");
        string voiceoverString = LocalizeTerm("VoiceOver_" + sourceName + "_" + listNumber, defaultText);

        voiceoverString = voiceoverString.Replace("||", "\n").Replace('@', '"');

        return voiceoverString;

    }

    /// <summary>
    /// Cleans the name the same way as GetVoiceoverDialogueText and uses the "Barks_" prefix. The
    /// cleaned name is also written to the console on every call.
    /// </summary>
    public string GetBuildingBarksText(string buildingCardName, int listNumber, string defaultText)
    {
        string sourceName = buildingCardName.Replace(Delimiter, ' ').Replace('\n', ' ').Replace('`', '\'').Replace(" ", "").Replace("'", "");
        print(sourceName);
        string barksString = LocalizeTerm("Barks_" + sourceName + "_" + listNumber, defaultText);

        barksString = barksString.Replace("||", "\n").Replace('@', '"');

        return barksString;

    }

    /// <summary>
    /// Translates a plain term. When localisation is off the input is returned untouched. When it
    /// is on, every square bracket is stripped and, if any were present, the translation is wrapped
    /// in one pair, so "[end battle]" becomes "[" plus the translation of "end battle" plus "]".
    /// </summary>
    public static string Localize(string input)
    {
        if (!LocalizationManager.localisationActivated)
        {
            return input;
        }
        if (input == "")
        {
            return "";
        }
        string clean = input.Replace("[", "").Replace("]", "");
        if (clean != input)
        {
            return "[" + Instance.LocalizeTerm(clean, clean) + "]";
        }
        else
        {
            return Instance.LocalizeTerm(input, input);
        }
    }

    /// <summary>
    /// Central lookup that every method above calls. When localisation is off it returns
    /// defaultValue. When it is on, the term is stored in the LocalizedString field and converting
    /// that field back to string performs the I2 lookup.
    /// </summary>
    public string LocalizeTerm(string text, string defaultValue = "")
    {
        if (!LocalizationManager.localisationActivated)
        {
            return defaultValue;
        }
        localizedString = text;

        // Every prefixed key built in this class contains an underscore, so those calls return
        // their fallback text here, or "" when the fallback is empty. Only underscore-free terms,
        // such as the plain ones from Localize, reach the lookup below.
        if (string.IsNullOrEmpty(localizedString) || localizedString.ToString().Contains("_"))
        {//Don't localise placeholder terms
            if (!string.IsNullOrEmpty(defaultValue))
            {
                return defaultValue;
            }
            return "";
        }
        else
        {
            // The implicit conversion of LocalizedString to string yields the translation for the
            // stored term.
            return localizedString;
        }
    }
}
