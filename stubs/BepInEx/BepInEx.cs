// Stand-in for the BepInEx mod loader: plug-in base class and attributes, paths, the chainloader, logging.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public System.Version Version { get; }
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID; this.Name = Name;
            this.Version = System.Version.TryParse(Version, out var v) ? v : null;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags] public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID; this.Flags = Flags;
        }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
        public string Location { get; internal set; }
        public override string ToString() => $"{Metadata?.Name} {Metadata?.Version}";
    }

    public static class Paths
    {
        /// <summary>
        /// Settable here and defaulting to a temp folder, unlike BepInEx, where the loader sets it
        /// from its install folder and callers can only read it.
        /// </summary>
        public static string ConfigPath { get; set; } = Path.Combine(Path.GetTempPath(), "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public PluginInfo Info { get; }
        public ConfigFile Config { get; }
        public ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            // The chainloader leaves the plug-in's info in a pending slot; a plug-in made any other way builds its own.
            Info = Chainloader.Pending ?? Chainloader.MakeInfo(GetType());
            Info.Instance = this;
            var meta = Info.Metadata;
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"), false, meta);
            Logger = BepInEx.Logging.Logger.CreateLogSource(meta.Name);
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
        internal static PluginInfo Pending;
        static readonly List<GameObject> Loaded = new List<GameObject>();

        internal static PluginInfo MakeInfo(Type t)
        {
            var meta = t.GetCustomAttribute<BepInPlugin>() ?? throw new ArgumentException($"{t} has no [BepInPlugin]");
            return new PluginInfo { Metadata = meta, Location = t.Assembly.Location };
        }

        // Host helper: registers the plug-in and adds it to a new GameObject named after its GUID, so its Awake runs.
        public static BaseUnityPlugin LoadPlugin(Type pluginType)
        {
            var info = MakeInfo(pluginType);
            PluginInfos[info.Metadata.GUID] = info;
            var go = new GameObject(info.Metadata.GUID);
            UnityEngine.Object.DontDestroyOnLoad(go);
            Loaded.Add(go);
            Pending = info;
            try { return (BaseUnityPlugin)go.AddComponent(pluginType); }
            finally { Pending = null; }
        }

        public static T LoadPlugin<T>() where T : BaseUnityPlugin => (T)LoadPlugin(typeof(T));

        // Host helper: destroys the loaded plug-ins, forgets them and removes every Harmony patch.
        public static void Reset()
        {
            foreach (var go in Loaded) if (go) UnityEngine.Object.DestroyImmediate(go);
            Loaded.Clear();
            PluginInfos.Clear();
            Pending = null;
            new Harmony("BepInEx.Chainloader.Reset").UnpatchAll();
        }
    }
}

namespace BepInEx.Logging
{
    [Flags] public enum LogLevel { None = 0, Fatal = 1, Error = 2, Warning = 4, Message = 8, Info = 16, Debug = 32, All = 63 }

    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) => SourceName = sourceName;
        // Like the loader's default console, debug messages are not shown.
        public void Log(LogLevel level, object data)
        {
            // Writes straight to the console, unlike BepInEx, where a source raises a log event
            // that the registered listeners handle.
            if (level != LogLevel.Debug) Console.Out.WriteLine($"[{level}:{SourceName}] {data}");
        }
        public void LogFatal(object data) => Log(LogLevel.Fatal, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogMessage(object data) => Log(LogLevel.Message, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogDebug(object data) => Log(LogLevel.Debug, data);
    }

    public static class Logger
    {
        /// <summary>
        /// Unlike BepInEx, the new source is not added to a Logger.Sources list.
        /// </summary>
        public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);
    }
}
