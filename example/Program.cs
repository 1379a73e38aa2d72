// Plays the host's part: the mod loader loads the plug-in, the game raises its prefabs event and
// shows the hammer's build menu, then a player uses the table through commands read from stdin.
using System;
using System.Collections.Generic;
using System.Linq;
using DalnoRa;
using Jotunn.Managers;
using UnityEngine;

// Load must run first: it empties the world and creates the ObjectDB, ZNetScene, MessageHud and
// Localization instances that the plug-in and every command below read.
GameStandIn.Load();
// AddComponent runs the plug-in's Awake at once, as the loader's manager object would.
new GameObject("BepInEx_Manager").AddComponent<DalnoRaPlugin>();
// Raised only after Load, so the hammer table the plug-in adds its piece to already exists in
// ZNetScene.
PrefabManager.InvokeOnVanillaPrefabsAvailable();

var hammer = PieceManager.Instance.GetPieceTable("_HammerPieceTable");
Console.WriteLine("Hammer build menu:");
foreach (var piece in hammer.m_pieces.Select(p => p.GetComponent<Piece>()))
{
    Console.WriteLine($"  {Localization.instance.Localize(piece.m_name)}: {Localization.instance.Localize(piece.m_description)}");
    Console.WriteLine($"  {piece.m_category}, crafted at {piece.m_craftingStation}, costs " +
                      string.Join(", ", piece.m_resources.Select(r => $"{r.m_amount} {r.m_resItem.gameObject.name}")));
}

var players = new Dictionary<string, Player>();
TreasureTableBehaviour table = null;
string line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    Console.WriteLine("> " + line);
    var player = Player.m_localPlayer;
    switch (words[0])
    {
        case "player":
            // A known name reuses its Player and keeps its first ID; words[2] is read only for a
            // new name.
            if (!players.TryGetValue(words[1], out player))
            {
                player = players[words[1]] = new GameObject(words[1]).AddComponent<Player>();
                player.SetPlayerID(long.Parse(words[2]), words[1]);
            }
            // Hover and use learn who acts from Player.m_localPlayer, so this switch lets one
            // console play several players.
            Player.m_localPlayer = player;
            break;
        case "give":
            var item = ObjectDB.instance.GetItemPrefab(words[1]);
            if (item == null) Console.WriteLine($"There is no item {words[1]}.");
            else player.GetInventory().AddItem(item, int.Parse(words[2]));
            break;
        case "place":
            var placed = UnityEngine.Object.Instantiate(hammer.m_pieces.First(p => p.name == "piece_dalnora"), new Vector3(), Quaternion.identity);
            // The creator is set after Instantiate has run Awake and before RunFrame runs Start;
            // without a player the table keeps creator 0 and stays unbound.
            if (player != null) placed.GetComponent<Piece>().SetCreator(player.GetPlayerID());
            UnityEngine.Object.RunFrame();
            table = placed.GetComponent<TreasureTableBehaviour>();
            break;
        case "hover":
            Console.WriteLine(Localization.instance.Localize(table.GetHoverText()));
            break;
        case "use":
        case "alt":
        case "hold":
            table.Interact(player, words[0] == "hold", words[0] == "alt");
            break;
        case "inventory":
            foreach (var stack in player.GetInventory().GetAllItems()) Console.WriteLine($"  {stack.m_dropPrefab.name} x{stack.m_stack}");
            break;
        case "ground":
            // The world list holds only instantiated objects, so the item prefabs made by Load are
            // not listed, only copies such as dropped rewards.
            foreach (var drop in UnityEngine.Object.FindObjectsOfType<ItemDrop>()) Console.WriteLine($"  {drop.gameObject.name} x{drop.m_itemData.m_stack}");
            break;
        default:
            Console.WriteLine("Commands: player NAME ID, give ITEM AMOUNT, place, hover, use, alt, hold, inventory, ground.");
            break;
    }
}
