// Plays the host's part: BepInEx loads the plugin from the game's folder, then the game ends the runs given as
// CHARACTER=KILLS arguments and shows its leaderboard screen, where a player presses the Personal tab.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Scripts.Saves___Serialization.Progression;
using BepInEx;
using BepInEx.Logging;
using SaveLoadWeapons;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Relative paths resolve against the program's folder wherever it is launched from.
Directory.SetCurrentDirectory(AppContext.BaseDirectory);

BepInPlugin info = typeof(PersonalLeaderboard).GetCustomAttribute<BepInPlugin>();
new ManualLogSource("BepInEx").LogInfo($"Loading [{info.Name} {info.Version}]");
new PersonalLeaderboard().Load();

foreach (string run in args)
{
    // Each argument is CHARACTER=KILLS, e.g. Mage=500; Enum.Parse needs the exact, case-sensitive
    // name, and a missing '=' throws.
    string[] parts = run.Split('=');
    MapProgress progress = new MapProgress();
    progress.SetKills(int.Parse(parts[1]));
    progress.OnRunFinished(Enum.Parse<ECharacter>(parts[0]), true, 1);
}

LeaderboardUiNew screen = LeaderboardUiNew.Show();
// true also finds inactive objects, since Show builds B_Effects inactive.
GameObject personal = UnityEngine.Object.FindObjectsOfType<GameObject>(true).First(g => g.name == "B_Effects");
personal.GetComponent<Button>().onClick.Invoke();

Console.WriteLine($"Button: {personal.GetComponent<MyButtonTabs>().text.GetComponent<TextMeshProUGUI>().m_text}");
Console.WriteLine($"Selected tab: {screen.leaderboardTypeButtons.selected}");
foreach (LeaderboardEntryUi row in screen.leaderboardEntries)
{
    Console.WriteLine($"{row.playerName.m_text,-8} {row.score.m_text,5}  {row.characterIcon.texture?.name}");
}
