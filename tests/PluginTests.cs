using System.Linq;
using Gloomwood.Entity.Items;
using GloomwoodSecondMelee;
using UnityEngine;
using Xunit;

public class PluginTests
{
    static PluginTests() { new GameObject("BepInEx").AddComponent<Plugin>(); }

    static PlayerInventory Start()
    {
        var inventory = Program.Build(new Vector2(2, 1), 1);
        inventory.OnEntityInitialize();
        return inventory;
    }

    [Fact]
    public void LoadingPatchesTheGame() => Assert.True(Start().TryGetGrid(Plugin.SecondGridId, out _));
}
