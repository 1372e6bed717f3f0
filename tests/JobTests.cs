using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// One class, so the tests share the one load of the plugin and the scene and never run in parallel.
public class JobTests
{
    static readonly GameObject Hammer;

    static JobTests() => Hammer = Host.Start();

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
        var pieces = Hammer.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces.m_pieces;
        var before = pieces.ToList();
        var terminal = new Terminal();
        terminal.m_input.text = "DungeonChest";
        Player.m_debugMode = false;
        terminal.InputText();
        Assert.Equal(before, pieces);
        Player.m_debugMode = true;
        terminal.InputText();
        terminal.InputText();
        var lime = "<color=lime>Adding Dungeon Chest to Hammer</color>";
        Assert.Equal(new[] { "DungeonChest", lime, lime }, terminal.m_output);
        Assert.All(Chests, chest => Assert.Single(pieces, chest));
    }

    [Fact]
    public void ChestIsPlacedInDebugModeOnly()
    {
        var piece = Chests.First().GetComponent<Piece>();
        var asked = TextInput.instance.m_receiver;
        Player.m_debugMode = false;
        Assert.False(new Player().PlacePiece(piece));
        Assert.Same(asked, TextInput.instance.m_receiver);
        Player.m_debugMode = true;
        Assert.True(new Player().PlacePiece(piece));
        Assert.NotSame(asked, TextInput.instance.m_receiver);
    }
}
