using System;
using System.IO;
using System.Linq;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

namespace DalnoRa.Tests
{
    public class TableTests
    {
        private const string CompleteText = "Complete.\nThe old hoard has yielded to you.";
        private readonly StringWriter _output = new StringWriter();
        private readonly GameObject _prefab;
        /// <summary>
        /// Players are made in field initialisers, before Load runs; that does no harm, as players
        /// are never put in the world list that Load clears.
        /// </summary>
        private readonly Player _ann = MakePlayer("Ann", 1);
        private readonly Player _bob = MakePlayer("Bob", 2);

        public TableTests()
        {
            // Redirected before the plug-in is added so its log lines, such as the missing-reward
            // warning, reach _output.
            Console.SetOut(_output);
            GameStandIn.Load();
            new GameObject("BepInEx_Manager").AddComponent<DalnoRaPlugin>();
            PrefabManager.InvokeOnVanillaPrefabsAvailable();
            _prefab = PieceManager.Instance.GetPieceTable("_HammerPieceTable").m_pieces.Single();
        }

        private static Player MakePlayer(string name, long id)
        {
            var player = new GameObject(name).AddComponent<Player>();
            player.SetPlayerID(id, name);
            return player;
        }

        /// <summary>
        /// Builds the table as the game does on the client of client: instantiated, its creator
        /// set (none for 0), then Start.
        /// </summary>
        private TreasureTableBehaviour Place(Player client, long creator)
        {
            Player.m_localPlayer = client;
            // Instantiate copies the prefab and runs Awake, so each placed table gets its own
            // ZNetView and an empty ZDO.
            var placed = UnityEngine.Object.Instantiate(_prefab, new Vector3(), Quaternion.identity);
            if (creator != 0) placed.GetComponent<Piece>().SetCreator(creator);
            // Start runs after the creator is set; the tests expect a table placed on its
            // creator's client to show the owner at once, and one placed on another client to show
            // Unknown Viking until the owner hovers.
            UnityEngine.Object.RunFrame();
            return placed.GetComponent<TreasureTableBehaviour>();
        }

        private static string Hover(TreasureTableBehaviour table, Player who)
        {
            Player.m_localPlayer = who;
            return table.GetHoverText();
        }

        /// <summary>
        /// Use (or Alt + Use) by who as the local player; returns what it printed.
        /// </summary>
        private string Use(TreasureTableBehaviour table, Player who, bool alt)
        {
            Player.m_localPlayer = who;
            _output.GetStringBuilder().Clear();
            // Assert.True requires every use, even a refused one, to report that it was handled.
            Assert.True(table.Interact(who, false, alt));
            return _output.ToString();
        }

        private static void Give(Player player, string item, int amount)
        {
            player.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab(item), amount);
        }

        /// <summary>
        /// 10 DeerHide and 10 of an item whose prefab name differs only in case, in two stacks.
        /// </summary>
        private static void GiveDeerHideInTwoStacks(Player player)
        {
            Give(player, "DeerHide", 10);
            // This prefab is not in ObjectDB, and AddItem matches stacks by prefab, so it forms a
            // second stack: DeerHide 10 and deerhide 10.
            var lowerCase = new GameObject("deerhide");
            lowerCase.AddComponent<ItemDrop>().m_itemData.m_shared.m_maxStackSize = 50;
            player.GetInventory().AddItem(lowerCase, 10);
        }

        private static string[] Stacks(Player player)
        {
            return player.GetInventory().GetAllItems().Select(i => $"{i.m_dropPrefab.name} {i.m_stack}").ToArray();
        }

        // The stacks as another client or a reload sees them: the drop's saved stack, else the prefab's 1.
        private static int[] Ground(string item)
        {
            // Matching by name works because Instantiate's copy keeps the prefab's name.
            return UnityEngine.Object.FindObjectsOfType<ItemDrop>().Where(d => d.gameObject.name == item)
                .Select(d => d.GetComponent<ZNetView>().GetZDO().GetInt("stack", 1)).ToArray();
        }

