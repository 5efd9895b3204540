/*
 * Records each character's best kill count from finished runs, keeps it as JSON on disk and shows
 * it as a "Personal" tab of the in-game leaderboard. At startup Load calls OnInitializeMelon,
 * which runs TryPatch: it adds Harmony prefixes to the kill-setting and run-finished methods and a
 * postfix to the leaderboard refresh, then loads the saved scores. The two prefixes share static
 * flags, so the save step runs only after both the kill count and the character of a run have
 * arrived, in either order. The refresh postfix repurposes an existing tab button, whose click
 * handler fills the leaderboard rows from the stored scores. The MelonLoader namespace supplies a
 * MelonMod-style base class and logger built on a BepInEx IL2CPP plugin.
 */
using BepInEx.Unity.IL2CPP;
using BepInEx;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using HarmonyLib;
using System.Reflection;
using UnityEngine;
using Il2CppSystem.Collections;
using System.IO;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

namespace SaveLoadWeapons
{
    [BepInPlugin(PLUGIN_GUID, PLUGIN_NAME, PLUGIN_VERSION)]
    public class PersonalLeaderboard : MelonLoader.MelonMod
    {
        /// <summary>
        /// Relative path, so it resolves against the process working directory; highscores.json is
        /// read and written here.
        /// </summary>
        public static string savesDirectory = "BepInEx\\plugins\\PersonalLeaderboard\\";

        public const string PLUGIN_GUID = "ixlalor.megabonk.personalleaderboard";
        public const string PLUGIN_NAME = "Personal Leaderboard";
        public const string PLUGIN_VERSION = "0.0.3";

        private string RefreshTypeName = "PlayerInventory";
        private string RefreshMethodName = "Update";

        // Class and methods to patch
        // SetKills() and OnRunFinished() combine:
        private string RecordTypeName = "Assets.Scripts.Saves___Serialization.Progression.MapProgress";
        private string KillsMethodName = "SetKills";
        private string CharMethodName = "OnRunFinished";

        // LeaderboardUiNew class and methods to patch:
        private string LeaderboardTypeName = "LeaderboardUiNew";
        private string LeaderboardMethodName = "Refresh";

        /// <summary>
        /// Set by KillsPrefix and CharPrefix and cleared together after SaveHighScores, so
        /// whichever of the two patched calls arrives second triggers the save.
        /// </summary>
        private static bool killsSet = false;
        private static bool charSet = false;

        private static MethodInfo jsonSerializeMethod = null;

        /// <summary>
        /// Values handed from the prefixes to SaveHighScores; they hold only the latest run's data.
        /// </summary>
        private static ECharacter lastPlayedCharacter;
        private static int lastNumKills;

        /// <summary>
        /// Created by LoadHighScores, which TryPatch calls only after every patch is applied; if
        /// TryPatch returns early this stays null.
        /// </summary>
        private static Dictionary<ECharacter, int> recordedHighScores;

        private static LeaderboardUiNew leaderboardDisplay;
        private static MyButtonTabs personalLeaderboardButton;

        /// <summary>
        /// Harmony binds the kills argument by parameter name, so it must match the patched
        /// method's parameter; returning true lets the original method run.
        /// </summary>
        private static bool KillsPrefix(int kills)
        {
            lastNumKills = kills;
            killsSet = true;
            // killsSet was just set, so this test turns on charSet, that is, whether OnRunFinished
            // has already run for this run.
            if (killsSet && charSet)
            {
                SaveHighScores();
                killsSet = false;
                charSet = false;
            }
            return true;
        }

        /// <summary>
        /// Only the character is kept; returning true lets OnRunFinished run as usual.
        /// </summary>
        private static bool CharPrefix(ECharacter character, bool victory, int tier)
        {
            lastPlayedCharacter = character;
            charSet = true;
            if (killsSet && charSet)
            {
                SaveHighScores();
                killsSet = false;
                charSet = false;
            }
            return true;
        }

