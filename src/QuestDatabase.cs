/*
 * Holds the eight fixed treasure-hunt stages as an in-memory table keyed by stage number. Each
 * stage lists the items a player must hand in and the items paid back. TreasureTableBehaviour
 * fetches a stage with Get, renders progress through ProgressText, which counts the player's
 * inventory with InventoryUtil, and pays rewards through RewardUtil. Get returns the shared
 * instances rather than copies, so every table reads the same quest objects.
 */
using System.Collections.Generic;

namespace DalnoRa
{
    /// <summary>
    /// One item a stage demands. Prefab is matched against inventory drop-prefab names ignoring
    /// case, Display appears only in text, and Amount is the minimum total summed across all
    /// stacks.
    /// </summary>
    public sealed class QuestRequirement
    {
        public string Prefab;
        public string Display;
        public int Amount;

        public QuestRequirement(string prefab, string display, int amount)
        {
            Prefab = prefab;
            Display = display;
            Amount = amount;
        }
    }

    /// <summary>
    /// One item a stage pays out. Prefab is looked up in ObjectDB when granted, and Amount may
    /// exceed one stack, since RewardUtil splits it.
    /// </summary>
    public sealed class QuestReward
    {
        public string Prefab;
        public int Amount;

        public QuestReward(string prefab, int amount)
        {
            Prefab = prefab;
            Amount = amount;
        }
    }

    /// <summary>
    /// A single stage. RewardText is display-only and is not derived from Rewards, so changing one
    /// does not change the other.
    /// </summary>
    public sealed class TreasureQuest
    {
        /// <summary>
        /// Mirrors the dictionary key; the behaviour tracks the current stage in the table's ZDO,
        /// not through this field.
        /// </summary>
        public int Stage;
        public string Title;
        public string Lore;
        public string Clue;
        public string RewardText;
        /// <summary>
        /// Starts as an empty list, so a quest built without requirements iterates without a null
        /// check; an empty list makes that stage submittable with nothing in hand.
        /// </summary>
        public List<QuestRequirement> Requirements = new List<QuestRequirement>();
        public List<QuestReward> Rewards = new List<QuestReward>();

        /// <summary>
        /// Builds one line per requirement, in list order, from a live inventory count: a tick
        /// marks a met amount and a bullet an unmet one. With 12 of 20 Deer Hide, the line reads "•
        /// Deer Hide: 12/20".
        /// </summary>
        public string ProgressText(Player player)
        {
            var lines = new List<string>();
            foreach (var req in Requirements)
            {
                // The player must not be null, since GetInventory is called on it directly; a null
                // inventory counts as zero.
                int have = InventoryUtil.Count(player.GetInventory(), req.Prefab);
                lines.Add($"{(have >= req.Amount ? "✓" : "•")} {req.Display}: {have}/{req.Amount}");
            }
            // Joined with newlines and no trailing one; an empty Requirements list gives an empty
            // string.
            return string.Join("\n", lines.ToArray());
        }
    }

