/*
 * Counts an item across nearby containers through another mod's internals, reached by reflection.
 * Init stores the plugin info, patches a postfix onto that mod's GetTotalAnyQuality, and resolves
 * the methods and fields that GetTotal drives; any of them can come back null. GetTotal returns -1
 * whenever counting is not possible.
 */
using HarmonyLib;
using System;
using System.Reflection;
using AlnoRa.Compatibility;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;

namespace AlnoRa.Compatibility.WelteraCraftyBoxes;

public static class WelteraCraftyBoxes
{
    /// <summary>
    /// Holds the latest result of the patched GetTotalAnyQuality, set by the postfix below.
    /// </summary>
    public static int AcbExtra = 0;
    public static PluginInfo? AcbPluginInfo { get; set; }
    public static Assembly? AcbAssembly { get; private set; }

    public static void Init(PluginInfo pluginInfo)
    {
        AcbPluginInfo = pluginInfo;
        AcbAssembly = pluginInfo?.Instance?.GetType().Assembly;
        AlnoRaPlugin.harmony.PatchAll(typeof(AcbAmountChecks));

        var fn = AcbAssembly?.GetType("WelteraCraftyBoxes.Util.Functions.UiItemBank");
        _begin = fn?.GetMethod("Begin", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
        _total = fn?.GetMethod("GetTotalAnyQuality", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
        // The other mod's GetNearbyContainers is generic and is closed over Player here before it
        // is invoked with the local player.
        _nearby = AcbAssembly?.GetType("WelteraCraftyBoxes.API")?.GetMethod("GetNearbyContainers")?.MakeGenericMethod(typeof(Player));
        _prevent = AcbAssembly?.GetType("WelteraCraftyBoxes.Util.Functions.MiscFunctions")?.GetMethod("ShouldPrevent", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
        _range = AcbAssembly?.GetType("WelteraCraftyBoxes.WelteraCraftyBoxesPlugin")?.GetField("mRange", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
        _queryFrame = AcbAssembly?.GetType("WelteraCraftyBoxes.Util.Functions.Boxes+QueryFrame")?.GetField("FrameId", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
    }

    private static MethodInfo? _nearby, _begin, _total, _prevent;
    private static FieldInfo? _range, _queryFrame;

    public static class AcbAmountChecks
    {
        [HarmonyPatch(
            "WelteraCraftyBoxes.Util.Functions.UiItemBank, WelteraCraftyBoxes",
            "GetTotalAnyQuality"), HarmonyPostfix]
        static void GetAllItemsPostfix(ref int __result)
        {
            AcbExtra = __result;
        }
    }
    
    public static int GetTotal(string sharedName)
    {
        // Returns -1 unless Init resolved every member and the range field holds a float config
        // entry.
        if (_begin == null || _total == null || _nearby == null || _prevent == null || _queryFrame == null ||
            _range?.GetValue(null) is not ConfigEntry<float> range) return -1;
        try
        {
            var player = Player.m_localPlayer;
            // When ShouldPrevent returns true, only the player's own inventory is counted.
            if ((bool)_prevent!.Invoke(null, null))
                return player.GetInventory().CountItems(sharedName);
            // The postfix overwrites AcbExtra during this lookup. Saving it and the query frame id
            // here and writing both back afterwards leaves them as they were before the call.
            var lastExtra = AcbExtra;
            var lastFrame = _queryFrame.GetValue(null);
            _begin.Invoke(null, new[] { _nearby.Invoke(null, new object[] { player, range.Value }) });
            var total = (int)_total.Invoke(null, new object[] { sharedName })!;
            _queryFrame.SetValue(null, lastFrame);
            AcbExtra = lastExtra;
            return total;
        }
        catch (Exception e)
        {
            // Once _total is cleared below, each later GetTotal call stops at the first check and
            // returns -1.
            AlnoRaPlugin.AntiArthriticCraftingLogger.LogWarning($"WelteraCraftyBoxes tracker counts disabled: {e}");
            _total = null; // Disable for the rest of the session
            return -1;
        }
    }
}
