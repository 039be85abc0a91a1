/*
 * Debug menu that fast-forwards campaign progress, resets campaign or save data, switches the game
 * version, and fills two lists with buttons that launch any battle or grant any loot item. Start
 * opens every collapsible category and then spawns both button lists. The completion methods write
 * into the campaign and account progression held by SessionController. The choice-unlock methods
 * are layered: each calls the previous chapter's method before adding its own choice keys, so
 * unlocking a later chapter always includes every earlier chapter's choices.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UntamedTactics.Overworld.Domain.GameDesign.WorldSetup;

public class MenuSettingsDebug : MonoBehaviour
{
    public SessionController SessionController;
    /// <summary>
    /// Each entry groups GameObjects that ToggleCategory shows or hides together, found by its
    /// Category string.
    /// </summary>
    public List<ExpandableCategoryUI> Categories = new List<ExpandableCategoryUI>();

    public GameObject ButtonPrefab;
    public Transform ButtonTransform;
    public GameObject LootButtonPrefab;
    public Transform LootButtonTransform;

    /// <summary>
    /// SpawnLootButtons checks only RuneLootingUI; when it is unassigned, no loot buttons are
    /// created.
    /// </summary>
    public RuneLootingUI RuneLootingUI;
    public GemLootingUI GemLootingUI;
    public ItemLootingUI ItemLootingUI;
    public TomeLootingUI TomeLootingUI;
    public QuestRewardUI ResourceUI;

    public void Start()
    {
        // Opens every category at startup, so any State value set in the inspector is overridden.
        Categories.ForEach(c => 
        {
            c.State = true;
            c.Items.ForEach(i => i.SetActive(true));
        });

        SpawnBattleButtons();
        SpawnLootButtons();
    }

    public void ToggleCategory(string category)
    {
        // Takes the first category whose name matches exactly. An unknown name leaves everything
        // unchanged.
        var cat = Categories.FirstOrDefault(c => c.Category == category);
        if (cat == null)
        {
            return;
        }
        cat.State = !cat.State;
        // All items follow the new State, so an item switched on or off elsewhere is brought back
        // in line.
        cat.Items.ForEach(i => i.SetActive(cat.State));
    }

    public void SetDemo()
    {
        SessionController.GameVersion = GameVersion.Demo;
    }

    public void SetFull()
    {
        SessionController.GameVersion = GameVersion.Full;
    }

    public void CompleteCampaign()
    {
        // Marks every chapter complete, then records 4 unlocked chapters in the full version and 2
        // otherwise.
        SessionController.API.Campaign.Chapters.ForEach(c => c.CompleteChapter());
        if (SessionController.IsFullVersion)
        {
            SessionController.Account.Progression.CampaignChaptersUnlocked = 4;
        }
        else
        {
            SessionController.Account.Progression.CampaignChaptersUnlocked = 2;
        }
        // Resolves to the chapter 3 choice set, because the chapter 4 step adds no keys of its
        // own.
        UnlockAllChoices();
        SessionController.API.Progression.CompletedTutorial = true;
        SessionController.API.Progression.CompletedTutorialMap = true;
        SessionController.API.Progression.CompletedTutorialCamp = true;
        SessionController.SaveAccount();
        SceneLoader.Instance.LoadLevel(Level.Run);
    }

    public void CompleteUntilChapter2()
    {
        // Demo builds are left untouched. Otherwise the chapter at index 0 is completed and one
        // chapter is recorded as unlocked.
        if(SessionController.IsDemo)
        {
            return;
        }
        SessionController.API.Campaign.Chapters[0].CompleteChapter();
        UnlockChoicesChapter1();
        SessionController.Account.Progression.CampaignChaptersUnlocked = 1;
        SessionController.SaveAccount();
    }

    public void CompleteUntilChapter3()
    {
        if(SessionController.IsDemo)
        {
            return;
        }
        // Outside the full version, progress goes through CompleteUntilChapter2, which saves. The
        // chapter at index 1 is then completed and the chapter 2 choices are added.
        if(!SessionController.IsFullVersion)
        {
            CompleteUntilChapter2();
            SessionController.API.Campaign.Chapters[1].CompleteChapter();
            UnlockChoicesChapter2();
            return;
        }
        // In the full version, the chapters at indices 0 and 1 are completed and two chapters are
        // recorded as unlocked.
        SessionController.API.Campaign.Chapters[0].CompleteChapter();
        SessionController.API.Campaign.Chapters[1].CompleteChapter();
        UnlockChoicesChapter2();
        SessionController.Account.Progression.CampaignChaptersUnlocked = 2;
        SessionController.SaveAccount();
    }

    public void CompleteUntilChapter4()
    {
        if(SessionController.IsDemo)
        {
            return;
        }
        // Outside the full version this takes the same path as CompleteUntilChapter3, so progress
        // stops at chapter index 1. Only the full version reaches index 2 and three unlocked
        // chapters.
        if(!SessionController.IsFullVersion)
        {
            CompleteUntilChapter2();
            SessionController.API.Campaign.Chapters[1].CompleteChapter();
            UnlockChoicesChapter2();
            return;
        }
        SessionController.API.Campaign.Chapters[0].CompleteChapter();
        SessionController.API.Campaign.Chapters[1].CompleteChapter();
        SessionController.API.Campaign.Chapters[2].CompleteChapter();
        UnlockChoicesChapter3();
        SessionController.Account.Progression.CampaignChaptersUnlocked = 3;
        SessionController.SaveAccount();
    }

    public void CompleteChapter()
    {
        // Picks the choice set by comparing the active chapter's display name with fixed titles.
        // For example, Chapter II: The Merchant King adds the chapter 1 and 2 choices. A null
        // active chapter or any other title adds none.
        if(SessionController.API.Campaign.ActiveChapter?.DisplayName == "Chapter I: A Strange Land")
        {
            UnlockChoicesChapter1();
        }
        else if(SessionController.API.Campaign.ActiveChapter?.DisplayName == "Chapter II: The Merchant King")
        {
            UnlockChoicesChapter2();
        }
        else if(SessionController.API.Campaign.ActiveChapter?.DisplayName == "Chapter III: Uncivil War")
        {
            UnlockChoicesChapter3();
        }
        else if(SessionController.API.Campaign.ActiveChapter?.DisplayName == "Chapter IV: Vengeance")
        {
            UnlockChoicesChapter4();
        }

        // The chapter's data card and a defeated flag are stored on the scene loader before the
        // boss encounter is generated and anything is completed.
        SceneLoader.Instance.lastBossChapter = SessionController.GameDesignCard.GetDataCard(SessionController.API.Campaign.ActiveChapter.Name) as ChapterDataCard;
        SceneLoader.Instance.lastBossDefeated = true;

        // GenerateBossEncounter runs first; only afterwards is LastBossEncounter on the current
        // world flagged complete.
        SessionController.API.GenerateBossEncounter();
        SessionController.API.ForceCompleteSession();
        SessionController.CurrentSession.World.LastBossEncounter.IsComplete = true;
        SessionController.API.Campaign.ActiveChapter?.CompleteChapter();
        SessionController.API.ActiveSession.CompleteSession(true);
        SessionController.API.Progression.CompletedTutorial = true;
        SessionController.API.Progression.CompletedTutorialMap = true;
        SessionController.API.Progression.CompletedTutorialCamp = true;
        SessionController.SaveAccount();
        SceneLoader.Instance.LoadLevel(Level.Run);
    }

    public void UnlockAllChoices()
    {
        // The chapter 4 method adds no choice keys itself, so this yields the combined set for
        // chapters 1 to 3.
        UnlockChoicesChapter4();
    }

    private void UnlockChoicesChapter1()
    {
        SessionController.API.Campaign.AddChoice("C01Q03");
        SessionController.API.Campaign.AddChoice("C01Q06");
    }

    private void UnlockChoicesChapter2()
    {
        UnlockChoicesChapter1();
        SessionController.API.Campaign.AddChoice("C02Q01");
        SessionController.API.Campaign.AddChoice("C02Q02");
        SessionController.API.Campaign.AddChoice("C02Q05");
        SessionController.API.Campaign.AddChoice("C02Q07");
        SessionController.API.Campaign.AddChoice("C02Q09");
    }

    private void UnlockChoicesChapter3()
    {
        UnlockChoicesChapter2();
        SessionController.API.Campaign.AddChoice("C03Q03");
        SessionController.API.Campaign.AddChoice("C03Q07");
        SessionController.API.Campaign.AddChoice("C03Q11");
    }

    private void UnlockChoicesChapter4()
    {
        // Adds nothing beyond the chapter 3 set.
        UnlockChoicesChapter3();
    }

    public void ResetCampaign()
    {
        SessionController.API.Campaign.Reset();
    }

    public void ResetChapter()
    {
        SessionController.API.Campaign.ResetChoices();
        SessionController.API.Campaign.ResetCurrentChapter();

        if(SessionController.API.Campaign.ActiveChapter?.DisplayName == "Chapter II: The Merchant King")
        {
            UnlockChoicesChapter1();
        }
        else if(SessionController.API.Campaign.ActiveChapter?.DisplayName == "Chapter III: Uncivil War")
        {
            UnlockChoicesChapter2();
        }
        else if(SessionController.API.Campaign.ActiveChapter?.DisplayName == "Chapter IV: Vengeance")
        {
            UnlockChoicesChapter3();
        }
        else if(SessionController.API.Campaign.ActiveChapter?.DisplayName == "Chapter 0: The Past")
        {
            UnlockChoicesChapter4();
        }
    }

    public void ClearSaves()
    {
        // Uses a static reset. The two methods below each create a LocalDataController instance
        // and clear only the session or only the account.
        LocalDataController.ResetAccount();
    }

    public void ClearSession()
    {
        var dataController = new LocalDataController();
        dataController.ClearSession();
    }

    public void ClearAccount()
    {
        var dataController = new LocalDataController();
        dataController.ClearAccount();
    }

    public void SpawnBattleButtons()
    {
        // Pool encounters get plain titles; campaign quest battles further down get the yellow
        // campaign title.
        for (int b = 0; b < SessionController.ContentPool.BattleEncounterPool.Count; b++)
        {
            GameObject newButton = Instantiate(ButtonPrefab, ButtonTransform);
            newButton.GetComponent<BattleLoadButton>().SetupButton(SessionController.ContentPool.BattleEncounterPool[b]);
            newButton.GetComponent<BattleLoadButton>().SessionController = SessionController;
        }

        // A campaign with no chapters skips the quest scan.
        if (SessionController.CampaignCard.Chapters.Count == 0) return;

        for (int i = 0; i < SessionController.CampaignCard.Chapters.Count; i++)
        {
            for (int j = 0; j < SessionController.CampaignCard.Chapters[i].Quests.Count; j++)
            {
                var encounter = SessionController.CampaignCard.Chapters[i].Quests[j].Encounter;
                // Only quests whose encounter card is a BattleEncounterDataCard get a button. Its
                // Encounter is cast to BattleEncounter to build the title.
                if (encounter is BattleEncounterDataCard)
                {
                    GameObject newButton = Instantiate(ButtonPrefab, ButtonTransform);
                    if (encounter != null)
                    {
                        newButton.GetComponent<BattleLoadButton>().SetupButton(encounter.Encounter as BattleEncounter, true);
                    }
                    else
                    {
                        newButton.name = "Broken SO";
                        Debug.LogWarning("Broken SessionController.CampaignCard.Chapters[i].Quests[j].Encounter SO");
                    }
                    newButton.GetComponent<BattleLoadButton>().SessionController = SessionController;
                }
            }
        }
    }

    public void SpawnLootButtons()
    {
        Debug.Log("[Debug] Spawning loot buttons.");
        if (RuneLootingUI == null)
        {
            Debug.Log("[Debug] No Looting UI in debug settings. Cannot spawn loot.");
            return;
        }
        // Null entries in the loot pool are skipped, so there can be fewer buttons than pool
        // entries. Each button gets a reference back to this menu and to the controller.
        for (int r = 0; r < SessionController.ContentPool.LootItemPool.Count; r++)
        {
            if (SessionController.ContentPool.LootItemPool[r] != null)
            {
                GameObject newButton = Instantiate(LootButtonPrefab, LootButtonTransform);
                newButton.GetComponent<LootItemDebugButton>().SetupButton(SessionController.ContentPool.LootItemPool[r]);
                newButton.GetComponent<LootItemDebugButton>().MenuSettingsDebug = this;
                newButton.GetComponent<LootItemDebugButton>().SessionController = SessionController;
            }
        }

    }

    [System.Serializable]
    public class ExpandableCategoryUI
    {
        public string Category = "CategoryName";
        public bool State = true;
        public List<GameObject> Items = new List<GameObject>();
    }
}
