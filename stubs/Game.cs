// Stand-in for the game's own classes that the plug-in and its host call, in the global namespace as
// the game has them. There is no network: each object's ZDO is shared by every player on this
// machine. GameStandIn.Load makes the game's prefabs, as the game does before mods see them.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public interface Hoverable
{
    string GetHoverText();
    string GetHoverName();
}

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
    bool UseItem(Humanoid user, ItemDrop.ItemData item);
}

/// <summary>
/// An object's networked values by key; a value unset, or set with another type, reads as the
/// caller's default.
/// </summary>
public sealed class ZDO
{
    private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

    public void Set(string name, string value) => m_values[name] = value;
    public void Set(string name, int value) => m_values[name] = value;
    public void Set(string name, bool value) => m_values[name] = value;

    public string GetString(string name, string defaultValue) => Get(name, defaultValue);
    public int GetInt(string name, int defaultValue) => Get(name, defaultValue);
    public bool GetBool(string name, bool defaultValue) => Get(name, defaultValue);

    private T Get<T>(string name, T defaultValue)
    {
        object value;
        return m_values.TryGetValue(name, out value) && value is T ? (T)value : defaultValue;
    }
}

public sealed class ZNetView : MonoBehaviour
{
    private ZDO m_zdo;

    private void Awake()
    {
        m_zdo = new ZDO();
    }

    public bool IsValid() => m_zdo != null;

    public ZDO GetZDO() => m_zdo;
}

public sealed class ZNetScene
{
    public static ZNetScene instance;
    public readonly List<GameObject> m_prefabs = new List<GameObject>();

    public GameObject GetPrefab(string name) => m_prefabs.Find(p => p.name == name);
}

public sealed class Piece : MonoBehaviour
{
    public sealed class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount;
        public bool m_recover;
    }

    public string m_name;
    public string m_description;
    public string m_category;
    public string m_craftingStation;
    public Requirement[] m_resources = new Requirement[0];
    private long m_creator;

    public void SetCreator(long uid) => m_creator = uid;

    public long GetCreator() => m_creator;
}

public sealed class PieceTable : MonoBehaviour
{
    public readonly List<GameObject> m_pieces = new List<GameObject>();
}

public sealed class MapTable : MonoBehaviour
{
}

public sealed class ItemDrop : MonoBehaviour
{
    public sealed class ItemData
    {
        public sealed class SharedData
        {
            public int m_maxStackSize = 1;
        }

        public int m_stack = 1;
        public GameObject m_dropPrefab;
        public SharedData m_shared = new SharedData();

        /// <summary>
        /// The copy shares m_shared, as every stack of one item does.
        /// </summary>
        public ItemData Clone() => (ItemData)MemberwiseClone();
    }

    public ItemData m_itemData = new ItemData();

    /// <summary>
    /// Writes the stack to the drop's ZDO, which is what another client or a reload reads.
    /// </summary>
    public void Save() => GetComponent<ZNetView>().GetZDO().Set("stack", m_itemData.m_stack);

    internal override Component Copy()
    {
        var copy = (ItemDrop)base.Copy();
        copy.m_itemData = m_itemData.Clone();
        return copy;
    }
}

public sealed class ObjectDB
{
    public static ObjectDB instance;
    public readonly List<GameObject> m_items = new List<GameObject>();

    public GameObject GetItemPrefab(string name) => m_items.Find(p => p.name == name);
}

public sealed class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    /// <summary>
    /// Tops up the item's stacks first, then starts new ones, none above the item's max stack.
    /// </summary>
    public bool AddItem(GameObject prefab, int amount)
    {
        var data = prefab.GetComponent<ItemDrop>().m_itemData;
        foreach (var item in m_inventory.FindAll(i => i.m_dropPrefab == prefab))
        {
            int add = Mathf.Min(item.m_shared.m_maxStackSize - item.m_stack, amount);
            item.m_stack += add;
            amount -= add;
        }
        while (amount > 0)
        {
            var item = data.Clone();
            item.m_dropPrefab = prefab;
            item.m_stack = Mathf.Min(data.m_shared.m_maxStackSize, amount);
            amount -= item.m_stack;
            m_inventory.Add(item);
        }
        return true;
    }

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        item.m_stack -= Mathf.Min(item.m_stack, amount);
        if (item.m_stack == 0) m_inventory.Remove(item);
        return true;
    }
}

public class Humanoid : MonoBehaviour
{
    private readonly Inventory m_inventory = new Inventory();

    public Inventory GetInventory() => m_inventory;
}

public sealed class Player : Humanoid
{
    public static Player m_localPlayer;
    private long m_playerID;
    private string m_playerName = "";

    public void SetPlayerID(long playerID, string name)
    {
        m_playerID = playerID;
        m_playerName = name;
    }

    public long GetPlayerID() => m_playerID;

    public string GetPlayerName() => m_playerName;
}

public sealed class MessageHud
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2,
    }

    public static MessageHud instance;

    public void ShowMessage(MessageType type, string text)
    {
        Console.WriteLine($"[{type}] {text}");
    }
}

/// <summary>
/// Replaces each $key in a text with its translation; unknown keys stay as they are.
/// </summary>
public sealed class Localization
{
    public static Localization instance;
    private readonly Dictionary<string, string> m_translations = new Dictionary<string, string> { { "KEY_Use", "E" } };

    public void AddWord(string key, string text) => m_translations[key] = text;

    public string Localize(string text)
    {
        return Regex.Replace(text, @"\$(\w+)", m => m_translations.TryGetValue(m.Groups[1].Value, out var word) ? word : m.Value);
    }
}

public static class GameStandIn
{
    /// <summary>
    /// Empties the world and makes the game anew: an item prefab for every item the plug-in names
    /// (at the game's max stacks), the hammer's piece table, the cartography table, and the texts.
    /// </summary>
    public static void Load()
    {
        UnityEngine.Object.ClearWorld();
        ObjectDB.instance = new ObjectDB();
        ZNetScene.instance = new ZNetScene();
        MessageHud.instance = new MessageHud();
        Localization.instance = new Localization();

        AddItems(999, "Coins");
        AddItems(30, "Copper Tin Bronze Iron Silver BlackMetal");
        AddItems(20, "RawMeat TrophyEikthyr TrophyTheElder TrophyBonemass TrophyDragonQueen TrophyGoblinKing TrophySeekerQueen");
        AddItems(50, "DeerHide TrollHide Bloodbag Guck WolfPelt FreezeGland LoxPelt Tar BlackMarble Softtissue Carapace " +
                     "FineWood SurtlingCore AncientSeed Amber AmberPearl Ruby Crystal Needle RoyalJelly YggdrasilWood");

        ZNetScene.instance.m_prefabs.Add(new GameObject("_HammerPieceTable").AddComponent<PieceTable>().gameObject);
        var mapTable = new GameObject("piece_cartographytable");
        mapTable.AddComponent<ZNetView>();
        mapTable.AddComponent<Piece>();
        mapTable.AddComponent<MapTable>();
        ZNetScene.instance.m_prefabs.Add(mapTable);
    }

    private static void AddItems(int maxStack, string names)
    {
        foreach (var name in names.Split(' '))
        {
            var prefab = new GameObject(name);
            prefab.AddComponent<ZNetView>();
            prefab.AddComponent<ItemDrop>().m_itemData.m_shared.m_maxStackSize = maxStack;
            ObjectDB.instance.m_items.Add(prefab);
        }
    }
}