        [Fact]
        public void PlacedTableIsBoundToItsBuilderAndAnUnboundOneToItsFirstUser()
        {
            var built = Place(_ann, 1);
            Assert.StartsWith("DalnoRa\nOwner: Ann\nStage 1/8\n", Hover(built, _ann));

            var unbound = Place(null, 0);
            Assert.Equal("DalnoRa\nOwner: Unknown Viking", Hover(unbound, _bob));
            Assert.Contains("Stage 1/8 — The First Mark", Use(unbound, _bob, false));
            // Bob's first use bound the table to him; Ann, not the owner, now sees only his name.
            Assert.Equal("DalnoRa\nOwner: Bob", Hover(unbound, _ann));
        }

        [Fact]
        public void HoverShowsTheOwnerTheStageAndHintsAndOthersTheOwnerOnce()
        {
            // Bound on another player's client, so no owner name is stored until the owner hovers.
            var table = Place(_bob, 1);
            Assert.Equal("DalnoRa\nOwner: Unknown Viking", Hover(table, _bob));
            Assert.Equal("DalnoRa\nOwner: Ann\nStage 1/8\n" +
                         "[<color=yellow><b>$KEY_Use</b></color>] View quest\n" +
                         "[<color=yellow><b>Alt + $KEY_Use</b></color>] Submit quest", Hover(table, _ann));
            // Once Ann has hovered, Bob sees her name too, but still no stage or hints.
            Assert.Equal("DalnoRa\nOwner: Ann", Hover(table, _bob));
        }

        [Fact]
        public void QuestViewCountsOfferingsAcrossStacksIgnoringCase()
        {
            var table = Place(_ann, 1);
            GiveDeerHideInTwoStacks(_ann);
            Give(_ann, "RawMeat", 14);

            string text = Use(table, _ann, false);

            Assert.Contains("The First Mark\n\nBefore the old paths open", text);
            // Worked: 10 DeerHide plus 10 deerhide give 20/20 and a tick, while 14 of 15 Raw Meat
            // and 0 of 1 trophy keep their bullets.
            Assert.Contains("REQUIRED OFFERINGS\n✓ Deer Hide: 20/20\n• Raw Meat: 14/15\n• Eikthyr Trophy: 0/1\n\n" +
                            "REWARD\n150 Coins\n10 Fine Wood\n1 Amber\n\nThe next mark lies", text);
        }

        [Fact]
        public void IncompleteOfferingTakesNothingAndFullOneIsTakenRewardedAndAdvances()
        {
            var table = Place(_ann, 1);
            GiveDeerHideInTwoStacks(_ann);
            Give(_ann, "RawMeat", 16);

            Assert.Contains("STAGE 1 INCOMPLETE\n\nMissing:\n- Eikthyr Trophy: 0/1\n", Use(table, _ann, true));
            // A failed submit takes nothing and drops nothing.
            Assert.Equal(new[] { "DeerHide 10", "deerhide 10", "RawMeat 16" }, Stacks(_ann));
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<ItemDrop>());

            Give(_ann, "TrophyEikthyr", 1);
            string text = Use(table, _ann, true);

