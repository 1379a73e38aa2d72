/*
 * Runs the quest table: it binds the table to a player and shows hover text. On use, it either
 * displays the current stage or takes the required items and pays the rewards. Progress lives on
 * the table's ZDO under four keys, so it belongs to the placed table rather than to a player.
 * Binding is tried at Start and again on each hover and use; failing that, the first player to use
 * the table claims it. Only a player whose GetLocalPlayerId string equals the stored owner sees
 * stage text or can submit.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace DalnoRa
{
    public sealed class TreasureTableBehaviour : MonoBehaviour, Hoverable, Interactable
    {
        private ZNetView _nview;
        private Piece _piece;
        /// <summary>
        /// These ZDO key strings identify saved progress; renaming one leaves values already stored
        /// on placed tables unread.
        /// </summary>
        private const string OwnerIdKey = "ctt_owner_id";
        private const string OwnerNameKey = "ctt_owner_name";
        private const string StageKey = "ctt_stage";
        private const string CompleteKey = "ctt_complete";

        private void Awake()
        {
            _nview = GetComponent<ZNetView>();
            _piece = GetComponent<Piece>();
        }

        private void Start()
        {
            TryBindToCreator();
        }

        private ZDO GetZdo()
        {
            // Null when the view is missing or invalid, and every caller returns early on null.
            if (_nview != null && _nview.IsValid()) return _nview.GetZDO();
            return null;
        }

        private void TryBindToCreator()
        {
            var zdo = GetZdo();
            if (zdo == null) return;

            // Never overwrites an existing owner, so a bound table keeps its first owner.
            if (!string.IsNullOrEmpty(zdo.GetString(OwnerIdKey, ""))) return;

            long creator = 0;
            try
            {
                if (_piece != null)
                {
                    // GetCreator is found by reflection and converted with Convert.ToInt64; any
                    // exception is logged and leaves creator at 0.
                    var method = typeof(Piece).GetMethod("GetCreator");
                    if (method != null)
                    {
                        object value = method.Invoke(_piece, null);
                        if (value != null) creator = Convert.ToInt64(value);
                    }
                }
            }
            catch (Exception ex)
            {
                DalnoRaPlugin.LogWarning("Could not read table creator yet: " + ex.Message);
            }

            // A creator of 0 writes nothing, leaving the table unowned until a later attempt or
            // first use.
            if (creator != 0)
            {
                zdo.Set(OwnerIdKey, creator.ToString());
                zdo.Set(StageKey, 1);
                zdo.Set(CompleteKey, false);
                // The name comes from the local player, so it is stored only when this client's
                // player is the creator; otherwise hovering or using fills it in later.
                if (Player.m_localPlayer != null && GetLocalPlayerId() == creator.ToString())
                {
                    zdo.Set(OwnerNameKey, Player.m_localPlayer.GetPlayerName());
                }
            }
        }

        public string GetHoverName()
        {
            return "$rentabex_tt_name";
        }

        public float GetHoverOffset()
        {
            return 1.2f;
        }

        public string GetHoverText()
        {
            var zdo = GetZdo();
            if (zdo == null) return "";

            TryBindToCreator();

            string ownerName = zdo.GetString(OwnerNameKey, "");
            string ownerId = zdo.GetString(OwnerIdKey, "");
            // Clamped so that a stored 0 or negative stage reads as stage 1.
            int stage = Math.Max(1, zdo.GetInt(StageKey, 1));

            // Lets the owner's own client fill in a missing name while hovering.
            if (ownerId == GetLocalPlayerId() && string.IsNullOrEmpty(ownerName) && Player.m_localPlayer != null)
            {
                ownerName = Player.m_localPlayer.GetPlayerName();
                zdo.Set(OwnerNameKey, ownerName);
            }

            string displayOwner = string.IsNullOrEmpty(ownerName) ? "Unknown Viking" : ownerName;

            if (zdo.GetBool(CompleteKey, false))
            {
                return $"DalnoRa\nOwner: {displayOwner}\nTreasure Hunt Complete";
            }

            // The stage and key hints appear only for the owner; anyone else sees just the owner
            // line.
            if (ownerId == GetLocalPlayerId())
            {
                return $"DalnoRa\nOwner: {displayOwner}\nStage {stage}/8\n" +
                       "[<color=yellow><b>$KEY_Use</b></color>] View quest\n" +
                       "[<color=yellow><b>Alt + $KEY_Use</b></color>] Submit quest";
            }

            return $"DalnoRa\nOwner: {displayOwner}";
        }

        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            // Holding the use key does nothing; only a single press is handled.
            if (hold) return false;

            var player = user as Player;
            if (player == null) return false;

            var zdo = GetZdo();
            if (zdo == null) return false;

            TryBindToCreator();

            string localId = GetLocalPlayerId();
            string ownerId = zdo.GetString(OwnerIdKey, "");

            // A table without an owner is claimed by its first user.
            if (string.IsNullOrEmpty(ownerId))
            {
                ownerId = localId;
                // Stores the same local ID string that the next check compares against, so the
                // claiming player passes it at once.
                zdo.Set(OwnerIdKey, ownerId);
                zdo.Set(OwnerNameKey, player.GetPlayerName());
                zdo.Set(StageKey, 1);
            }

            if (ownerId != localId)
            {
                MessageHud.instance?.ShowMessage(
                    MessageHud.MessageType.Center,
                    $"This Treasure Table belongs to {zdo.GetString(OwnerNameKey, "another Viking")}.");
                return true;
            }

            if (string.IsNullOrEmpty(zdo.GetString(OwnerNameKey, "")))
            {
                zdo.Set(OwnerNameKey, player.GetPlayerName());
            }

            if (zdo.GetBool(CompleteKey, false))
            {
                MessageHud.instance?.ShowMessage(
                    MessageHud.MessageType.TopLeft,
                    "RENTABEX TREASURE HUNT\n\nComplete.\nThe old hoard has yielded to you.");
                return true;
            }

            if (alt)
            {
                TrySubmit(player, zdo);
            }
            else
            {
                ShowQuest(player, zdo);
            }

            return true;
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            return false;
        }

        private void ShowQuest(Player player, ZDO zdo)
        {
            int stage = Math.Max(1, zdo.GetInt(StageKey, 1));
            var quest = QuestDatabase.Get(stage);
            // With no quest for the stored stage, such as a value above 8, nothing is shown.
            if (quest == null) return;

            string text =
                "RENTABEX TREASURE HUNT\n" +
                $"Stage {stage}/8 — {quest.Title}\n\n" +
                quest.Lore + "\n\n" +
                "REQUIRED OFFERINGS\n" +
                quest.ProgressText(player) + "\n\n" +
                "REWARD\n" + quest.RewardText + "\n\n" +
                quest.Clue + "\n\n" +
                "Alt + Use to submit the complete offering.";

            MessageHud.instance?.ShowMessage(MessageHud.MessageType.TopLeft, text);
        }

        private void TrySubmit(Player player, ZDO zdo)
        {
            int stage = Math.Max(1, zdo.GetInt(StageKey, 1));
            var quest = QuestDatabase.Get(stage);
            if (quest == null) return;

            var missing = new System.Collections.Generic.List<string>();
            // Every requirement is checked before anything is removed, so a short offering leaves
            // the inventory untouched and lists each shortfall.
            foreach (var req in quest.Requirements)
            {
                int have = InventoryUtil.Count(player.GetInventory(), req.Prefab);
                if (have < req.Amount)
                {
                    missing.Add($"{req.Display}: {have}/{req.Amount}");
                }
            }

            if (missing.Count > 0)
            {
                MessageHud.instance?.ShowMessage(
                    MessageHud.MessageType.TopLeft,
                    $"STAGE {stage} INCOMPLETE\n\nMissing:\n- " + string.Join("\n- ", missing.ToArray()));
                return;
            }

            foreach (var req in quest.Requirements)
            {
                // Each amount was confirmed by the pass above, so removal takes the full amount
                // from the same inventory.
                InventoryUtil.Remove(player.GetInventory(), req.Prefab, req.Amount);
            }

            foreach (var reward in quest.Rewards)
            {
                RewardUtil.Give(player, reward.Prefab, reward.Amount);
            }

            // Stage 8 sets the complete flag and leaves StageKey at 8; earlier stages advance by
            // one, so a stage of 3 becomes 4.
            if (stage >= 8)
            {
                zdo.Set(CompleteKey, true);
                MessageHud.instance?.ShowMessage(
                    MessageHud.MessageType.TopLeft,
                    "THE HOARD OF RENTABEX — COMPLETE\n\n" +
                    "Every mark has been followed and every offering made.\n" +
                    "You have completed the Rentabex Treasure Hunt.\n\n" +
                    quest.RewardText);
            }
            else
            {
                zdo.Set(StageKey, stage + 1);
                // The ?. below keeps the message from throwing if the next stage were missing.
                var next = QuestDatabase.Get(stage + 1);
                MessageHud.instance?.ShowMessage(
                    MessageHud.MessageType.TopLeft,
                    $"QUEST COMPLETE — {quest.Title}\n\n" +
                    $"Reward:\n{quest.RewardText}\n\n" +
                    quest.Clue + "\n\n" +
                    $"Stage {stage + 1} unlocked: {next?.Title}");
            }

            DalnoRaPlugin.LogInfo($"Treasure Table: {player.GetPlayerName()} completed Stage {stage}.");
        }

        private static string GetLocalPlayerId()
        {
            // Returns an empty string when there is no local player.
            if (Player.m_localPlayer == null) return "";
            try
            {
                // The ID is converted to a string to match the text stored under OwnerIdKey; if
                // GetPlayerID throws, the player name is returned instead, so ownership is then
                // compared against that name.
                return Player.m_localPlayer.GetPlayerID().ToString();
            }
            catch
            {
                return Player.m_localPlayer.GetPlayerName();
            }
        }
    }
}
