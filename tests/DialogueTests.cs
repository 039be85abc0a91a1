using System.Linq;
using Dorrador.DialogueSystem.DataContainers;
using Host;
using UnityEngine;
using Xunit;

/// <summary>Branching dialogue: the dialogue box the scenes build (Scenes.BuildDialogueUI), opened as the
/// map, camp and battle open it, and driven with typed commands.</summary>
public class DialogueTests : Fresh
{
    static SessionController Session => Content.Get<SessionController>("SessionController");

    DialogueController controller;

    /// <summary>From the title to the Run scene as typed, whose morning dialogue opens in the scene's dialogue box;
    /// the dialogue under test is then opened in that box as the callers open it (SetupDialogue).</summary>
    string Open(string dialogue)
    {
        Runner.Start();
        Send("wait 2", "click Play", "wait 3");
        controller = Find<DialogueController>();
        controller.SetupDialogue(Content.Get<DialogueContainer>(dialogue));
        return Send("wait 1", "show");
    }

    static string Line(string shown, string name) =>
        shown.Split('\n').FirstOrDefault(l => l.StartsWith(name + ":")) ?? "";

    /// <summary>A new account's first visit of the Run scene plays the tutorial morning: the line with its speaker,
    /// the choices as links; a choice advances and is recoloured when its node comes back; the end closes the box.</summary>
    [Fact]
    public void TheFirstMorningPlaysFromTheStartAndItsChoicesAdvanceItUntilItsEnd()
    {
        Runner.Start();
        string shown = Send("wait 2", "click Play", "wait 3", "show");
        controller = Find<DialogueController>();
        string active = ColorManager.Instance.GetHexColor("linkActive");
        string previously = ColorManager.Instance.GetHexColor("linkSelectedPreviously");

        Assert.Contains("SpeakerName: \"Greycoat\"", shown);
        string text = Line(shown, "DialogueText");
        Assert.Contains("Greycoat</color> - ", text);
        Assert.Contains("You're awake at last.", text);
        Assert.Contains($"<color=#{active}><link=\"camp\">1. Where am I?</link>", text);
        Assert.Contains("<link=\"go\">2. Let's go.</link>", text);

        shown = Send("click Where am I?", "wait 1", "show");
        Assert.Contains("Every run starts and ends by this fire.", Line(shown, "DialogueText"));
        Assert.Contains("Where am I?", Line(shown, "DialogueHistory"));

        text = Line(Send("click [continue]", "wait 1", "show"), "DialogueText");
        Assert.Contains($"<color=#{previously}><link=\"camp\">1. Where am I?", text);
        Assert.Contains($"<color=#{active}><link=\"go\">2. Let's go.", text);

        shown = Send("click Let's go.", "wait 1", "show");
        Assert.True(controller.dialogueEnded);
        Assert.DoesNotContain("DialogueText", shown);
        Assert.Contains("Campaign: \"Campaign\" [button]", shown);
    }

    /// <summary>Once the tutorial is completed (a new chapter-one session clears the flag again), the next morning
    /// is one of the scene's regular dialogues.</summary>
    [Fact]
    public void AfterTheTutorialTheMorningIsARegularDialogue()
    {
        Runner.Start();
        Send("wait 2", "click Play", "wait 3");
        Session.Account.Progression.CompletedTutorial = true;
        Find<RunCycleEnvironment>().ShowMorningDialogueSequence();

        string text = Line(Send("wait 1", "show"), "DialogueText");

        Assert.Contains("I sold a ", text);
    }

