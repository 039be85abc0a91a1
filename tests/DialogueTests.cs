using System.Linq;
using Dorrador.DialogueSystem.DataContainers;
using Host;
using UnityEngine;
using Xunit;

/// <summary>Issue 7, branching dialogue: the dialogue box the scenes build (Scenes.BuildDialogueUI), opened as the
/// map, camp and battle open it, and driven with typed commands.</summary>
public class DialogueTests : Fresh
{
    static SessionController Session => Content.Get<SessionController>("SessionController");

    DialogueController controller;

    /// <summary>The title gives the persistent objects, a new run is started as the run selection starts it; the box
    /// is built into the scene and the dialogue opened as the callers do (DialogueCanvas.SetActive, SetupDialogue).</summary>
    string Open(string dialogue)
    {
        Runner.Start();
        Send("wait 2");
        Session.StartNewSession();
        Engine.Build(() => controller = Scenes.BuildDialogueUI(null));
        controller.gameObject.SetActive(true);
        controller.SetupDialogue(Content.Get<DialogueContainer>(dialogue));
        return Send("wait 1", "show");
    }

    static string Line(string shown, string name) =>
        shown.Split('\n').FirstOrDefault(l => l.StartsWith(name + ":")) ?? "";

    [Fact]
    public void ADialogueRunsFromItsEntryNodeAndAChoiceAdvancesItUntilItsEnd()
    {
        string shown = Open("MorningTalk");

        Assert.Contains("SpeakerName: \"Old Hermit\"", shown);
        string text = Line(shown, "DialogueText");
        Assert.Contains("Old Hermit</color> - ", text);
        Assert.Contains("Morning, traveller.", text);
        Assert.Contains("<link=\"purse\">1. Take the purse.</link>", text);
        Assert.Contains("<link=\"leave\">4. Walk away.</link>", text);
        Assert.False(controller.dialogueEnded);

        shown = Send("click Take the purse.", "wait 1", "show");
        Assert.Contains("Take it, and remember who gave it.", Line(shown, "DialogueText"));
        Assert.Contains("Morning, traveller.", Line(shown, "DialogueHistory"));
        Assert.Contains("Take the purse.", Line(shown, "DialogueHistory"));

        shown = Send("click [continue]", "wait 1", "show");
        Assert.True(controller.dialogueEnded);
        Assert.False(Find("DialogueCanvas").activeSelf);
        Assert.DoesNotContain("DialogueText", shown);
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

    [Fact]
    public void AChoiceTakenBeforeIsRecolouredOnTheNextVisit()
    {
        Open("MorningTalk");
        string active = ColorManager.Instance.GetHexColor("linkActive");
        string previously = ColorManager.Instance.GetHexColor("linkSelectedPreviously");
        Assert.NotEqual(active, previously);

        string text = Line(Send("click Ask about the road.", "wait 1", "click 1", "wait 1", "show"), "DialogueText");

        Assert.Contains("Morning, traveller.", text);
        Assert.Contains($"<color=#{previously}><link=\"road\">3. Ask about the road.", text);
        Assert.Contains($"<color=#{active}><link=\"purse\">1. Take the purse.", text);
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
