/*
 * Checks what the plug-in does to an inventory built by the example's Build helper. The tests
 * cover whether a second melee grid is added and where, whether a multi-cell melee grid is left
 * alone, which grid items are routed to, and the indexes the save data records. Start gives the
 * default case: a 2 by 1 melee grid with one cell, already initialized.
 */
using System.Linq;
using Gloomwood.Entity.Items;
using GloomwoodSecondMelee;
using UnityEngine;
using Xunit;

public class PluginTests
{
    /// <summary>
    /// A static constructor runs once before the class is first used, so every test shares one
    /// plug-in instance.
    /// </summary>
    static PluginTests() { new GameObject("BepInEx").AddComponent<Plugin>(); }

    static PlayerInventory Start()
    {
        var inventory = Program.Build(new Vector2(2, 1), 1);
        inventory.OnEntityInitialize();
        return inventory;
    }

    [Fact]
    public void LoadingPatchesTheGame() => Assert.True(Start().TryGetGrid(Plugin.SecondGridId, out _));

    [Theory]
    [InlineData(2, 1)]
    [InlineData(1, 2)]
    public void MeleeGridGetsOneEmptySecondCellAlongItsLongerSide(float width, float height)
    {
        var inventory = Program.Build(new Vector2(width, height), 1);
        // Only the melee grid gets its cell first, so the picked-up item is already in place
        // before the full initialization runs.
        inventory.grids[0].TryInitialize();
        Program.PickUp(inventory, "melee");
        inventory.OnEntityInitialize();
        // Initializing twice and expecting four grids checks that the second call adds no further
        // grid.
        inventory.OnEntityInitialize();
        var (original, second) = (inventory.grids[0], inventory.grids[^1]);
        // The new grid must also appear as the panel's fourth grid, take index 3 after the three
        // built ones, and stay empty despite the existing melee item.
        Assert.Equal((4, second, Plugin.SecondGridId, 3, 0),
            (inventory.grids.Length, original.Panel.grids[3], second.GridId, second.gridIndex, second.ItemCount));
        var (a, b, size, navigation) = (original.transform.localPosition, second.transform.localPosition, second.referenceWorldSize, second.navigation);
        // With (2, 1) the x branch applies: the original moves to -0.5, the second sits at 0.5
        // with width 0.96, and they become each other's right and left targets. With (1, 2) the
        // same holds on y with up and down.
        Assert.Equal((-0.5f, 0.5f, 0.96f, second, original), width > height
            ? (a.x, b.x, size.x, original.navigation.rightTargets[0], navigation.leftTargets[0])
            : (a.y, b.y, size.y, original.navigation.upTargets[0], navigation.downTargets[0]));
    }

    [Fact]
    public void MeleeGridOfSeveralCellsIsRefused()
    {
        var inventory = Program.Build(new Vector2(2, 1), 2);
        var grids = inventory.grids;
        inventory.OnEntityInitialize();
        // Assert.Same checks that the very same array is kept, not an equal copy.
        Assert.Same(grids, inventory.grids);
        Assert.Equal("grid_ranged", Program.PickUp(inventory, "ranged"));
    }

    [Fact]
    public void MeleeWeaponsGoToAFreeMeleeCellAndOtherItemsKeepTheNativeGrid()
    {
        var (inventory, melee) = (Start(), Program.Item("melee"));
        Assert.Equal(("grid_ranged", "grid_backpack"), (Program.PickUp(inventory, "ranged"), Program.PickUp(inventory, "misc")));
        Assert.Equal("grid_melee", Program.PickUp(inventory, "melee"));
        // A backpack passed in as the starting grid accepts the melee item and has room, so the
        // three-argument search keeps it.
        Assert.Equal("grid_backpack", Program.TryFindGrid(inventory, melee, false, inventory.grids[2]));
        // The only melee cell is full, so the four-argument search is expected to return the
        // second grid.
        Assert.Equal(Plugin.SecondGridId, Program.TryFindGrid(inventory, melee, InventoryItemEquipFlags.Melee, false, null));
        Assert.Equal(Plugin.SecondGridId, Program.PickUp(inventory, "melee"));
        // Once both melee grids are full, replacing is allowed and the third weapon goes back to
        // grid_melee. Without replacing, the search gives "none".
        Assert.Equal("grid_melee", Program.PickUp(inventory, "melee"));
        Assert.Equal("none", Program.TryFindGrid(inventory, melee, false, null));
    }

    [Fact]
    public void SavesGiveTheSecondCellIndexZero()
    {
        var inventory = Start();
        foreach (var kind in new[] { "melee", "melee", "ranged" }) Program.PickUp(inventory, kind);
        var save = inventory.SaveData();
        // Entries follow the grid order: melee 0, ranged 1, then the second grid, saved with index
        // 0 although its gridIndex is 3. The backpack holds nothing, so the shortcut list matches.
        var saved = new[] { ("grid_melee", 0), ("grid_ranged", 1), (Plugin.SecondGridId, 0) };
        Assert.Equal(saved, save.items.Select(e => (e.gridId, e.grid.index)));
        Assert.Equal(saved, save.shortcuts.Select(e => (e.gridId, e.grid.index)));
    }
}
