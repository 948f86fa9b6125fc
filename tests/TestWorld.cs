// The hosts' part for the tests: a fresh engine, loader and plug-in state, and a small world.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlnoRa.Handlers;
using AlnoRa.Patches;
using AlnoRa.Patches.Filtering;
using AlnoRa.RecipeTracking.Favoriting;
using BepInEx;
using BepInEx.Bootstrap;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ItemType = ItemDrop.ItemData.ItemType;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlnoRa.Tests;

public sealed class TestWorld
{
    public static readonly string Home = Path.Combine(Path.GetTempPath(), "alnora-tests-" + Environment.ProcessId);
    public static string ConfigFile => Path.Combine(Paths.ConfigPath, "AlnoRa.AlnoRa.cfg");

    public readonly Dictionary<string, GameObject> Items = new();
    public readonly List<Recipe> Recipes = new();
    public readonly CraftingStation Workbench = GameWorld.Station("piece_workbench", "Workbench");

    /// <summary>
    /// Resets the engine, the loader and the plug-in's process-wide state, then loads the given mods
    /// and the plug-in. keepFiles keeps the config and favourites of the previous load.
    /// </summary>
    public static void Load(bool keepFiles = false, params Type[] mods)
    {
        Engine.Reset();
        Chainloader.Reset();
        Paths.ConfigPath = Path.Combine(Home, "config");
        if (!keepFiles && Directory.Exists(Paths.ConfigPath)) Directory.Delete(Paths.ConfigPath, true);
        PlayerPrefs.FilePath = Path.Combine(Home, "prefs.txt");
        PlayerPrefs.SetInt("AAA_HasSeenCraftingTutorial", 1);
        FilterManager.ActiveMask = ItemTypeMask.All;
        FavoriteManager.favoritesOnly = false;
        RecipeListPerfCache.Invalidate();
        ((System.Collections.IDictionary)typeof(AssetLoadTracker).GetField("PrefabAssemblies", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!.GetValue(null)!).Clear();
        foreach (Type mod in mods) Chainloader.LoadPlugin(mod);
        Chainloader.LoadPlugin<AlnoRaPlugin>();
    }

    public GameObject Item(string prefab, ItemType type = ItemType.Material, int variants = 1, string description = "") =>
        Items[prefab] = GameWorld.Item(prefab, prefab, type, variants, description);

    public Recipe Recipe(string prefab, ItemType type, params (string item, int amount)[] resources)
    {
        Recipe recipe = GameWorld.Recipe(Items.TryGetValue(prefab, out GameObject item) ? item : Item(prefab, type), Workbench,
            resources.Select(r => (Items.TryGetValue(r.item, out GameObject res) ? res : Item(r.item), r.amount)).ToArray());
        Recipes.Add(recipe);
        return recipe;
    }

    /// <summary>
    /// Wood and Stone, and the given number of one-Wood recipes named Item00, Item01 ...
    /// </summary>
    public static TestWorld Simple(int recipes)
    {
        TestWorld world = new();
        world.Item("Wood");
        world.Item("Stone");
        for (int i = 0; i < recipes; i++)
            world.Recipe($"Item{i:00}", ItemType.OneHandedWeapon, ("Wood", 1));
        return world;
    }

    /// <summary>
    /// Builds and wakes the world, gives the materials, opens the inventory at the workbench and runs a frame.
    /// </summary>
    public InventoryGui Open(params (string item, int amount)[] give)
    {
        GameWorld.Build(Items.Values, Recipes, new[] { Workbench });
        foreach (var (item, amount) in give) GameWorld.Give(item, amount);
        GameWorld.OpenAt(Workbench);
        Engine.Frame();
        return InventoryGui.instance;
    }

    public static List<string> RowNames() =>
        InventoryGui.instance.m_availableRecipes.Select(p => p.Recipe.m_item.m_itemData.m_shared.m_name.Substring("$item_".Length)).ToList();

    public static string Text(string path) => GameObject.Find(path).GetComponent<TMP_Text>().text;

    public static void Click(string path) => GameObject.Find(path).GetComponent<Button>().onClick.Invoke();
}
