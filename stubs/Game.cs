// Stand-in for the game (its Assembly-CSharp): the run's progress, the frame clock and the leaderboard screen, no scenes and no art.
using System.Linq;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public enum ECharacter
{
    Warrior,
    Mage,
    Rogue
}

namespace Assets.Scripts.Saves___Serialization.Progression
{
    public class MapProgress
    {
        public int kills;
        public ECharacter character;
        public bool victory;
        public int tier;

        // The game calls these two at the end of a run; NoInlining keeps them patchable, as the game's native methods are.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetKills(int kills) => this.kills = kills;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnRunFinished(ECharacter character, bool victory, int tier)
        {
            this.character = character;
            this.victory = victory;
            this.tier = tier;
        }
    }
}

namespace Assets.Scripts.Utility
{
    public class MyTime
    {
        // The game calls these every frame and every fixed frame.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FixedUpdate()
        {
        }
    }
}

public class CharacterData
{
    public Texture icon;
}

public class DataManager : MonoBehaviour
{
    // A blank placeholder icon named for the character.
    public CharacterData GetCharacterData(ECharacter character) =>
        new CharacterData { icon = new Texture { name = character + "Icon" } };
}

public class MyButtonTabs : MonoBehaviour
{
    public GameObject text;
}

public class MyButtonTabsGroup : MonoBehaviour
{
    public MyButtonTabs[] buttons;
    public int selected;

    public void ButtonPressed(int index) => selected = index;
}

public class LeaderboardEntryUi : MonoBehaviour
{
    public TextMeshProUGUI playerName;
    public TextMeshProUGUI score;
    public RawImage characterIcon;
    public RawImage playerIcon;

    public void Clear()
    {
        playerName.SetText("");
        score.SetText("");
        characterIcon.texture = null;
        playerIcon.texture = null;
    }
}

public class LeaderboardUiNew : MonoBehaviour
{
    public MyButtonTabsGroup leaderboardTypeButtons;
    public LeaderboardEntryUi[] leaderboardEntries;

    // The online scores the game would load here cannot be had.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Refresh()
    {
    }

    // What the game builds when it shows the leaderboard screen.
    public static LeaderboardUiNew Show()
    {
        LeaderboardUiNew screen = new GameObject("LeaderboardUi").AddComponent<LeaderboardUiNew>();
        screen.leaderboardTypeButtons = Child<MyButtonTabsGroup>(screen.transform, "LeaderboardTypeButtons");
        screen.leaderboardTypeButtons.buttons = new[] { "B_Global", "B_Friends" }.Select(name => Tab(screen.leaderboardTypeButtons.transform, name)).ToArray();
        Tab(screen.leaderboardTypeButtons.transform, "B_Effects").gameObject.SetActive(false);
        screen.leaderboardEntries = Enumerable.Range(0, 10).Select(i => Row(screen.transform, "Entry" + i)).ToArray();
        new GameObject("DataManager").AddComponent<DataManager>();
        screen.Refresh();
        return screen;
    }

    private static T Child<T>(Transform parent, string name) where T : Component, new()
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent;
        return child.AddComponent<T>();
    }

    private static MyButtonTabs Tab(Transform group, string name)
    {
        MyButtonTabs tab = Child<MyButtonTabs>(group, name);
        tab.gameObject.AddComponent<Button>();
        tab.text = Child<TextMeshProUGUI>(tab.transform, "Text").gameObject;
        tab.text.GetComponent<TextMeshProUGUI>().SetText(name.Substring(2));
        return tab;
    }

    private static LeaderboardEntryUi Row(Transform parent, string name)
    {
        LeaderboardEntryUi row = Child<LeaderboardEntryUi>(parent, name);
        row.playerName = row.gameObject.AddComponent<TextMeshProUGUI>();
        row.score = row.gameObject.AddComponent<TextMeshProUGUI>();
        row.characterIcon = row.gameObject.AddComponent<RawImage>();
        row.playerIcon = row.gameObject.AddComponent<RawImage>();
        return row;
    }
}
