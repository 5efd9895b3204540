/*
 * Exercises the plugin against the stubbed game. A fixture loads it once over a fresh saves folder
 * seeded with a Mage best of 500. Each test then plays finished runs or frames and checks
 * highscores.json or the leaderboard screen. All tests share that folder and the plugin's state,
 * so a character's best may come from an earlier test. For that reason the tab test reads
 * Warrior's expected score back from the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.Saves___Serialization.Progression;
using Assets.Scripts.Utility;
using Newtonsoft.Json;
using SaveLoadWeapons;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Loads the plugin once, as BepInEx does, over a saves folder that already holds Mage's best of 500.
public class LoadedPlugin
{
    /// <summary>
    /// A new folder per test process, with a trailing separator so file names can simply be
    /// appended.
    /// </summary>
    public static readonly string Saves = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + Path.DirectorySeparatorChar;

    public LoadedPlugin()
    {
        Directory.CreateDirectory(Saves);
        File.WriteAllText(Saves + "highscores.json", "{\"Mage\": 500}");
        // Set ahead of Load so the plugin works over the seeded file.
        PersonalLeaderboard.savesDirectory = Saves;
        new PersonalLeaderboard().Load();
    }
}

// One class, so the tests that share the plugin's patches and statics run one after another.
public class PluginTests : IClassFixture<LoadedPlugin>
{
    /// <summary>
    /// The test never registers this mod; constructing it is expected to be enough for the patched
    /// frame calls to reach it.
    /// </summary>
    private class CountingMod : MelonLoader.MelonMod
    {
        public int updates, fixedUpdates;
        public override void OnUpdate() => updates++;
        public override void OnFixedUpdate() => fixedUpdates++;
    }

    private static void Run(ECharacter character, int kills)
    {
        MapProgress progress = new MapProgress();
        progress.SetKills(kills);
        progress.OnRunFinished(character, true, 1);
    }

    private static string SavedJson => File.ReadAllText(LoadedPlugin.Saves + "highscores.json");

    private static int Saved(string character) => JsonConvert.DeserializeObject<Dictionary<string, int>>(SavedJson)[character];

    [Fact]
    public void GameFramesReachTheModsUpdates()
    {
        CountingMod mod = new CountingMod();
        MyTime time = new MyTime();
        time.Update();
        time.FixedUpdate();
        time.FixedUpdate();
        Assert.Equal(1, mod.updates);
        Assert.Equal(2, mod.fixedUpdates);
    }

    [Fact]
    public void FinishedRunsKeepEachCharactersBest()
    {
        // 300 is saved, 250 leaves the file unchanged, 400 replaces it, and the seeded Mage 500
        // stays.
        Run(ECharacter.Warrior, 300);
        Assert.Equal(300, Saved("Warrior"));
        string before = SavedJson;
        Run(ECharacter.Warrior, 250);
        Assert.Equal(before, SavedJson);
        Run(ECharacter.Warrior, 400);
        Assert.Equal(400, Saved("Warrior"));
        Assert.Equal(500, Saved("Mage"));
    }

    [Fact]
    public void BestsSavedBeforeLoadAreReadBack()
    {
        // 499 falls below the seeded 500, so Mage stays at 500 only if Load read the file.
        Run(ECharacter.Mage, 499);
        Assert.Equal(500, Saved("Mage"));
    }

    [Fact]
    public void PersonalTabListsBestsHighestFirst()
    {
        Run(ECharacter.Warrior, 100);
        Run(ECharacter.Rogue, 0);
        LeaderboardUiNew screen = LeaderboardUiNew.Show();
        // Single also fails if an earlier Show left a second B_Effects, since the stub scene keeps
        // every object.
        GameObject personal = UnityEngine.Object.FindObjectsOfType<GameObject>(true).Single(g => g.name == "B_Effects");
        Assert.True(personal.activeSelf);
        Assert.Equal("Personal", personal.GetComponent<MyButtonTabs>().text.GetComponent<TextMeshProUGUI>().m_text);

        // Stale text in the last row checks that the click clears the rows beyond the bests.
        screen.leaderboardEntries[9].playerName.SetText("stale");
        personal.GetComponent<Button>().onClick.Invoke();

        LeaderboardEntryUi[] rows = screen.leaderboardEntries;
        // Rogue's run of 0 kills yields no row, so the third row is empty.
        Assert.Equal(new[] { "Mage", "Warrior", "" }, rows.Take(3).Select(r => r.playerName.m_text));
        Assert.Equal("500", rows[0].score.m_text);
        Assert.Equal(Saved("Warrior").ToString(), rows[1].score.m_text);
        Assert.Equal("WarriorIcon", rows[1].characterIcon.texture.name);
        Assert.Equal("WarriorIcon", rows[1].playerIcon.texture.name);
        Assert.All(rows.Skip(2), r => Assert.Equal("", r.playerName.m_text + r.score.m_text + r.characterIcon.texture?.name));
        // The Personal tab is selected as index 2, after Global and Friends.
        Assert.Equal(2, screen.leaderboardTypeButtons.selected);
        Assert.Same(personal.GetComponent<MyButtonTabs>(), screen.leaderboardTypeButtons.buttons[2]);
    }
}
