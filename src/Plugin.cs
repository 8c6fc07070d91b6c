/*
 * Adds a second one-item melee grid to the player inventory and routes weapons into it. During
 * inventory initialization the existing melee grid is cloned, the two are laid out side by side
 * within the original area, and the clone gets navigation that points back to the original. A
 * postfix on both TryFindGrid overloads sends an equippable weapon to whichever melee grid is
 * empty. A save postfix sets the stored grid index of every saved entry in the clone to zero. All
 * private field access goes through Field, which returns null for a missing name, so the next
 * GetValue or SetValue throws.
 */
using BepInEx;
using HarmonyLib;
using Gloomwood.Entity.Items;
using Gloomwood.UI;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace GloomwoodSecondMelee
{
    [BepInPlugin("local.gloomwood.dualmelee", "SecondMelee", "1.0.2")]
    public sealed class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Save and lookup id of the cloned grid; IsMeleeGrid, the save postfix and the TryFindGrid
        /// postfix all match on it.
        /// </summary>
        public const string SecondGridId = "grid_melee_dual";
        /// <summary>
        /// Set in Awake so the nested static patch classes can log.
        /// </summary>
        internal static BepInEx.Logging.ManualLogSource Log;
        void Awake()
        {
            Log = Logger;
            // PatchAll applies every HarmonyPatch class in this assembly, including the three
            // nested ones below.
            new Harmony("local.gloomwood.dualmelee").PatchAll();
            Logger.LogInfo("SecondMelee loaded. Native inventory shortcuts select each weapon independently.");
        }
        internal static FieldInfo Field(System.Type type, string name) { return type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic); }
        /// <summary>
        /// Unity's bool conversion makes a null or destroyed grid return false.
        /// </summary>
        internal static bool IsMeleeGrid(InventoryGrid grid) { return grid && (grid.GridId == "grid_melee" || grid.GridId == SecondGridId); }
        /// <summary>
        /// Takes the object built by SaveData and walks its items and shortcuts arrays by field
        /// name; each element carries a gridId string and a grid vector.
        /// </summary>
        internal static void SetSafeFallbackIndices(object data)
        {
            foreach (string fieldName in new[] { "items", "shortcuts" })
            {
                var list = (System.Array)Field(data.GetType(), fieldName).GetValue(data);
                for (int i = 0; i < list.Length; i++)
                {
                    var pair = list.GetValue(i);
                    if ((string)Field(pair.GetType(), "gridId").GetValue(pair) != SecondGridId) continue;
                    var gridField = Field(pair.GetType(), "grid");
                    // The vector is written back into the pair and the pair back into the array,
                    // so the change holds even if these are structs that GetValue hands out as
                    // boxed copies.
                    var reference = (InventoryGridVector)gridField.GetValue(pair);
                    // The clone holds at most one item, so index 0 is its only position.
                    reference.index = 0;
                    gridField.SetValue(pair, reference);
                    list.SetValue(pair, i);
                }
            }
        }
        [HarmonyPatch(typeof(PlayerInventory), "SaveData")]
        static class SaveFallback { static void Postfix(object __result) { SetSafeFallbackIndices(__result); } }
        [HarmonyPatch(typeof(PlayerInventory), "OnEntityInitialize")]
        static class AddSecondCell
        {
            /// <summary>
            /// As a prefix, this runs before the native OnEntityInitialize body, so that body reads
            /// the extended grids field.
            /// </summary>
            static void Prefix(PlayerInventory __instance)
            {
                var gridsField = Field(typeof(PlayerInventory), "grids");
                var grids = (InventoryGrid[])gridsField.GetValue(__instance);
                // An existing clone means the inventory was already extended, so re-initializing
                // adds no third grid.
                if (grids == null || grids.Any(g => g && g.GridId == SecondGridId)) return;
                var original = grids.FirstOrDefault(g => g && g.GridId == "grid_melee");
                if (!original) return;
                // Refuse an unexpected layout rather than resizing unrelated cells.
                if (original.GridType != InventoryGridTypeFlags.Melee || original.MaxItemCount != 1)
                { Log.LogInfo("Unsupported melee grid; refusing to change inventory."); return; }
                // Instantiate copies the original's components, cells and settings under the same
                // parent.
                var duplicate = Instantiate(original, original.transform.parent);
                duplicate.name = "SecondMelee Second Cell";
                Field(typeof(InventoryGrid), "gridId").SetValue(duplicate, SecondGridId);
                // The new index equals the clone's position once it is appended below; with five
                // grids it becomes 5.
                Field(typeof(InventoryGrid), "gridIndex").SetValue(duplicate, grids.Length);
                // Remove the cells copied from the original grid.
                foreach (var cell in duplicate.GetComponentsInChildren<InventoryCell>(true))
                    Object.DestroyImmediate(cell.gameObject);

                // Lay out the existing melee grid and its duplicate on one line.
                var size = (Vector2)Field(typeof(InventoryGrid), "referenceWorldSize").GetValue(original);
                // The longer side of the reference size sets the split axis; a square area splits
                // horizontally.
                Vector3 axis = size.x >= size.y ? Vector3.right : Vector3.up;
                float axisSize = size.x >= size.y ? size.x : size.y;
                // Shrink each cell so the two fit within the original area.
                var cellSize = size.x >= size.y ? new Vector2(size.x * 0.48f, size.y) : new Vector2(size.x, size.y * 0.48f);
                var origin = original.transform.localPosition;
                // For a size of (2, 1): axisSize is 2, each cell is (0.96, 1), and the centres sit
                // 0.5 left and right of origin, so the cells span -0.98 to -0.02 and 0.02 to 0.98,
                // leaving a gap inside the old width.
                SetCellLayout(original, origin - axis * axisSize * 0.25f, cellSize);
                SetCellLayout(duplicate, origin + axis * axisSize * 0.25f, cellSize);

                var panelGridsField = Field(typeof(InventoryPanel), "grids");
                // The clone is also appended to the owning panel's grid list; that step is skipped
                // if the list is null.
                var panelGrids = (InventoryGrid[])panelGridsField.GetValue(original.Panel);
                if (panelGrids != null) panelGridsField.SetValue(original.Panel, panelGrids.Concat(new[] { duplicate }).ToArray());
                gridsField.SetValue(__instance, grids.Concat(new[] { duplicate }).ToArray());
                ConnectNavigation(original, duplicate);
                Log.LogInfo("Created two melee cells with native item filtering and save IDs.");
            }

            /// <summary>
            /// The size and start position are set before TryInitialize and Resize so both use the
            /// new layout.
            /// </summary>
            static void SetCellLayout(InventoryGrid grid, Vector3 position, Vector2 size)
            {
                Field(typeof(InventoryGrid), "referenceWorldSize").SetValue(grid, size);
                grid.transform.localPosition = position;
                Field(typeof(UIWindow), "localPositionStart").SetValue(grid, position);
                grid.TryInitialize();
                grid.Resize(grid.GridSize);
            }
            static void ConnectNavigation(InventoryGrid first, InventoryGrid second)
            {
                var field = Field(typeof(InventoryGrid), "navigation");
                var original = (InventoryGrid.NavigationSettings)field.GetValue(first);
                // The clone starts with the same outward targets as the original; one direction is
                // then replaced by a link back to it.
                var updated = new InventoryGrid.NavigationSettings
                {
                    upTargets = original.upTargets, downTargets = original.downTargets,
                    leftTargets = original.leftTargets, rightTargets = original.rightTargets
                };
                // The small tolerance absorbs float noise; the horizontal split from the prefix
                // gives different x positions.
                bool sideBySide = Mathf.Abs(first.transform.localPosition.x - second.transform.localPosition.x) > 0.0001f;
                if (sideBySide)
                {
                    // Connect the pair with left/right navigation.
                    updated.leftTargets = new[] { first };
                    original.rightTargets = new[] { second };
                }
                else
                {
                    // Stacked cells connect with up/down navigation.
                    updated.downTargets = new[] { first };
                    original.upTargets = new[] { second };
                }
                field.SetValue(second, updated);
            }
        }

        // Prefer a free legal melee cell when one exists; otherwise keep the native result.
        [HarmonyPatch]
        static class PreferFreeMeleeCell
        {
            /// <summary>
            /// Harmony calls this to collect the patch targets, so the one postfix applies to both
            /// overloads.
            /// </summary>
            static IEnumerable<MethodBase> TargetMethods()
            {
                // Reflect both non-public overloads directly.
                var byRef = typeof(InventoryGrid).MakeByRefType();
                var flags = BindingFlags.Instance | BindingFlags.NonPublic;
                yield return typeof(PlayerInventory).GetMethod("TryFindGrid", flags,
                    null, new[] { typeof(InventoryItem), typeof(bool), byRef }, null);
                yield return typeof(PlayerInventory).GetMethod("TryFindGrid", flags,
                    null, new[] { typeof(InventoryItem), typeof(InventoryItemEquipFlags),
                        typeof(bool), byRef }, null);
            }
            /// <summary>
            /// Harmony binds item and grid by parameter name; __result carries the native return
            /// value.
            /// </summary>
            static void Postfix(PlayerInventory __instance, InventoryItem item, ref InventoryGrid grid, ref bool __result)
            {
                // Only equippable weapons are redirected.
                if (!item || item.ItemGroup != ItemGroups.Weapon || item.EquipType == InventoryItemEquipFlags.None) return;
                // Both grids must exist; if the prefix refused to clone, nothing is redirected.
                if (!__instance.TryGetGrid("grid_melee", out var original) || !__instance.TryGetGrid(SecondGridId, out var duplicate)) return;
                // Only the original's filter is checked, because the clone was copied from it.
                if (!original.AllowItem(item)) return;
                // An explicitly supplied target outside the melee and weapon cells
                // keeps its native handling.
                if (grid && !IsMeleeGrid(grid) && grid.GridType != InventoryGridTypeFlags.Ranged) return;
                // The original is tried first; if it holds a sword and the clone is empty, the
                // clone is chosen.
                var target = original.ItemCount == 0 ? original : duplicate.ItemCount == 0 ? duplicate : null;
                if (!target) return; // Preserve the native replacement branch when both cells are full.
                grid = target;
                // Success is reported even when the native search failed, since an empty melee
                // cell was found.
                __result = true;
            }
        }
    }
}
