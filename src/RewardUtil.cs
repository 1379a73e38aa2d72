/*
 * Spawns reward items as world drops in front of a player, splitting the amount into stacks no
 * larger than the item's maximum stack size.
 */
using UnityEngine;

namespace DalnoRa
{
    public static class RewardUtil
    {
        public static void Give(Player player, string prefabName, int amount)
        {
            if (player == null || amount <= 0 || ObjectDB.instance == null) return;

            GameObject prefab = ObjectDB.instance.GetItemPrefab(prefabName);
            if (prefab == null)
            {
                DalnoRaPlugin.LogWarning("Reward prefab not found: " + prefabName);
                return;
            }

            var drop = prefab.GetComponent<ItemDrop>();
            if (drop == null) return;

            // Clamped to at least 1 so a zero stack size cannot stall the loop; 150 of an item
            // with a maximum of 50 drops as three stacks of 50.
            int maxStack = Mathf.Max(1, drop.m_itemData.m_shared.m_maxStackSize);
            int remaining = amount;
            int index = 0;
            while (remaining > 0)
            {
                int stack = Mathf.Min(maxStack, remaining);
                // Each further stack spawns 0.15 units farther forward and 0.8 up, so three stacks
                // land at 1.0, 1.15 and 1.3 ahead instead of on one spot.
                Vector3 offset = player.transform.forward * (1.0f + index * 0.15f) + Vector3.up * 0.8f;
                var obj = Object.Instantiate(prefab, player.transform.position + offset, Quaternion.identity);
                var newDrop = obj.GetComponent<ItemDrop>();
                if (newDrop != null)
                {
                    newDrop.m_itemData.m_stack = stack;
                    // Saves the stack to the drop's ZDO, so other clients and a reload see it.
                    newDrop.Save();
                }
                remaining -= stack;
                index++;
            }
        }
    }
}
