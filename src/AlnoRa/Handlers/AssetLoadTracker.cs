using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Object = UnityEngine.Object;

namespace AlnoRa.Handlers;

/// <summary>
/// Remembers which assembly loaded each prefab from an asset bundle, so "@text" can find a mod's items.
/// </summary>
[HarmonyPatch(typeof(AssetBundle), nameof(AssetBundle.LoadAsset), typeof(string), typeof(Type))]
public static class AssetLoadTracker
{
    private static readonly Dictionary<string, Assembly> PrefabAssemblies = new();

    public static Assembly? GetAssemblyForPrefab(string prefabName)
    {
        return PrefabAssemblies.TryGetValue(prefabName.ToLowerInvariant(), out Assembly assembly) ? assembly : null;
    }

    private static void Postfix(Object __result)
    {
        if (__result is not GameObject prefab) return;
        // The first caller outside the engine, Harmony, the runtime and this plug-in is the mod that
        // loaded the prefab.
        Assembly? caller = new StackTrace().GetFrames()
            .Select(frame => frame.GetMethod()?.DeclaringType?.Assembly)
            .FirstOrDefault(assembly => assembly != null && !assembly.IsDynamic &&
                                        assembly != typeof(AssetBundle).Assembly &&
                                        assembly != typeof(AssetLoadTracker).Assembly &&
                                        assembly != typeof(Harmony).Assembly &&
                                        !assembly.GetName().Name.StartsWith("System") &&
                                        assembly != typeof(object).Assembly);
        if (caller != null)
            PrefabAssemblies[prefab.name.ToLowerInvariant()] = caller;
    }
}
