using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DalnoRa;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

// The tests share the game's static state (local player, ObjectDB, MessageHud, the console).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalnoRa.Tests
{
    public class PluginTests
    {
        [Fact]
        public void LoadingRegistersTheTableOnceWithItsCostsAndEnglishTexts()
        {
            var output = new StringWriter();
            // Redirected before the plug-in is added, since its logger writes each line to the
            // console.
            Console.SetOut(output);
            GameStandIn.Load();
            new GameObject("BepInEx_Manager").AddComponent<DalnoRaPlugin>();
            Assert.Contains("DalnoRa 1.0.5 loading.", output.ToString());

            PrefabManager.InvokeOnVanillaPrefabsAvailable();
            // The second raise must not register again; Assert.Single on the piece table and on
            // the log line would fail if it did.
            PrefabManager.InvokeOnVanillaPrefabsAvailable();

            var prefab = Assert.Single(PieceManager.Instance.GetPieceTable("_HammerPieceTable").m_pieces);
            Assert.Equal("piece_dalnora", prefab.name);
            Assert.Empty(prefab.GetComponentsInChildren<MapTable>(true));
            Assert.Single(prefab.GetComponentsInChildren<TreasureTableBehaviour>(true));
            var piece = prefab.GetComponent<Piece>();
            Assert.Equal("DalnoRa", Localization.instance.Localize(piece.m_name));
            Assert.Equal("A Viking war table that binds its treasure hunt to the Viking who placed it.",
                Localization.instance.Localize(piece.m_description));
            Assert.Equal(("Misc", "piece_workbench"), (piece.m_category, piece.m_craftingStation));
            // Only the recoverable requirements are compared, and in this order.
            Assert.Equal(new[] { "FineWood 20", "Bronze 10", "SurtlingCore 5", "DeerHide 10", "AncientSeed 1" },
                piece.m_resources.Where(r => r.m_recover).Select(r => $"{r.m_resItem.gameObject.name} {r.m_amount}"));
            Assert.Single(Regex.Matches(output.ToString(), "DalnoRa registered."));
        }
    }
}
