// Stand-in for the Jotunn modding library: piece and localization configs, cloned pieces, and the
// managers that hand them to the game stand-in (Game.cs). The host raises the vanilla-prefabs event
// through PrefabManager.InvokeOnVanillaPrefabsAvailable, as Jotunn does once the game's prefabs exist.
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Configs
{
    public sealed class PieceConfig
    {
        public string Name;
        public string Description;
        public string PieceTable;
        public string Category;
        public string CraftingStation;
        public readonly List<RequirementConfig> Requirements = new List<RequirementConfig>();

        public void AddRequirement(RequirementConfig requirement)
        {
            Requirements.Add(requirement);
        }
    }

    public sealed class RequirementConfig
    {
        public string Item;
        public int Amount;
        public bool Recover;

        public RequirementConfig(string item, int amount, int amountPerLevel, bool recover)
        {
            Item = item;
            Amount = amount;
            Recover = recover;
        }
    }

    public sealed class LocalizationConfig
    {
        public string Language;
        public readonly Dictionary<string, string> Translations = new Dictionary<string, string>();

        public LocalizationConfig(string language)
        {
            Language = language;
        }
    }
}

namespace Jotunn.Entities
{
    public sealed class CustomPiece
    {
        /// <summary>
        /// A copy of the game's prefab baseName renamed to name, or null when the game has none.
        /// </summary>
        public GameObject PiecePrefab;
        public string PieceTable;

        public CustomPiece(string name, string baseName, PieceConfig config)
        {
            PieceTable = config.PieceTable;
            var basePrefab = ZNetScene.instance?.GetPrefab(baseName);
            if (basePrefab == null) return;

            PiecePrefab = basePrefab.Copy();
            PiecePrefab.name = name;
            var piece = PiecePrefab.GetComponent<Piece>();
            piece.m_name = config.Name;
            piece.m_description = config.Description;
            piece.m_category = config.Category;
            piece.m_craftingStation = config.CraftingStation;
            piece.m_resources = config.Requirements.Select(r => new Piece.Requirement
            {
                m_resItem = ObjectDB.instance.GetItemPrefab(r.Item)?.GetComponent<ItemDrop>(),
                m_amount = r.Amount,
                m_recover = r.Recover,
            }).ToArray();
        }
    }
}

namespace Jotunn.Managers
{
    public static class PrefabManager
    {
        public static event Action OnVanillaPrefabsAvailable;

        public static void InvokeOnVanillaPrefabsAvailable()
        {
            OnVanillaPrefabsAvailable?.Invoke();
        }
    }

    public sealed class PieceManager
    {
        public static readonly PieceManager Instance = new PieceManager();

        public PieceTable GetPieceTable(string name)
        {
            return ZNetScene.instance?.GetPrefab(name)?.GetComponent<PieceTable>();
        }

        /// <summary>
        /// Puts the piece into the piece table its config names; false when either is missing.
        /// </summary>
        public bool AddPiece(CustomPiece customPiece)
        {
            var table = GetPieceTable(customPiece.PieceTable);
            if (customPiece.PiecePrefab == null || table == null) return false;
            table.m_pieces.Add(customPiece.PiecePrefab);
            return true;
        }
    }

    public sealed class LocalizationManager
    {
        public static readonly LocalizationManager Instance = new LocalizationManager();

        /// <summary>
        /// The game here runs in English, so only English translations reach its texts.
        /// </summary>
        public void AddLocalization(LocalizationConfig config)
        {
            if (config.Language != "English") return;
            foreach (var pair in config.Translations) Localization.instance.AddWord(pair.Key, pair.Value);
        }
    }
}
