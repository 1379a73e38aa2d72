/*
 * Counts and removes items in an inventory by the name of their drop prefab, ignoring case. Both
 * methods sum or drain stacks across every matching slot.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalnoRa
{
    public static class InventoryUtil
    {
        public static int Count(Inventory inventory, string prefabName)
        {
            if (inventory == null) return 0;
            int total = 0;
            foreach (var item in inventory.GetAllItems())
            {
                if (item != null && item.m_dropPrefab != null &&
                    string.Equals(item.m_dropPrefab.name, prefabName, System.StringComparison.OrdinalIgnoreCase))
                {
                    total += item.m_stack;
                }
            }
            return total;
        }

        public static bool Remove(Inventory inventory, string prefabName, int amount)
        {
            if (inventory == null || amount <= 0) return false;
            int remaining = amount;

            // Iterates a copy, because RemoveItem can change the inventory's own list during the
            // loop.
            var items = new List<ItemDrop.ItemData>(inventory.GetAllItems());
            foreach (var item in items)
            {
                if (remaining <= 0) break;
                if (item == null || item.m_dropPrefab == null) continue;
                if (!string.Equals(item.m_dropPrefab.name, prefabName, System.StringComparison.OrdinalIgnoreCase)) continue;

                // Drains stacks in turn: with 25 needed and stacks of 20 and 10, it takes 20, then
                // 5.
                int take = Mathf.Min(item.m_stack, remaining);
                inventory.RemoveItem(item, take);
                remaining -= take;
            }

            // False when the matching stacks held less than the amount, though whatever was found
            // has still been removed.
            return remaining <= 0;
        }
    }
}
