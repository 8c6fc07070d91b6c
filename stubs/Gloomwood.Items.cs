// Stand-in for the game Gloomwood's items, the player's inventory and its save data.
using System.Linq;
using Gloomwood.UI;
using UnityEngine;

namespace Gloomwood.Entity.Items;

public enum ItemGroups { Misc, Weapon }
public enum InventoryItemEquipFlags { None, Melee, Ranged }
public struct InventoryGridVector { public int index; }
public struct InventoryItemSaveData { public string gridId; public InventoryGridVector grid; }
public class PlayerInventorySaveData { public InventoryItemSaveData[] items, shortcuts; }
public class InventoryItem : MonoBehaviour
{
    public ItemGroups ItemGroup { get; set; }
    public InventoryItemEquipFlags EquipType { get; set; }
}
public class PlayerInventory : MonoBehaviour
{
    public InventoryGrid[] grids;
    public void OnEntityInitialize() { foreach (var grid in grids) grid.TryInitialize(); }
    public bool TryGetGrid(string gridId, out InventoryGrid grid) => grid = grids.FirstOrDefault(g => g.GridId == gridId);
    bool TryFindGrid(InventoryItem item, bool allowReplace, ref InventoryGrid grid) => TryFindGrid(item, item.EquipType, allowReplace, ref grid);
    bool TryFindGrid(InventoryItem item, InventoryItemEquipFlags flags, bool allowReplace, ref InventoryGrid grid)
    {
        if (!grid || !grid.AllowItem(item))
            grid = grids.FirstOrDefault(g => g.AllowItem(item) && (flags == InventoryItemEquipFlags.None || (int)g.GridType == (int)flags));
        return grid && (grid.ItemCount < grid.MaxItemCount || allowReplace);
    }
    public PlayerInventorySaveData SaveData() => new() { items = Saved(g => true), shortcuts = Saved(g => g.GridType != InventoryGridTypeFlags.General) };
    InventoryItemSaveData[] Saved(System.Func<InventoryGrid, bool> kept) => grids.Where(kept).SelectMany(g => g.GetComponentsInChildren<InventoryItem>(true)
        .Select(_ => new InventoryItemSaveData { gridId = g.GridId, grid = new InventoryGridVector { index = g.gridIndex } })).ToArray();
}