    [Fact]
    public void EventsChangeGoldUnlockTheCampaignChoiceAndFinishTheEncounter()
    {
        Open("MorningTalk");
        int finished = 0;
        EventHandler.OnFinishEncounter onFinish = () => finished++;
        EventHandler.Instance.Subscribe(onFinish);
        int gold = Session.API.GetGold();

        string shown = Send("click 1", "wait 1", "show");

        Assert.Equal(gold + 50, Session.API.GetGold());
        Assert.True(Session.API.Campaign.IsChoiceUnlocked("TookPurse", "3"));
        Assert.Equal(3, controller.BattleToStartID);
        string text = Line(shown, "DialogueText");
        // The events ran before the line was built: their results are typed under it.
        Assert.True(text.IndexOf("remember who gave it") < text.IndexOf("You have gained 50 Gold."));
        Assert.Contains("Your choice will not be forgotten.", text);

        Send("click 1", "wait 1");
        Assert.Equal(1, finished);
        EventHandler.Instance.Unsubscribe(onFinish);
    }

    /// <summary>The camp's dialogues share their node ids: a link taken in one is not shown as taken in the next.</summary>
    [Fact]
    public void ALinkCountsAsChosenOnlyInTheDialogueWhereItWasChosen()
    {
        Open("CookCouncilTalk");
        Send("click 1", "wait 1");
        controller.SetupDialogue(Content.Get<DialogueContainer>("DorianBladesTalk"));

        string text = Line(Send("wait 1", "show"), "DialogueText");

        Assert.Contains($"<color=#{ColorManager.Instance.GetHexColor("linkActive")}><link=\"end\">1. ", text);
    }

    [Fact]
    public void PlaceholdersAreFilledFromTheWordListsAndThePhrases()
    {
        string text = Line(Open("RoadsideTale"), "DialogueText");

        Assert.Contains("Well met! I sold a ", text);
        Assert.Matches("a (silver compass|bone flute) to (Orla|Bram) near (Old|Mossy) (Mill|Ford)\\.", text);
        Assert.Contains("The peddler winks.", text);
        Assert.Equal("{nothing} stays", Session.API.ReplacePGText("{nothing} stays"));
    }

    [Fact]
    public void AChoiceWhoseRequirementIsNotMetIsHidden()
    {
        string text = Line(Open("MorningTalk"), "DialogueText");
        Assert.DoesNotContain("Buy the old map.", text);

        Session.API.AwardGold(500, false);
        controller.SetupDialogue(Content.Get<DialogueContainer>("MorningTalk"));
        text = Line(Send("wait 1", "show"), "DialogueText");

        Assert.Contains("<link=\"map\">2. [Gold 500] Buy the old map.</link>", text);
    }

    /// <summary>In the party selection, the pointer over a keyword link (the hero's or the class's name) shows that
    /// card in the tooltip; leaving the text hides it.</summary>
    [Fact]
    public void AKeywordLinkUnderThePointerShowsItsTooltip()
    {
        Runner.Start();
        Send("wait 2", "click Play", "wait 3", "click Let's go.", "click Campaign", "click StartCampaign", "wait 1", "click PortraitGreycoat");

        string shown = Send("hover Greycoat", "wait 1", "show");
        Assert.Contains("TooltipTitle: \"Greycoat\"", shown);
        Assert.Contains("TooltipText: \"A tired wanderer in a grey coat.\"", shown);

        Assert.DoesNotContain("Tooltip", Send("hover PortraitTamsin", "wait 1", "show"));
    }

    /// <summary>From the start to the Lookout's dialogue on the map: the pad's Down highlights a choice and Select
    /// takes it; the controller is on the Dialogue map while the dialogue runs, and leaves it when it ends.</summary>
    [Fact]
    public void ThePadsDialogueActionsPickAChoiceFromTheMap()
    {
        StartRun();
        Send("click Stranglevine Ridge", "wait 3", "click Lookout", "wait 6");
        Assert.Equal("Dialogue", PersistentInputManager.s_playerInput.currentActionMap.name);

        string shown = Send("key Dialogue Option Down", "key Select_Dialogue", "wait 3", "show");

        Assert.Contains("Lookout: \"A voice on the ridge, quest, done\"", shown);
        Assert.DoesNotContain("DialogueText", shown);
        Assert.NotEqual("Dialogue", PersistentInputManager.s_playerInput.currentActionMap.name);
    }
}
