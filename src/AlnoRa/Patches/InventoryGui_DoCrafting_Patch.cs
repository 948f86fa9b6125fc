/*
 * Raises a public static flag whenever InventoryGui.DoCrafting starts, alongside public
 * socket-limit fields that hold default values.
 */
using AlnoRa.Utilities;
using HarmonyLib;
using UnityEngine.EventSystems;

namespace AlnoRa.Patches;

[HarmonyPatch(typeof(InventoryGui), "DoCrafting")]
public static class InventoryGui_DoCrafting_Patch
{
  public static int[] cachedSocketLimits;
  public static bool callingDoCrafting = false;
  public static int cachedMaxSockets = 3;
  public static int cachedLimitNumberOfSockets = 0;
  
  public static void Prefix(InventoryGui __instance, Player player)
  {
    callingDoCrafting = true;
  }
  
}
