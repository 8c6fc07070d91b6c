/*
 * Runs the GloomwoodSecondMelee plug-in against a small player inventory from the command line. It
 * builds melee, ranged and backpack grids, initializes them, and prints every melee-type grid's
 * position, reference size and navigation targets. Each remaining argument is an item kind that
 * PickUp places, printing the grid it landed in. The save data's item and shortcut entries are
 * printed last. The tests reuse Build, Item and PickUp, and PickUp reaches the game's non-public
 * grid search through TryFindGrid by reflection.
 */
using System;
using System.Linq;
using System.Reflection;
using Gloomwood.Entity.Items;
using Gloomwood.UI;
using GloomwoodSecondMelee;
using UnityEngine;

// Defaults: a 2 by 1 melee reference size, one melee cell, then five item kinds to pick up in
// order.
if (args.Length == 0) args = "2 1 1 melee melee melee ranged misc".Split(' ');
// The stub's AddComponent invokes an Awake method found on Plugin, so the plug-in's set-up runs
// before any inventory exists.
new GameObject("BepInEx").AddComponent<Plugin>();
var inventory = Build(new Vector2(float.Parse(args[0]), float.Parse(args[1])), int.Parse(args[2]));
inventory.OnEntityInitialize();
foreach (var grid in inventory.grids.Where(g => g.GridType == InventoryGridTypeFlags.Melee))
{
    // Only the navigation arrays that are set are printed, each by its first target's id.
    var targets = typeof(InventoryGrid.NavigationSettings).GetFields().Where(f => f.GetValue(grid.navigation) != null)
        .Select(f => $"{f.Name} {((InventoryGrid[])f.GetValue(grid.navigation))[0].GridId}");
    Console.WriteLine($"{grid.GridId} at {grid.transform.localPosition}, size {grid.referenceWorldSize}: {string.Join(", ", targets)}");
}
foreach (var kind in args.Skip(3)) Console.WriteLine($"{kind} -> {PickUp(inventory, kind)}");
// Items covers every grid, while shortcuts leaves out General grids, so backpack items appear only
// in the first list.
var save = inventory.SaveData();
foreach (var entry in save.items) Console.WriteLine($"item in {entry.gridId}, index {entry.grid.index}");
foreach (var entry in save.shortcuts) Console.WriteLine($"shortcut to {entry.gridId}, index {entry.grid.index}");
return 0;

public static partial class Program
{
    public static PlayerInventory Build(Vector2 meleeSize, int meleeCells)
    {
        var panel = new GameObject("InventoryPanel").AddComponent<InventoryPanel>();
        var inventory = new GameObject("Player").AddComponent<PlayerInventory>();
        var layout = new[] { ("grid_melee", InventoryGridTypeFlags.Melee, meleeCells), ("grid_ranged", InventoryGridTypeFlags.Ranged, 1),
            ("grid_backpack", InventoryGridTypeFlags.General, 8) };
        // Panel and inventory start out sharing one array instance, and each grid's gridIndex is
        // its layout position: melee 0, ranged 1, backpack 2.
        inventory.grids = panel.grids = layout.Select((g, index) =>
        {
            var grid = new GameObject(g.Item1).AddComponent<InventoryGrid>();
            grid.transform.parent = panel.transform;
            (grid.gridId, grid.GridType, grid.GridSize, grid.gridIndex, grid.Panel) = (g.Item1, g.Item2, g.Item3, index, panel);
            return grid;
        }).ToArray();
        // Only the melee grid gets a reference size, and the others keep (0, 0).
        inventory.grids[0].referenceWorldSize = meleeSize;
        return inventory;
    }
    public static InventoryItem Item(string kind)
    {
        var item = new GameObject(kind).AddComponent<InventoryItem>();
        // The parse ignores case, so "melee" and "ranged" give their flags, while "misc" fails and
        // leaves None, which marks the item Misc rather than Weapon.
        Enum.TryParse(kind, true, out InventoryItemEquipFlags equipType);
        (item.EquipType, item.ItemGroup) = (equipType, equipType == InventoryItemEquipFlags.None ? ItemGroups.Misc : ItemGroups.Weapon);
        return item;
    }
    // The game's own call of a non-public TryFindGrid, the grid last: the id of the grid found, or "none".
    public static string TryFindGrid(PlayerInventory inventory, params object[] args)
    {
        // The overload is picked by argument count: three for (item, allowReplace, ref grid), four
        // with the equip flags as well. Invoke writes the ref result back into args, which is why
        // the last argument is read afterwards.
        var found = (bool)typeof(PlayerInventory).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
            .Single(m => m.Name == "TryFindGrid" && m.GetParameters().Length == args.Length).Invoke(inventory, args);
        return found ? ((InventoryGrid)args[^1]).GridId : "none";
    }
    // Puts the item into a free cell of the grid found, else in place of the first cell's item.
    public static string PickUp(PlayerInventory inventory, string kind)
    {
        var item = Item(kind);
        // The search starts from a null grid and allows replacing. A "none" result matches no grid
        // id, so TryGetGrid fails and "none" is returned.
        if (!inventory.TryGetGrid(TryFindGrid(inventory, item, true, null), out var grid)) return "none";
        // OrderBy is stable, so the first empty cell wins, and with no empty cell the first cell
        // is taken.
        var cell = grid.GetComponentsInChildren<InventoryCell>(true).OrderBy(c => c.GetComponentsInChildren<InventoryItem>(true).Length).First();
        // The displaced items leave the hierarchy, so they are no longer counted or saved.
        foreach (var old in cell.GetComponentsInChildren<InventoryItem>(true)) old.transform.parent = null;
        item.transform.parent = cell.transform;
        return grid.GridId;
    }
}
