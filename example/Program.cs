// The start: the hosts' part only. It builds a small stand-in world with a workbench, has the BepInEx
// stand-in load the plug-in, wakes the game objects, opens the inventory at the workbench and prints
// the crafting panel as the plug-in's patches made it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlnoRa;
using BepInEx;
using BepInEx.Bootstrap;
using TMPro;
using UnityEngine;
using ItemType = ItemDrop.ItemData.ItemType;

string home = Path.Combine(AppContext.BaseDirectory, "..", "..", "world");
Paths.ConfigPath = Path.Combine(home, "config");
PlayerPrefs.FilePath = Path.Combine(home, "playerprefs.txt");
// The plug-in loads before any world object is built, so the Harmony patches its Awake applies are
// already in place when those objects wake.
Chainloader.LoadPlugin<AlnoRaPlugin>();

var items = new Dictionary<string, GameObject>();
// Every item, whether material or crafted, is recorded under its prefab name. Craft resolves
// ingredient names through this map, so a repeated prefab replaces the earlier entry.
GameObject Item(string prefab, string name, ItemType type, int variants = 1) => items[prefab] = GameWorld.Item(prefab, name, type, variants);
foreach (var (prefab, name) in new[] { ("Wood", "Wood"), ("Stone", "Stone"), ("Flint", "Flint"), ("Resin", "Resin"), ("DeerHide", "Deer hide"), ("LeatherScraps", "Leather scraps") })
    Item(prefab, name, ItemType.Material);

var workbench = GameWorld.Station("piece_workbench", "Workbench");
var recipes = new List<Recipe>();
// An ingredient must be registered before any recipe that uses it; an unknown name makes the items
// lookup throw KeyNotFoundException.
void Craft(string prefab, string name, ItemType type, int variants, params (string item, int amount)[] resources) =>
    recipes.Add(GameWorld.Recipe(Item(prefab, name, type, variants), workbench, resources.Select(r => (items[r.item], r.amount)).ToArray()));
Craft("Club", "Club", ItemType.OneHandedWeapon, 1, ("Wood", 6));
Craft("AxeStone", "Stone axe", ItemType.OneHandedWeapon, 1, ("Wood", 5), ("Stone", 4));
Craft("AxeFlint", "Flint axe", ItemType.OneHandedWeapon, 1, ("Wood", 4), ("Flint", 6));
Craft("KnifeFlint", "Flint knife", ItemType.OneHandedWeapon, 1, ("Wood", 2), ("Flint", 4));
Craft("SpearFlint", "Flint spear", ItemType.OneHandedWeapon, 1, ("Wood", 5), ("Flint", 10));
Craft("Bow", "Crude bow", ItemType.Bow, 1, ("Wood", 10), ("LeatherScraps", 8));
Craft("ArrowWood", "Wood arrow", ItemType.Ammo, 1, ("Wood", 8));
Craft("ShieldWood", "Wood shield", ItemType.Shield, 1, ("Wood", 10), ("Resin", 4));
Craft("ShieldWoodTower", "Wood tower shield", ItemType.Shield, 1, ("Wood", 10));
Craft("Torch", "Torch", ItemType.OneHandedWeapon, 1, ("Wood", 1), ("Resin", 1));
Craft("Hammer", "Hammer", ItemType.Tool, 1, ("Wood", 3), ("Stone", 2));
Craft("Hoe", "Hoe", ItemType.Tool, 1, ("Wood", 5), ("Stone", 2));
Craft("Cultivator", "Cultivator", ItemType.Tool, 1, ("Wood", 5), ("Stone", 8));
Craft("PickaxeAntler", "Antler pickaxe", ItemType.Tool, 1, ("Wood", 10), ("Flint", 20));
Craft("HelmetLeather", "Leather helmet", ItemType.Helmet, 1, ("DeerHide", 6));
Craft("ArmorLeatherChest", "Leather tunic", ItemType.Chest, 1, ("DeerHide", 6));
Craft("ArmorLeatherLegs", "Leather pants", ItemType.Legs, 1, ("DeerHide", 6));
Craft("CapeDeerHide", "Deer hide cape", ItemType.Shoulder, 3, ("DeerHide", 4), ("LeatherScraps", 2));
Craft("ArmorRagsChest", "Rag tunic", ItemType.Chest, 1, ("LeatherScraps", 5));
Craft("ArmorRagsLegs", "Rag pants", ItemType.Legs, 1, ("LeatherScraps", 5));
// The lookup relies on the name GameWorld.Recipe gives the recipe. If no recipe has that name,
// Find returns null and setting m_amount throws.
recipes.Find(r => r.name == "Recipe_ArrowWood").m_amount = 20;

GameWorld.Build(items.Values, recipes, new[] { workbench });
// Checked against the recipes above, these counts cover some recipes and not others. Six flint is
// enough for the flint axe (6) and knife (4) but not the spear (10) or the antler pickaxe (20).
// Three resin covers the torch (1) but not the wood shield (4).
foreach (var (prefab, amount) in new[] { ("Wood", 40), ("Stone", 10), ("Flint", 6), ("Resin", 3), ("DeerHide", 12), ("LeatherScraps", 4) })
    GameWorld.Give(prefab, amount);
GameWorld.OpenAt(workbench);
Engine.Frame();

// Falls back to "(none)" when the object or its TMP_Text is absent, so the report still prints if
// an element was not created.
string Text(string path) => GameObject.Find(path)?.GetComponent<TMP_Text>()?.text ?? "(none)";
InventoryGui gui = InventoryGui.instance;
Console.WriteLine();
Console.WriteLine("Crafting at the workbench, " + Text("Pagination_Horizontal/Pagination/PageText"));
// Each row's label is read from its child named "name", so every listed row must have one.
foreach (var row in gui.m_availableRecipes)
    Console.WriteLine($"  {(row.CanCraft ? "craftable  " : "missing    ")}{row.InterfaceElement.transform.Find("name").GetComponent<TMP_Text>().text}");
Console.WriteLine("Selected: " + gui.m_recipeName.text);
Console.WriteLine(Text("AAAMaxCraftAmountText"));