            Assert.Contains("QUEST COMPLETE — The First Mark", text);
            Assert.Contains("Stage 2 unlocked: Whispers Beneath the Pines", text);
            Assert.Contains("Treasure Table: Ann completed Stage 1.", text);
            // Taken exactly: all 20 hides from both stacks, 15 of the 16 Raw Meat and the trophy,
            // so one Raw Meat is left.
            Assert.Equal(new[] { "RawMeat 1" }, Stacks(_ann));
            // Rewards go to the ground, not the inventory, each saved as one stack.
            Assert.Equal(new[] { 150 }, Ground("Coins"));
            Assert.Equal(new[] { 10 }, Ground("FineWood"));
            Assert.Equal(new[] { 1 }, Ground("Amber"));
            Assert.Contains("Stage 2/8", Hover(table, _ann));
        }

        [Fact]
        public void StageEightCompletesTheHuntAndAFinishedTableOnlySaysSo()
        {
            var table = Place(_ann, 1);
            string text = "";
            for (int stage = 1; stage <= 8; stage++)
            {
                // Giving each stage exactly its offerings makes every submit succeed; the empty
                // inventory afterwards shows that each took exactly that.
                foreach (var req in QuestDatabase.Get(stage).Requirements) Give(_ann, req.Prefab, req.Amount);
                text = Use(table, _ann, true);
            }

            Assert.Contains("THE HOARD OF RENTABEX — COMPLETE", text);
            Assert.Empty(Stacks(_ann));
            // Stages 1 to 7 drop their coins in one stack each; stage 8's 2000 exceed the max of 999.
            Assert.Equal(new[] { 150, 250, 350, 450, 550, 700, 900, 999, 999, 2 }, Ground("Coins"));
            Assert.Equal("DalnoRa\nOwner: Ann\nTreasure Hunt Complete", Hover(table, _ann));
            // A finished table shows the owner and others the same text, with no hints.
            Assert.Equal("DalnoRa\nOwner: Ann\nTreasure Hunt Complete", Hover(table, _bob));

            foreach (var req in QuestDatabase.Get(8).Requirements) Give(_ann, req.Prefab, req.Amount);
            Assert.Contains(CompleteText, Use(table, _ann, false));
            Assert.Contains(CompleteText, Use(table, _ann, true));
            // Still ten coin drops: use and Alt + Use on a finished table only print the complete
            // text and give no reward.
            Assert.Equal(10, Ground("Coins").Length);
        }

        [Fact]
        public void OtherPlayersAreTurnedAwayAndHoldingUseDoesNothing()
        {
            var table = Place(_ann, 1);
            foreach (var player in new[] { _ann, _bob })
            {
                foreach (var req in QuestDatabase.Get(1).Requirements) Give(player, req.Prefab, req.Amount);
            }

            Assert.Equal("[Center] This Treasure Table belongs to Ann.\n", Use(table, _bob, false));
            Assert.Equal("[Center] This Treasure Table belongs to Ann.\n", Use(table, _bob, true));
            // Bob keeps all three of his stage-1 stacks.
            Assert.Equal(3, Stacks(_bob).Length);

            _output.GetStringBuilder().Clear();
            Player.m_localPlayer = _ann;
            // Holding use returns false, prints nothing, takes nothing and keeps the stage, even
            // with Alt and a full offering.
            Assert.False(table.Interact(_ann, true, true));
            Assert.Equal("", _output.ToString());
            Assert.Equal(3, Stacks(_ann).Length);
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<ItemDrop>());
            Assert.Contains("Stage 1/8", Hover(table, _ann));
        }

        [Fact]
        public void RemoveTakesWhatItFindsWhenShortAndNothingForZero()
        {
            var inventory = _ann.GetInventory();
            Give(_ann, "Iron", 25);

            // Removing zero reports false and leaves the 25 Iron, held in one stack under Iron's
            // max of 30.
            Assert.False(InventoryUtil.Remove(inventory, "Iron", 0));
            Assert.Equal(25, InventoryUtil.Count(inventory, "Iron"));
            // Asking for 40 when 25 are held reports false yet still takes all 25.
            Assert.False(InventoryUtil.Remove(inventory, "Iron", 40));
            Assert.Empty(inventory.GetAllItems());
        }

        [Fact]
        public void RewardOfAnItemObjectDbLacksIsWarnedOfAndNotDropped()
        {
            RewardUtil.Give(_ann, "Nothing", 5);

            // The logger pads the level to seven characters and right-aligns the source name in
            // ten, hence three spaces before DalnoRa.
            Assert.Contains("[Warning:   DalnoRa] Reward prefab not found: Nothing", _output.ToString());
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<ItemDrop>());
        }
    }
}
