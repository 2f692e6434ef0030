/*
 * Harmony postfix on the game's InventoryController, applied by Plugin.Awake. When the controller
 * starts, opens or closes its inventory, or refreshes, it is handed to SetsPanel and the panel is
 * marked dirty, so the HUD shows from the game's start and the panel follows the inventory and its
 * current character.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace EquipmentSets
{
    [HarmonyPatch]
    internal static class InventoryPatches
    {
        private static IEnumerable<MethodBase> TargetMethods()
        {
            yield return AccessTools.Method(typeof(InventoryController), "Start");
            yield return AccessTools.Method(typeof(InventoryController), nameof(InventoryController.OpenInventory));
            yield return AccessTools.Method(typeof(InventoryController), nameof(InventoryController.CloseInventory));
            yield return AccessTools.Method(typeof(InventoryController), nameof(InventoryController.Refresh));
        }

        private static void Postfix(InventoryController __instance)
        {
            SetsPanel.Attach(__instance);
        }
    }
}
