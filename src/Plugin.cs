/*
 * Entry point that BepInEx loads. Awake binds the configuration entries into static fields that
 * the other classes read. It then loads the saved sets, creates the persistent runner and applies
 * the Harmony patches from InventoryPatches. Log is assigned first because SetStore.Load uses it
 * to report read errors. The runner hosts the switching coroutines and calls SetsPanel.Tick once
 * per frame.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace EquipmentSets
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid = "ixvebex.ftk2.equipmentsets";
        public const string PluginName = "Equipment Sets";
        public const string PluginVersion = "1.1.0";

        /// <summary>
        /// Static fields that hold the plugin and its settings. They are null until Awake has run.
        /// </summary>
        internal static Plugin Instance;
        internal static ManualLogSource Log;
        internal static ConfigEntry<int> SetCount;
        internal static ConfigEntry<bool> Collapsed;
        internal static ConfigEntry<string> Language;
        internal static ConfigEntry<int> HudTop, HudRight, InventoryTop, InventoryGap;

        private void Awake()
        {
            Instance = this;
            Log = Logger;
            // BepInEx keeps the value between 1 and 8. GetSets pads each character's list up to
            // this number but never shortens it, so lowering the value leaves the extra sets in
            // the file.
            SetCount = Config.Bind("General", "SetCount", 4,
                new ConfigDescription("Number of equipment sets per character. / Nombre de sets par personnage.",
                    new AcceptableValueRange<int>(1, 8)));
            Collapsed = Config.Bind("Interface", "Collapsed", false, "Panel collapsed. / Panneau réduit.");
            // Loc.IsFrench reads this entry on every lookup.
            Language = Config.Bind("Interface", "Language", "auto",
                new ConfigDescription("Mod language: auto (same as the game), en or fr. / Langue du mod : auto (comme le jeu), en ou fr.",
                    new AcceptableValueList<string>("auto", "en", "fr")));
            HudTop = Config.Bind("Position", "HudTop", 140, "Inventory closed: distance from the top of the screen. / Inventaire fermé : distance du haut de l'écran.");
            HudRight = Config.Bind("Position", "HudRight", 170, "Inventory closed: distance from the right edge. / Inventaire fermé : distance du bord droit.");
            InventoryTop = Config.Bind("Position", "InventoryTop", 0, "Inventory open: vertical offset (left of the inventory window). / Inventaire ouvert : décalage vertical.");
            InventoryGap = Config.Bind("Position", "InventoryGap", 70, "Inventory open: gap between the panel and the inventory window. / Inventaire ouvert : espace avec la fenêtre d'inventaire.");

            SetStore.Load();
            // Creating the runner here starts its per-frame Update as soon as the plugin loads.
            CoroutineRunner.Get();
            new Harmony(PluginGuid).CreateClassProcessor(typeof(InventoryPatches)).Patch();
            Log.LogInfo(PluginName + " " + PluginVersion + " loaded.");
        }
    }

    /// <summary>
    /// A hidden MonoBehaviour that stays alive across scene loads. It runs the coroutines started
    /// by SetLogic.Equip and drives the panel every frame.
    /// </summary>
    internal class CoroutineRunner : MonoBehaviour
    {
        private static CoroutineRunner _instance;

        /// <summary>
        /// Creates the single instance lazily. The null check uses Unity's overloaded ==, so a
        /// runner that has been destroyed is created again. DontDestroyOnLoad keeps the object, and
        /// any coroutines it is running, alive through scene changes.
        /// </summary>
        public static CoroutineRunner Get()
        {
            if (_instance == null)
            {
                GameObject go = new GameObject("EquipmentSets_Runner");
                go.hideFlags = HideFlags.HideAndDontSave;
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<CoroutineRunner>();
            }
            return _instance;
        }

        private void Update()
        {
            SetsPanel.Tick(false);
        }
    }
}
