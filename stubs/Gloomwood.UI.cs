// Stand-in for the game Gloomwood's inventory grids.
using Gloomwood.Entity.Items;
using UnityEngine;

namespace Gloomwood.UI;

public enum InventoryGridTypeFlags { General, Melee, Ranged }
public class UIWindow : MonoBehaviour { public Vector3 localPositionStart; }
public class InventoryCell : MonoBehaviour { }
public class InventoryPanel : MonoBehaviour { public InventoryGrid[] grids; }
public class InventoryGrid : UIWindow
{
    public class NavigationSettings { public InventoryGrid[] upTargets, downTargets, leftTargets, rightTargets; }
    public string gridId;
    public int gridIndex;
    public Vector2 referenceWorldSize;
    public NavigationSettings navigation = new();
    public string GridId => gridId;
    public InventoryGridTypeFlags GridType { get; set; }
    public int GridSize { get; set; } = 1;
    public int MaxItemCount => GridSize;
    public int ItemCount => GetComponentsInChildren<InventoryItem>(true).Length;
    public InventoryPanel Panel { get; set; }
    public void TryInitialize() => Resize(GridSize);
    public void Resize(int size)
    {
        for (int i = GetComponentsInChildren<InventoryCell>(true).Length; i < size; i++)
            new GameObject("Cell").AddComponent<InventoryCell>().transform.parent = transform;
        GridSize = size;
    }
    public bool AllowItem(InventoryItem item) =>
        GridType == InventoryGridTypeFlags.General || item.ItemGroup == ItemGroups.Weapon && (int)item.EquipType == (int)GridType;
}