        /// <summary>
        /// Writes only on a new or better record. Example: with 120 stored for a character, a
        /// 95-kill run returns before any file work, while a 150-kill run stores 150 and rewrites
        /// the file.
        /// </summary>
        private static void SaveHighScores()
        {
            if (!recordedHighScores.ContainsKey(lastPlayedCharacter))
            {
                recordedHighScores.Add(lastPlayedCharacter, lastNumKills);
            }
            else
            {
                if (recordedHighScores[lastPlayedCharacter] < lastNumKills)
                {
                    recordedHighScores[lastPlayedCharacter] = lastNumKills;
                }
                else
                {
                    return;
                }
            }

            // The game's bundled serializer takes Il2CppSystem.Object, so the managed scores are
            // copied into an IL2CPP dictionary for that path.
            Il2CppSystem.Collections.Generic.Dictionary<ECharacter, int> jsonDict = new Il2CppSystem.Collections.Generic.Dictionary<ECharacter, int>();

            foreach (KeyValuePair<ECharacter, int> pair in recordedHighScores)
            {
                jsonDict.Add(pair.Key, pair.Value);
            }

            string json = "";

            // JsonConvert is resolved at runtime, so whichever Newtonsoft.Json assembly is loaded
            // decides which overloads exist below.
            Type type = Type.GetType("Newtonsoft.Json.JsonConvert, Newtonsoft.Json");

            // The result is cached in a static field; if no overload matches, the search repeats
            // on every save.
            if (jsonSerializeMethod == null)
            {
                try
                {
                    foreach (MethodInfo method in type.GetMethods())
                    {
                        if (method.Name == "SerializeObject")
                        {
                            ParameterInfo[] parameters = method.GetParameters();

                            // The one-argument IL2CPP overload serves only as a marker for the
                            // bundled build; the call below uses the two-argument overload with
                            // Formatting.
                            if (parameters.Length == 1 && parameters[0].ParameterType.FullName == "Il2CppSystem.Object")
                            {
                                jsonSerializeMethod = method;
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MelonLoader.MelonLogger.Msg("Null ref at method parameters");
                }
            }

            if (jsonSerializeMethod != null)
            {
                MelonLoader.MelonLogger.Msg("Built-in Newtonsoft JSON being used. Using il2cpp method call");

                // IL2CPP path: serializes the copied jsonDict with indentation.
                json = type.GetMethod("SerializeObject", new Type[] { typeof(Il2CppSystem.Object), typeof(Newtonsoft.Json.Formatting) }).Invoke(null, new object[] { jsonDict, Newtonsoft.Json.Formatting.Indented }).ToString();
                MelonLoader.MelonLogger.Msg("New high score saved!");
            }
            else
            {
                MelonLoader.MelonLogger.Msg("Full Newtonsoft JSON being used. Using windows method call");

                // Managed path: serializes the plain dictionary directly.
                json = type.GetMethod("SerializeObject", new Type[] { typeof(object), typeof(Newtonsoft.Json.Formatting) }).Invoke(null, new object[] { recordedHighScores, Newtonsoft.Json.Formatting.Indented }).ToString();
                MelonLoader.MelonLogger.Msg("New high score saved!");
            }

            // Does nothing when the folder already exists.
            Directory.CreateDirectory(savesDirectory);
            
            // Overwrites the whole file with the full score table.
            File.WriteAllText(savesDirectory + "highscores.json", json);
        }

        /// <summary>
        /// Runs after each leaderboard Refresh and keeps the instance for
        /// OnPersonalLeaderboardClick. The true argument includes inactive objects, so a hidden tab
        /// button can be found and shown.
        /// </summary>
        private static void LeaderboardPostfix(LeaderboardUiNew __instance)
        {
            leaderboardDisplay = __instance;

            GameObject[] allObjectsInScene = UnityEngine.Object.FindObjectsOfType<GameObject>(true);

            foreach (GameObject g in allObjectsInScene)
            {
                // The name and the parent check together pick the button inside this leaderboard's
                // own tab row.
                if (g.name == "B_Effects" && g.transform.IsChildOf(__instance.leaderboardTypeButtons.transform))
                {
                    MyButtonTabs buttonTabsObject = g.GetComponent<MyButtonTabs>();

                    buttonTabsObject.text.GetComponent<TextMeshProUGUI>().m_text = "Personal";

                    // Registers the personal view as this button's click handler.
                    g.GetComponent<Button>().onClick.AddListener((Action)OnPersonalLeaderboardClick);
                    personalLeaderboardButton = buttonTabsObject;

                    g.SetActive(true);

                    

                    // Stops at the first matching button.
                    return;
                }
            }
        }

        /// <summary>
        /// Builds up to ten entries by repeated selection, fills that many rows, clears the rest
        /// and selects the personal tab.
        /// </summary>
        public static void OnPersonalLeaderboardClick()
        {
            List<KeyValuePair<ECharacter, int>> topCharsKills = new List<KeyValuePair<ECharacter, int>>();

            // Each pass takes the highest value not yet chosen. Example: {A:50, B:80, C:50} gives
            // B:80, then whichever 50 is enumerated first, then the other; the fourth pass finds
            // nothing above 0.
            for (int i = 0; i < 10; i++)
            {
                int highestKills = 0;
                ECharacter kvpCharacter = ECharacter.Warrior;
                foreach (KeyValuePair<ECharacter, int> pair in recordedHighScores)
                {
                    // Contains compares both key and value, and the strict greater-than means ties
                    // go to the entry enumerated first.
                    if (pair.Value > highestKills && !topCharsKills.Contains(pair))
                    {
                        highestKills = pair.Value;
                        kvpCharacter = pair.Key;
                    }
                }

                // highestKills stays 0 when no scores remain, so the list may hold fewer than ten
                // and zero-kill records never appear.
                if (highestKills > 0)
                {
                    KeyValuePair<ECharacter, int> item = new KeyValuePair<ECharacter, int>(kvpCharacter, highestKills);
                    topCharsKills.Add(item);
                }
            }

            // Need DataManager class to get character icons
            DataManager dataManager = UnityEngine.Object.FindFirstObjectByType<DataManager>();

            // Indexes leaderboardEntries up to 9, so the display needs at least ten rows.
            int j = 0;
            foreach (KeyValuePair<ECharacter, int> pair in topCharsKills)
            {
                // Had to finagle the logic to set TMP text properly. It wouldn't accept .set, but changing m_text throws incorrect null pointer exception.
                leaderboardDisplay.leaderboardEntries[j].playerName.SetText(pair.Key.ToString());
                leaderboardDisplay.leaderboardEntries[j].playerName.m_text = pair.Key.ToString();
                leaderboardDisplay.leaderboardEntries[j].score.SetText(pair.Value.ToString());
                // The same character icon is used for both icon slots.
                leaderboardDisplay.leaderboardEntries[j].characterIcon.texture = dataManager.GetCharacterData(pair.Key).icon;
                leaderboardDisplay.leaderboardEntries[j].playerIcon.texture = dataManager.GetCharacterData(pair.Key).icon;
                j++;
                if (j >= 10) { break; }
            }

            // Rows beyond the personal entries are cleared so earlier content does not remain
            // beside them.
            while (j < 10)
            {
                leaderboardDisplay.leaderboardEntries[j].Clear();
                j++;
            }

            // The first two existing buttons plus the personal one form a three-entry array, so
            // index 2 in ButtonPressed refers to the personal tab.
            MyButtonTabs[] myButtonTabsArray = new MyButtonTabs[3];
            Array.Copy(leaderboardDisplay.leaderboardTypeButtons.buttons, myButtonTabsArray, 2);
            myButtonTabsArray[2] = personalLeaderboardButton;
            leaderboardDisplay.leaderboardTypeButtons.buttons = myButtonTabsArray;

            leaderboardDisplay.leaderboardTypeButtons.ButtonPressed(2);
        }

        /// <summary>
        /// Always starts from a new empty dictionary; with no file the leaderboard is simply empty.
        /// </summary>
        private static void LoadHighScores()
        {
            recordedHighScores = new Dictionary<ECharacter, int>();

            Il2CppSystem.Collections.Generic.Dictionary<ECharacter, int> jsonDict = new Il2CppSystem.Collections.Generic.Dictionary<ECharacter, int>();

            if (!File.Exists(savesDirectory + "highscores.json")) { return; }

            string json = File.ReadAllText(savesDirectory + "highscores.json");

            // Tries the IL2CPP dictionary first; if that yields no entries, the managed dictionary
            // is filled directly and the loop below adds nothing.
            jsonDict = JsonConvert.DeserializeObject<Il2CppSystem.Collections.Generic.Dictionary<ECharacter, int>>(json);

            if (jsonDict.Count == 0)
            {
                recordedHighScores = JsonConvert.DeserializeObject<Dictionary<ECharacter, int>>(json);
            }

            foreach (Il2CppSystem.Collections.Generic.KeyValuePair<ECharacter, int> pair in jsonDict)
            {
                recordedHighScores.Add(pair.Key, pair.Value);
            }
        }

        // Best method for finding correct types
        static Type FindType(string fullName)
        {
            // Checks every loaded assembly and returns the first match; throwOnError false makes
            // misses return null, and the catch skips assemblies that throw.
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    Type type = assembly.GetType(fullName, throwOnError: false);
                    if (type != null)
                        return type;
                }
                catch
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Each step logs and returns on failure, so a missing type or method skips every later
        /// patch and the score load. LeaderboardTypeName carries no namespace, so it is found only
        /// as a top-level type.
        /// </summary>
        void TryPatch()
        {
            Type recordType = FindType(RecordTypeName);
            if (recordType == null)
            {
                MelonLoader.MelonLogger.Error($"Type not found: " + RecordTypeName);
                return;
            }

            // Searches public and non-public instance methods by name.
            MethodInfo killsMethod = recordType.GetMethod(KillsMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (killsMethod == null)
            {
                MelonLoader.MelonLogger.Error($"Method not found: {recordType.FullName}.{KillsMethodName}()");
                return;
            }

            // The static non-public lookup matches the private static prefix methods.
            var killsPrefix = new HarmonyMethod(typeof(PersonalLeaderboard).GetMethod(nameof(KillsPrefix), BindingFlags.Static | BindingFlags.NonPublic));

            HarmonyInstance.Patch(killsMethod, prefix: killsPrefix);

            MethodInfo charMethod = recordType.GetMethod(CharMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (charMethod == null)
            {
                MelonLoader.MelonLogger.Error($"Method not found: {recordType.FullName}.{CharMethodName}()");
                return;
            }

            var charPrefix = new HarmonyMethod(typeof(PersonalLeaderboard).GetMethod(nameof(CharPrefix), BindingFlags.Static | BindingFlags.NonPublic));

            HarmonyInstance.Patch(charMethod, prefix: charPrefix);

            Type leaderboardType = FindType(LeaderboardTypeName);
            if (leaderboardType == null)
            {
                MelonLoader.MelonLogger.Error($"Type not found: " + LeaderboardTypeName);
                return;
            }

            MethodInfo leaderboardMethod = leaderboardType.GetMethod(LeaderboardMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (leaderboardMethod == null)
            {
                MelonLoader.MelonLogger.Error($"Method not found: {leaderboardType.FullName}.{LeaderboardMethodName}()");
                return;
            }

            var leaderboardPostfix = new HarmonyMethod(typeof(PersonalLeaderboard).GetMethod(nameof(LeaderboardPostfix), BindingFlags.Static | BindingFlags.NonPublic));

            HarmonyInstance.Patch(leaderboardMethod, postfix: leaderboardPostfix);

            // Runs last, so recordedHighScores exists only when all three patches were applied.
            LoadHighScores();
        }

        /// <summary>
        /// Called from Load in the base class.
        /// </summary>
        public override void OnInitializeMelon()
        {
            TryPatch();
        }
    }
}

namespace MelonLoader
{
    /// <summary>
    /// Base class giving MelonLoader-style hooks to a BepInEx IL2CPP plugin. The static melonModRef
    /// lets the static Harmony postfixes reach the instance; it points at the most recently
    /// constructed mod.
    /// </summary>
    public class MelonMod : BepInEx.Unity.IL2CPP.BasePlugin
    {
        public Harmony HarmonyInstance;
        public static MelonMod melonModRef;

        public virtual string PLUGIN_GUID { get; } = "author.game.modname";
        public virtual string PLUGIN_NAME { get; } = "Mod Name Here";
        public virtual string PLUGIN_VERSION { get; } = "0.0.1";

        public MelonMod()
        {
            // The Harmony instance id comes from the PLUGIN_GUID property.
            HarmonyInstance = new Harmony(PLUGIN_GUID);

            melonModRef = this;
        }

        public virtual void OnInitializeMelon()
        {
            //Called once on Melon initialization, to process patches and other behaviour.
        }
        public virtual void OnLateInitializeMelon()
        {
            //Called once on Melon initialization, to process patches and other behaviour.
        }
        public virtual void OnFixedUpdate()
        {
            //Called every fixed frame-rate frame.
        }
        public virtual void OnUpdate()
        {
            //Called every frame.
        }

        /// <summary>
        /// Runs OnInitializeMelon first, then adds postfixes to MyTime.FixedUpdate and
        /// MyTime.Update so that each time those run, the static forwarders below call
        /// OnFixedUpdate and OnUpdate.
        /// </summary>
        public override void Load()
        {
            OnInitializeMelon();

            var fixedUpdatePostfix = new HarmonyMethod(typeof(MelonMod).GetMethod(nameof(FixedUpdate)));
            HarmonyInstance.Patch(typeof(Assets.Scripts.Utility.MyTime).GetMethod(nameof(Assets.Scripts.Utility.MyTime.FixedUpdate)), postfix: fixedUpdatePostfix);

            var updatePostfix = new HarmonyMethod(typeof(MelonMod).GetMethod(nameof(Update)));
            HarmonyInstance.Patch(typeof(Assets.Scripts.Utility.MyTime).GetMethod(nameof(Assets.Scripts.Utility.MyTime.Update)), postfix: updatePostfix);
        }

        /// <summary>
        /// Calls OnLateInitializeMelon whenever Awake is invoked.
        /// </summary>
        public void Awake()
        {
            OnLateInitializeMelon();
        }

        /// <summary>
        /// Static because Harmony postfixes here are static; it forwards through melonModRef.
        /// </summary>
        public static void FixedUpdate()
        {
            melonModRef.OnFixedUpdate();
        }

        public static void Update()
        {
            melonModRef.OnUpdate();
        }
    }

    /// <summary>
    /// Logger shim: the first Msg or Error call creates a single log source named from the
    /// assembly's title and registers it with BepInEx. The shared logAdded flag keeps that to one
    /// registration. The assembly must carry an AssemblyTitleAttribute, otherwise indexing the
    /// empty array throws.
    /// </summary>
    public class MelonLogger
    {
        static BepInEx.Logging.ManualLogSource log;

        static bool logAdded;
        public static void Msg(string message)
        {
            if (!logAdded)
            {
                log = new BepInEx.Logging.ManualLogSource(System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyTitleAttribute), false).OfType<AssemblyTitleAttribute>().ToArray()[0].Title);
                BepInEx.Logging.Logger.Sources.Add(log);
                logAdded = true;
            }
            log.LogInfo(message);
        }

        /// <summary>
        /// Same lazy setup as Msg, but logs at error level.
        /// </summary>
        public static void Error(string message)
        {
            if (!logAdded)
            {
                log = new BepInEx.Logging.ManualLogSource(System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyTitleAttribute), false).OfType<AssemblyTitleAttribute>().ToArray()[0].Title);
                BepInEx.Logging.Logger.Sources.Add(log);
                logAdded = true;
            }
            log.LogError(message);
        }
    }
}
