// Stand-in for the BepInEx loader's plug-in side: the plug-in attribute and base class, and the
// game folder that the configuration lives under.
using System;
using System.IO;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }

        public string Name { get; }

        public string Version { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info?.Name ?? GetType().Name);
        }

        protected ManualLogSource Logger { get; }
    }

    public static class Paths
    {
        /// <summary>
        /// The game's folder. The host sets it; BepInEx/config lies under it.
        /// </summary>
        public static string GameRootPath { get; set; } = Directory.GetCurrentDirectory();

        public static string ConfigPath => Path.Combine(GameRootPath, "BepInEx", "config");
    }
}