    /// <summary>
    /// Static lookup for stage definitions; only stages 1 to 8 exist.
    /// </summary>
    public static class QuestDatabase
    {
        /// <summary>
        /// Requirement prefabs are compared ignoring case, while each reward prefab goes to
        /// ObjectDB.GetItemPrefab, and a name it cannot find is logged and skipped. Stage 7 asks
        /// for six boss trophies at once, and stages 1 to 6 each also consume one of those trophies
        /// when submitted.
        /// </summary>
        private static readonly Dictionary<int, TreasureQuest> Quests = new Dictionary<int, TreasureQuest>
        {
            { 1, new TreasureQuest
                {
                    Stage = 1,
                    Title = "The First Mark",
                    Lore = "Before the old paths open, the table demands proof that its owner can survive beyond the firelight.",
                    Clue = "The next mark lies where the pines swallow the sun.",
                    RewardText = "150 Coins\n10 Fine Wood\n1 Amber",
                    Requirements = new List<QuestRequirement>
                    {
                        R("DeerHide", "Deer Hide", 20),
                        R("RawMeat", "Raw Meat", 15),
                        R("TrophyEikthyr", "Eikthyr Trophy", 1),
                    },
                    Rewards = new List<QuestReward>
                    {
                        G("Coins", 150), G("FineWood", 10), G("Amber", 1),
                    },
                }
            },
            { 2, new TreasureQuest
                {
                    Stage = 2,
                    Title = "Whispers Beneath the Pines",
                    Lore = "The first mark points beneath the Black Forest canopy, where bronze and ancient roots guard the second secret.",
                    Clue = "The dead keep what the living have forgotten.",
                    RewardText = "250 Coins\n10 Bronze\n1 AmberPearl",
                    Requirements = new List<QuestRequirement>
                    {
                        R("Copper", "Copper", 20),
                        R("Tin", "Tin", 20),
                        R("TrollHide", "Troll Hide", 10),
                        R("TrophyTheElder", "The Elder Trophy", 1),
                    },
                    Rewards = new List<QuestReward>
                    {
                        G("Coins", 250), G("Bronze", 10), G("AmberPearl", 1),
                    },
                }
            },
            { 3, new TreasureQuest
                {
                    Stage = 3,
                    Title = "The Drowned Warrior",
                    Lore = "A drowned warrior carried the third mark into the Swamp. Only an offering from the dead will call it back.",
                    Clue = "Where stone reaches toward the frozen sky, the fourth mark waits beneath the silver.",
                    RewardText = "350 Coins\n10 Iron\n1 Ruby",
                    Requirements = new List<QuestRequirement>
                    {
                        R("Iron", "Iron", 25),
                        R("Bloodbag", "Bloodbag", 15),
                        R("Guck", "Guck", 10),
                        R("TrophyBonemass", "Bonemass Trophy", 1),
                    },
                    Rewards = new List<QuestReward>
                    {
                        G("Coins", 350), G("Iron", 10), G("Ruby", 1),
                    },
                }
            },
            { 4, new TreasureQuest
                {
                    Stage = 4,
                    Title = "Silver Under Snow",
                    Lore = "The fourth rune was carried above the clouds. Wolves, drakes and silver guard the mountain path.",
                    Clue = "Beyond the mountains lies a field where even kings burn.",
                    RewardText = "450 Coins\n10 Silver\n5 Crystal",
                    Requirements = new List<QuestRequirement>
                    {
                        R("Silver", "Silver", 25),
                        R("WolfPelt", "Wolf Pelt", 15),
                        R("FreezeGland", "Freeze Gland", 10),
                        R("TrophyDragonQueen", "Moder Trophy", 1),
                    },
                    Rewards = new List<QuestReward>
                    {
                        G("Coins", 450), G("Silver", 10), G("Crystal", 5),
                    },
                }
            },
            { 5, new TreasureQuest
                {
                    Stage = 5,
                    Title = "The Fallen Banner",
                    Lore = "A king's broken banner marks the fifth road. The Plains demand black metal and proof of a fallen ruler.",
                    Clue = "Mist hides the road, but not from those who carry light.",
                    RewardText = "550 Coins\n10 Black Metal\n10 Needle",
                    Requirements = new List<QuestRequirement>
                    {
                        R("BlackMetal", "Black Metal", 30),
                        R("LoxPelt", "Lox Pelt", 15),
                        R("Tar", "Tar", 15),
                        R("TrophyGoblinKing", "Yagluth Trophy", 1),
                    },
                    Rewards = new List<QuestReward>
                    {
                        G("Coins", 550), G("BlackMetal", 10), G("Needle", 10),
                    },
                }
            },
            { 6, new TreasureQuest
                {
                    Stage = 6,
                    Title = "Eyes in the Mist",
                    Lore = "The sixth mark is hidden where the world itself disappears. Bring the things that only Mistlands travellers know.",
                    Clue = "The fragments form a key, but an old debt still remains.",
                    RewardText = "700 Coins\n10 Black Marble\n10 Royal Jelly",
                    Requirements = new List<QuestRequirement>
                    {
                        R("BlackMarble", "Black Marble", 30),
                        R("Softtissue", "Soft Tissue", 15),
                        R("Carapace", "Carapace", 20),
                        R("TrophySeekerQueen", "Seeker Queen Trophy", 1),
                    },
                    Rewards = new List<QuestReward>
                    {
                        G("Coins", 700), G("BlackMarble", 10), G("RoyalJelly", 10),
                    },
                }
            },
            { 7, new TreasureQuest
                {
                    Stage = 7,
                    Title = "The Seven Seals",
                    Lore = "Seven seals once guarded the hoard. The final seal is not won by one biome, but by proving every road behind you was truly walked.",
                    Clue = "Return the trophies of the old rulers. Only then will the final path reveal itself.",
                    RewardText = "900 Coins\n20 Yggdrasil Wood\n20 Black Marble",
                    Requirements = new List<QuestRequirement>
                    {
                        R("TrophyEikthyr", "Eikthyr Trophy", 1),
                        R("TrophyTheElder", "The Elder Trophy", 1),
                        R("TrophyBonemass", "Bonemass Trophy", 1),
                        R("TrophyDragonQueen", "Moder Trophy", 1),
                        R("TrophyGoblinKing", "Yagluth Trophy", 1),
                        R("TrophySeekerQueen", "Seeker Queen Trophy", 1),
                    },
                    Rewards = new List<QuestReward>
                    {
                        G("Coins", 900), G("YggdrasilWood", 20), G("BlackMarble", 20),
                    },
                }
            },
            { 8, new TreasureQuest
                {
                    Stage = 8,
                    Title = "The Hoard of Rentabex",
                    Lore = "Every fragment points home. The last offering is not wealth, but the materials of every age laid together before the old table.",
                    Clue = "The old hoard recognises its keeper.",
                    RewardText = "2000 Coins\n30 Iron\n30 Silver\n30 Black Metal\n10 Ruby\nCompletion prestige",
                    Requirements = new List<QuestRequirement>
                    {
                        R("FineWood", "Fine Wood", 50),
                        R("Bronze", "Bronze", 20),
                        R("Iron", "Iron", 30),
                        R("Silver", "Silver", 30),
                        R("BlackMetal", "Black Metal", 30),
                        R("BlackMarble", "Black Marble", 30),
                    },
                    Rewards = new List<QuestReward>
                    {
                        G("Coins", 2000), G("Iron", 30), G("Silver", 30),
                        G("BlackMetal", 30), G("Ruby", 10),
                    },
                }
            },
        };

        /// <summary>
        /// Short factory, private and called only inside the initializer above, so each requirement
        /// fits on one line.
        /// </summary>
        private static QuestRequirement R(string prefab, string display, int amount)
        {
            return new QuestRequirement(prefab, display, amount);
        }

        /// <summary>
        /// The reward counterpart of R, likewise called only by the initializer.
        /// </summary>
        private static QuestReward G(string prefab, int amount)
        {
            return new QuestReward(prefab, amount);
        }

        /// <summary>
        /// Returns null for any stage outside 1 to 8. The behaviour clamps its stored stage to at
        /// least 1 and stops on null, so a stored stage above 8 shows and submits nothing.
        /// </summary>
        public static TreasureQuest Get(int stage)
        {
            TreasureQuest quest;
            // TryGetValue avoids the exception that the indexer throws for an unknown key.
            return Quests.TryGetValue(stage, out quest) ? quest : null;
        }
    }
}
