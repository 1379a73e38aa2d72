/*
 * Registers a buildable table once the game's stock prefabs exist. It clones the cartography
 * table, strips its map behaviour and attaches the quest behaviour, then adds English text for the
 * table's name and description. Awake stores the static instance that the static logging helpers
 * route through, and subscribes RegisterContent, which unhooks itself after one attempt whether or
 * not registration succeeds.
 */
using BepInEx;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace DalnoRa
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    public sealed class DalnoRaPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "com.rentabex.treasuretable";
        public const string PluginName = "DalnoRa";
        public const string PluginVersion = "1.0.5";

        /// <summary>
        /// Set in Awake and read by the logging helpers below, so a message logged before Awake is
        /// dropped rather than throwing.
        /// </summary>
        internal static DalnoRaPlugin Instance;

        internal static void LogInfo(string message)
        {
            Instance?.Logger.LogInfo(message);
        }

        internal static void LogWarning(string message)
        {
            Instance?.Logger.LogWarning(message);
        }

        private void Awake()
        {
            Instance = this;
            PrefabManager.OnVanillaPrefabsAvailable += RegisterContent;
            Logger.LogInfo($"{PluginName} {PluginVersion} loading.");
        }

        private void RegisterContent()
        {
            try
            {
                RegisterTable();
                RegisterLocalization();
                Logger.LogInfo($"{PluginName} registered.");
            }
            catch (System.Exception ex)
            {
                Logger.LogError($"Registration failed: {ex}");
            }
            finally
            {
                // Unhooking in finally makes this a one-shot handler, so a failure is logged once
                // and not retried on later prefab events.
                PrefabManager.OnVanillaPrefabsAvailable -= RegisterContent;
            }
        }

        private void RegisterTable()
        {
            var piece = new PieceConfig();
            piece.Name = "$rentabex_tt_name";
            piece.Description = "$rentabex_tt_desc";
            piece.PieceTable = "_HammerPieceTable";
            piece.Category = "Misc";
            piece.CraftingStation = "piece_workbench";

            // Each cost passes amount per level 0 and recover true, so the materials are returned
            // when the piece is deconstructed.
            piece.AddRequirement(new RequirementConfig("FineWood", 20, 0, true));
            piece.AddRequirement(new RequirementConfig("Bronze", 10, 0, true));
            piece.AddRequirement(new RequirementConfig("SurtlingCore", 5, 0, true));
            piece.AddRequirement(new RequirementConfig("DeerHide", 10, 0, true));
            piece.AddRequirement(new RequirementConfig("AncientSeed", 1, 0, true));

            // Clones the stock cartography table prefab under a new name, so the new piece keeps
            // that prefab's components.
            var custom = new CustomPiece("piece_dalnora", "piece_cartographytable", piece);
            var prefab = custom.PiecePrefab;
            if (prefab != null)
            {
                // Passing true also finds MapTable components on inactive children, so the clone's
                // interaction comes only from TreasureTableBehaviour; the check below avoids
                // adding it twice.
                foreach (MapTable oldTable in prefab.GetComponentsInChildren<MapTable>(true))
                {
                    UnityEngine.Object.Destroy(oldTable);
                }

                if (prefab.GetComponent<TreasureTableBehaviour>() == null)
                {
                    prefab.AddComponent<TreasureTableBehaviour>();
                }
            }

            PieceManager.Instance.AddPiece(custom);
        }

        private void RegisterLocalization()
        {
            var loc = new LocalizationConfig("English");
            // Keys are written without the dollar sign that the piece's Name and Description
            // tokens carry.
            loc.Translations["rentabex_tt_name"] = PluginName;
            loc.Translations["rentabex_tt_desc"] = "A Viking war table that binds its treasure hunt to the Viking who placed it.";
            LocalizationManager.Instance.AddLocalization(loc);
        }
    }
}
