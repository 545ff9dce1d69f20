// BepInEx::: stand-in for the BepInEx mod loader: the plug-in attribute and base class, settings kept in memory, a log
// written to the console, and the Chainloader loading the plug-ins of an assembly.
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin() => Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
        public ConfigFile Config { get; } = new ConfigFile();
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) => new ConfigEntry<T>(defaultValue);
    }

    public abstract class ConfigEntryBase
    {
        public object DefaultValue { get; protected set; }
        public abstract object BoxedValue { get; set; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        T _value;
        internal ConfigEntry(T defaultValue) { DefaultValue = defaultValue; _value = defaultValue; }
        public event EventHandler SettingChanged;
        /// <summary>setting a new value raises SettingChanged</summary>
        public T Value
        {
            get => _value;
            set { if (Equals(_value, value)) return; _value = value; SettingChanged?.Invoke(this, EventArgs.Empty); }
        }
        public override object BoxedValue { get => Value; set => Value = (T)value; }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        readonly string _source;
        public ManualLogSource(string sourceName) => _source = sourceName;
        void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{_source,10}] {data}");
        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        static GameObject ManagerObject;
        static readonly HashSet<string> Loaded = new HashSet<string>();

        /// <summary>as the loader does: each plug-in of the assembly, once a process, on a kept object, so its Awake runs</summary>
        public static void Load(Assembly assembly)
        {
            if (ManagerObject == null) { ManagerObject = new GameObject("BepInEx_Manager"); UnityEngine.Object.DontDestroyOnLoad(ManagerObject); }
            foreach (var t in assembly.GetTypes())
                if (typeof(BaseUnityPlugin).IsAssignableFrom(t) && t.GetCustomAttribute<BepInPlugin>() is BepInPlugin p && Loaded.Add(p.GUID))
                    ManagerObject.AddComponent(t);
        }
    }
}
