// The start: does the host's part (the loader, the game's scene, the player and the clocks) and runs each of the mod's features once.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using UnityEngine;

var pieces = Host.Start();
Player.m_debugMode = true;
var terminal = new Terminal();
terminal.m_input.text = args.Length > 1 ? args[1] : "dungeonchest";
terminal.InputText();
terminal.m_output.ForEach(Console.WriteLine);
Console.WriteLine("Hammer pieces: " + string.Join(", ", pieces.Select(p => p.name)));
if (pieces.Count == 0)
{
    Console.WriteLine("No dungeon chest in the Hammer: stopping.");
    return;
}
var piece = pieces[0].GetComponent<Piece>();
new Player().PlacePiece(piece);
Console.WriteLine("Placed: " + Localization.instance.Localize(piece.m_name));
Console.WriteLine("Prompt: " + TextInput.instance.m_topic);
var chest = ((Component)TextInput.instance.m_receiver).gameObject;
TextInput.instance.m_receiver.SetText(args.Length > 0 ? args[0] : "600, Wood, 10, Coins, 50");
if (!chest)
{
    Console.WriteLine("The chest was removed: stopping.");
    return;
}
var container = chest.GetComponent<Container>();
Console.WriteLine("Chest: " + Host.Contents(container.m_inventory));
container.m_inventory.RemoveAll();
EnvMan.instance.m_totalSeconds = 1000;
container.Interact();
Console.WriteLine("Emptied and opened at game time 1000");
do Host.Step();
while (chest.GetComponent<ZNetView>().m_zdo.GetLong("LastPickupTime", 0) != 0);
Console.WriteLine($"Refilled at game time {EnvMan.instance.m_totalSeconds}: {Host.Contents(container.m_inventory)}");

public static class Host
{
    // Loads the plugin as the loader does, then wakes the game's scene with its items and the Hammer; gives the Hammer's pieces.
    public static List<GameObject> Start()
    {
        var plugin = Assembly.Load("DungeonChestMod").GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null);
        new GameObject("BepInEx_Manager").AddComponent(plugin);
        var hammer = Item("Hammer");
        var pieces = hammer.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = new PieceTable();
        var scene = new GameObject("_NetScene");
        scene.SetActive(false);
        scene.AddComponent<ZNetScene>().m_prefabs.AddRange(new[] { Item("Wood"), Item("Coins"), Item("Stone"), hammer });
        scene.SetActive(true);
        return pieces.m_pieces;
    }

    // Game and engine time go on together by 10 s.
    public static void Step()
    {
        EnvMan.instance.m_totalSeconds += 10;
        Time.Advance(10);
    }

    static GameObject Item(string name)
    {
        var item = new GameObject(name);
        item.AddComponent<ItemDrop>();
        return item;
    }

    public static string Contents(Inventory inventory) => string.Join(", ", inventory.m_items.Select(i => $"{i.prefab.name} {i.amount}"));
}
