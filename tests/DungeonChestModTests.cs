using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// One class, so the tests share the one load of the plugin and the scene and never run in parallel.
public class DungeonChestModTests
{
    static readonly List<GameObject> HammerPieces;

    static DungeonChestModTests() => HammerPieces = Host.Start();

    /// <summary>
    /// Suffixes 2 to 10 give five names. A name that is not registered yields null from GetPrefab,
    /// so the asserts fail on a missing chest.
    /// </summary>
    static IEnumerable<GameObject> Chests => new[] { 2, 4, 6, 8, 10 }.Select(i => ZNetScene.instance.GetPrefab($"kg_DungeonChest_{i}"));

    [Fact]
    public void LoadRegistersTheFiveChestsAndTheirName()
    {
        Assert.All(Chests, chest => Assert.NotNull(chest.GetComponent<Container>()));
        Assert.Equal("Dungeon Chest", Localization.instance.Localize("$kg_DungeonChest"));
    }

    [Fact]
    public void ConsoleCommandAddsEachChestOnceInDebugModeOnly()
    {
        var before = HammerPieces.ToList();
        var terminal = new Terminal();
        terminal.m_input.text = "DungeonChest";
        Player.m_debugMode = false;
        terminal.InputText();
        Assert.Equal(before, HammerPieces);
        Player.m_debugMode = true;
        terminal.InputText();
        terminal.InputText();
        var lime = "<color=lime>Adding Dungeon Chest to Hammer</color>";
        Assert.Equal(new[] { "DungeonChest", lime, lime }, terminal.m_output);
        // Assert.Single with an item needs exactly one match, so the second command must not add
        // the chests again.
        Assert.All(Chests, chest => Assert.Single(HammerPieces, chest));
    }

    [Fact]
    public void ChestIsPlacedInDebugModeOnly()
    {
        var piece = Chests.First().GetComponent<Piece>();
        var asked = TextInput.instance.m_receiver;
        Player.m_debugMode = false;
        Assert.False(new Player().PlacePiece(piece));
        // A refused placement asks for no text, so the receiver from an earlier placement stays.
        Assert.Same(asked, TextInput.instance.m_receiver);
        Player.m_debugMode = true;
        Assert.True(new Player().PlacePiece(piece));
        Assert.NotSame(asked, TextInput.instance.m_receiver);
    }

    // Places a chest as the player does and types its data at the prompt.
    static Container Place(string data)
    {
        Player.m_debugMode = true;
        new Player().PlacePiece(Chests.First().GetComponent<Piece>());
        var prompt = TextInput.instance.m_receiver;
        prompt.SetText(data);
        return ((Component)prompt).GetComponent<Container>();
    }

    static void RunTo(double gameTime)
    {
        while (EnvMan.instance.m_totalSeconds < gameTime) Host.Step();
    }

    [Fact]
    public void ChestDataFillsTheChest() =>
        Assert.Equal("Wood 10, Coins 50", Host.Contents(Place(" 600 ,Wood, 10,  Coins,50 ").m_inventory));

    [Fact]
    public void BadChestDataRemovesTheChest()
    {
        // Assert.False takes the chest through Object's implicit bool, which is false once the
        // chest is destroyed.
        foreach (var data in new[] { "soon, Wood, 1", "600, Wood, many", "600, Wood", "600, Nothing, 1", "600, kg_DungeonChest_4, 1" })
            Assert.False(Place(data), data);
    }

    [Fact]
    public void FirstOpeningStartsTheCountdownAndTheRefillClearsIt()
    {
        var chest = Place("600, Wood, 10");
        chest.m_inventory.RemoveAll();
        EnvMan.instance.m_totalSeconds = 1000;
        chest.Interact();
        RunTo(1300);
        chest.Interact();
        // The countdown runs from the first opening at 1000, not the second at 1300. With 600 s,
        // the refill is due at 1600, so at 1590 the chest is still empty.
        RunTo(1590);
        Assert.Empty(chest.m_inventory.m_items);
        RunTo(1600);
        Assert.Equal("Wood 10", Host.Contents(chest.m_inventory));
        chest.m_inventory.AddItem(ZNetScene.instance.GetPrefab("Stone"), 1);
        chest.Interact();
        RunTo(2190);
        // Opening at 1600 starts a new countdown due at 2200. At that point the refill gives back
        // only the Wood 10 set by the data, and the added Stone is gone.
        Assert.Equal("Wood 10, Stone 1", Host.Contents(chest.m_inventory));
        RunTo(2200);
        Assert.Equal("Wood 10", Host.Contents(chest.m_inventory));
    }

    [Fact]
    public void PlainContainerOpens()
    {
        var box = new GameObject("Box").AddComponent<Container>();
        box.m_name = "$piece_chest";
        Assert.True(box.Interact());
    }
}
