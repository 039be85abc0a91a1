/*
 * Round-trips saves through LocalDataController, using account.sav and session.sav in the test's
 * data directory. One test saves a populated run and checks that subtypes, a shared reference and
 * attribute value types come back as they were. Another checks that absent or malformed files load
 * as null. A third checks which files ClearSession and ResetAccount delete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Steamworks;
using UnityEngine;
using UntamedTactics.Overworld.Domain;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using UntamedTactics.Overworld.Domain.GameDesign.WorldSetup;
using UntamedTactics.Overworld.Domain.Other;
using UntamedTactics.Overworld.Domain.SaveState;
using Xunit;

public class SaveTests : Fresh
{
    string AccountFile => Path.Combine(DataDir, "account.sav");
    string SessionFile => Path.Combine(DataDir, "session.sav");

    [Fact]
    public async Task SavedRunLoadsBackWithItsConcreteTypes()
    {
        var hero = new Hero { Name = "Hero01", Level = 2 };
        hero.Runes.Add(new Rune { Name = "Rune01", Rarity = Rarity.Rare });
        hero.UpdateValue("Health", 12);
        hero.UpdateValue("Kind", Encounter.EncounterType.Event);
        var battle = new BattleEncounter { Name = "Battle01", WinCondition = WinCondition.DefeatElites };
        // The same BattleEncounter is both the current encounter and the world's last boss, so the
        // load must rebuild one shared object and not two copies.
        var session = new Session { Party = new Party(), World = new World { LastBossEncounter = battle }, CurrentEncounter = battle };
        session.Party.Heroes.Add(hero);

        await new LocalDataController().SaveSession(session);
        Assert.True(File.Exists(SessionFile));
        var loaded = await new LocalDataController().LoadSession();

        var loadedHero = loaded.Party.Heroes[0];
        // IsType rejects subclasses as well, so this proves the slot came back as exactly
        // BattleEncounter.
        var loadedBattle = Assert.IsType<BattleEncounter>(loaded.CurrentEncounter);
        Assert.Equal(WinCondition.DefeatElites, loadedBattle.WinCondition);
        Assert.Same(loadedBattle, loaded.World.LastBossEncounter);
        Assert.Equal(Rarity.Rare, Assert.IsType<Rune>(loadedHero.Runes[0]).Rarity);
        Assert.IsType<int>(loadedHero.Attributes["Health"]);
        Assert.Equal(Encounter.EncounterType.Event, loadedHero.Attributes["Kind"]);
    }

    [Fact]
    public async Task MissingOrUnreadableSavesLoadAsNull()
    {
        var data = new LocalDataController();
        Assert.False(await data.HasAccount());
        Assert.Null(await data.LoadAccount());
        Assert.Null(await data.LoadSession());

        // Garbage is written first so that the valid account saved by a second controller has to
        // overwrite it.
        File.WriteAllText(AccountFile, "{ not a save");
        await new LocalDataController().SaveAccount(new Account());
        // A valid account file copied under the session name must still be refused as a session.
        File.Copy(AccountFile, SessionFile);
        // The controller that returned null earlier now finds the account, so each load reads the
        // file again.
        Assert.NotNull(await data.LoadAccount());
        Assert.Null(await data.LoadSession());
        File.WriteAllText(AccountFile, "{ not a save");
        Assert.Null(await data.LoadAccount());
    }

    [Fact]
    public async Task ClearSessionKeepsTheAccountAndResetAccountRemovesBoth()
    {
        var data = new LocalDataController();
        await data.SaveAccount(new Account());
        await data.SaveSession(new Session());
        await data.ClearSession();
        Assert.True(await data.HasAccount());
        Assert.False(await data.HasSession());

        await data.SaveSession(new Session());
        // ResetAccount is static and needs no instance.
        LocalDataController.ResetAccount();
        Assert.False(File.Exists(AccountFile));
        Assert.False(File.Exists(SessionFile));
    }
}
