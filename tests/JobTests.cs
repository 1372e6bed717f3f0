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
}
