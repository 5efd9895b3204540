// Stand-in for BepInEx 6 (IL2CPP), the mod loader that hosts the plugin: only the members the plugin and the example call.
using System;
using System.Collections.Generic;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string Name, Version;

        /// <summary>
        /// Unlike BepInEx, whose attribute keeps the guid as GUID, this stub drops it.
        /// </summary>
        public BepInPlugin(string guid, string name, string version)
        {
            Name = name;
            Version = version;
        }
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        public abstract void Load();
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName;

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public void LogInfo(object data) => Console.WriteLine($"[Info   :{SourceName}] {data}");

        public void LogError(object data) => Console.WriteLine($"[Error  :{SourceName}] {data}");
    }

    public static class Logger
    {
        public static List<ManualLogSource> Sources { get; } = new List<ManualLogSource>();
    }
}
