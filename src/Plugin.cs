/*
 * Runs as a BepInEx plugin entry point: on load it publishes its logger through a static field,
 * resets the discovery session, attaches the HUD component to the plugin's own GameObject, then
 * applies the assembly's Harmony patches, which OnDestroy removes.
 */
using BepInEx;
using HarmonyLib;
using DiscoveryJournal.Core;
using DiscoveryJournal.UI;

namespace DiscoveryJournal
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid = "com.example.discoveryjournal";
        public const string PluginName = "Discovery Journal";
        public const string PluginVersion = "1.1.0";

        /// <summary>
        /// Static so other classes can log through the plugin's source once Awake has assigned it.
        /// </summary>
        internal static BepInEx.Logging.ManualLogSource Log;
        private Harmony _harmony;

        private void Awake()
        {
            Log = Logger;
            Logger.LogInfo($"{PluginName} loaded successfully!");

            DiscoveryManager.ResetSession();
            gameObject.AddComponent<DiscoveryHud>();

            // The Harmony ID matches the GUID that OnDestroy passes to UnpatchAll.
            _harmony = new Harmony(PluginGuid);
            _harmony.PatchAll();
            Logger.LogInfo("Harmony patches initialized.");
        }

        private void OnDestroy()
        {
            // _harmony stays null if Awake never ran; given this plugin's GUID, UnpatchAll removes
            // only the patches registered under it.
            _harmony?.UnpatchAll(PluginGuid);
        }
    }
}
