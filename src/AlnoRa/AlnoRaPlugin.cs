/*
 * Entry point of the plug-in. Awake binds every setting, loads the two embedded asset bundles and
 * the English texts, loads the saved favourites, applies every Harmony patch in the assembly and
 * then starts the optional support for two other mods. The static settings and assets are read by
 * patches and managers elsewhere, so they are null until Awake has run. The soft dependencies make
 * BepInEx load those mods first when they are installed, which is what lets Awake find one of them
 * in PluginInfos.
 */
using System;
using System.IO;
using System.Reflection;
using AlnoRa.Compatibility;
using AlnoRa.Compatibility.WelteraCraftyBoxes;
using AlnoRa.RecipeTracking.Favoriting;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace AlnoRa;

[BepInPlugin(ModGUID, ModName, ModVersion)]
[BepInDependency("samplemodder.CraftFromContainers", BepInDependency.DependencyFlags.SoftDependency)]
[BepInDependency("odinplus.qol.OdinsCraftyBoxes", BepInDependency.DependencyFlags.SoftDependency)]
[BepInDependency("examplemodder.TillValhalla", BepInDependency.DependencyFlags.SoftDependency)]
[BepInDependency(WelteraGUID, BepInDependency.DependencyFlags.SoftDependency)]
[BepInDependency("Renberex.Recycle_N_Reclaim", BepInDependency.DependencyFlags.SoftDependency)]
[BepInDependency("org.bepinex.plugins.jewelcrafting", BepInDependency.DependencyFlags.SoftDependency)]
public class AlnoRaPlugin : BaseUnityPlugin
{
    internal const string ModName = "AlnoRa";
    internal const string ModVersion = "1.0.0";
    internal const string Author = "AlnoRa";
    /// <summary>
    /// Expands to "AlnoRa.AlnoRa". The same string names the Harmony instance, the .cfg file and
    /// the favourites file.
    /// </summary>
    internal const string ModGUID = Author + "." + ModName;
    internal const string WelteraGUID = "weltera.WelteraCraftyBoxes";

    /// <summary>
    /// Created when the class is first used, before Awake runs, so static code can log with it.
    /// </summary>
    public static readonly ManualLogSource AntiArthriticCraftingLogger = BepInEx.Logging.Logger.CreateLogSource(ModName);
    public static readonly Harmony harmony = new(ModGUID);

    public static AssetBundle CraftingAsset = null!;
    public static AssetBundle TrackerAsset = null!;
    public static GameObject RecipeTrackerUIPrefab = null!;
    public static Shader overlayShader = null!;

    /// <summary>
    /// The settings file stores the member name, not the number, so renaming On or Off would make
    /// saved values fail to parse and fall back to the default.
    /// </summary>
    public enum Toggle
    {
        On = 1,
        Off = 0
    }

    /// <summary>
    /// Medium is both the default setting and the fallback of GetGridPreset. Small fits 5 columns
    /// by 7 rows per page and Large fits 3 by 4.
    /// </summary>
    public enum GridSize
    {
        Small,
        Medium,
        Large
    }

    public static ConfigEntry<Toggle> Paginator = null!;
    public static ConfigEntry<Toggle> VanillaLike = null!;
    public static ConfigEntry<GridSize> GridSizeOption = null!;
    public static ConfigEntry<Toggle> FavoritingSystem = null!;
    public static ConfigEntry<KeyboardShortcut> FavoriteToggle = null!;
    public static ConfigEntry<Toggle> ShowMaxCraftAmountToggle = null!;
    public static ConfigEntry<Toggle> configNoCostLimitRecipesToStation = null!;
    public static ConfigEntry<Toggle> configNoCostRespectStationLevel = null!;
    public static ConfigEntry<float> RecipeTrackerItemNameMin = null!;
    public static ConfigEntry<float> RecipeTrackerItemNameMax = null!;
    public static ConfigEntry<float> RecipeTrackerReqNameMin = null!;
    public static ConfigEntry<float> RecipeTrackerReqNameMax = null!;
    public static ConfigEntry<Color> ItemNameColor = null!;
    public static ConfigEntry<Color> RecipeNameColorComplete = null!;
    public static ConfigEntry<Color> RecipeNameColorInComplete = null!;
    public static ConfigEntry<Color> RecipeCompleteColor = null!;
    public static ConfigEntry<Color> RecipeIncompleteLeftColor = null!;
    public static ConfigEntry<Color> RecipeIncompleteRightColor = null!;

    /// <summary>
    /// Cell size, spacing, column count and rows per page of each grid size.
    /// </summary>
    public static (Vector2, Vector2, int, int) GetGridPreset(GridSize size) => size switch
    {
        GridSize.Small => (new Vector2(50, 50), new Vector2(4, 4), 5, 7),
        GridSize.Large => (new Vector2(82, 82), new Vector2(6, 6), 3, 4),
        _ => (new Vector2(64, 64), new Vector2(5, 5), 4, 5),
    };

    /// <summary>
    /// The order matters. Settings come first. The bundles load before overlayShader, which is
    /// taken from CraftingAsset. PatchAll runs after the texts and favourites, so patched methods
    /// find them ready.
    /// </summary>
    private void Awake()
    {
        // Bind returns the value already saved in the .cfg when there is one, and the default
        // otherwise. The description is written above the key in the file.
        Paginator = Config.Bind("1 - General", "Paginator", Toggle.On, "Show the page buttons and the search field under the recipe list.");
        VanillaLike = Config.Bind("1 - General", "VanillaLike", Toggle.Off, "Lay the recipes out in one column of wide rows, 9 per page, as the game does.");
        GridSizeOption = Config.Bind("1 - General", "GridSizeOption", GridSize.Medium, "Cell size of the recipe grid when VanillaLike is Off.");
        FavoritingSystem = Config.Bind("1 - General", "FavoritingSystem", Toggle.On, "Show a star on each recipe to mark it as a favourite.");
        // A shortcut with no modifiers, so F alone triggers it.
        FavoriteToggle = Config.Bind("1 - General", "FavoriteToggle", new KeyboardShortcut(KeyCode.F), "Key that switches favourites-only mode while the pointer is over the recipe list.");
        ShowMaxCraftAmountToggle = Config.Bind("1 - General", "ShowMaxCraftAmountToggle", Toggle.On, "Show how many times the selected recipe can be crafted.");
        // Sections are written in name order, so the leading digits keep General, No Cost and
        // Recipe Tracker in this order in the file.
        configNoCostLimitRecipesToStation = Config.Bind("2 - No Cost", "LimitRecipesToStation", Toggle.Off, "Without crafting costs, list only the recipes the current station can make.");
        configNoCostRespectStationLevel = Config.Bind("2 - No Cost", "RespectStationLevel", Toggle.Off, "With LimitRecipesToStation, also require the station level.");
        RecipeTrackerItemNameMin = Config.Bind("3 - Recipe Tracker", "ItemNameFontMin", 14f, "Smallest font size of a tracked recipe's name.");
        RecipeTrackerItemNameMax = Config.Bind("3 - Recipe Tracker", "ItemNameFontMax", 20f, "Largest font size of a tracked recipe's name.");
        RecipeTrackerReqNameMin = Config.Bind("3 - Recipe Tracker", "RequirementFontMin", 12f, "Smallest font size of a material line.");
        RecipeTrackerReqNameMax = Config.Bind("3 - Recipe Tracker", "RequirementFontMax", 16f, "Largest font size of a material line.");
        ItemNameColor = Config.Bind("3 - Recipe Tracker", "ItemNameColor", new Color(1f, 0.85f, 0.5f), "Colour of a tracked recipe's name.");
        RecipeNameColorComplete = Config.Bind("3 - Recipe Tracker", "MaterialNameColorComplete", Color.white, "Colour of a material's name when you have enough.");
        RecipeNameColorInComplete = Config.Bind("3 - Recipe Tracker", "MaterialNameColorIncomplete", Color.gray, "Colour of a material's name when you have too few.");
        RecipeCompleteColor = Config.Bind("3 - Recipe Tracker", "CountColorComplete", Color.green, "Colour of the count when you have enough.");
        RecipeIncompleteLeftColor = Config.Bind("3 - Recipe Tracker", "CountColorIncompleteHave", Color.red, "Colour of what you have when it is too few.");
        RecipeIncompleteRightColor = Config.Bind("3 - Recipe Tracker", "CountColorIncompleteNeed", Color.white, "Colour of what is needed when you have too few.");

        CraftingAsset = LoadAssetBundle("aaacrafting");
        TrackerAsset = LoadAssetBundle("aaatracker");
        overlayShader = CraftingAsset.LoadAsset<Shader>("TutorialOverlay");
        AddEnglishTexts();
        FavoriteManager.Load();

        harmony.PatchAll(Assembly.GetExecutingAssembly());

        if (RnR.IsLoaded())
            RnR.Init();
        // A mod that is not installed has no PluginInfos entry, so Init runs only when that mod is
        // loaded, and it receives that mod's PluginInfo.
        if (Chainloader.PluginInfos.TryGetValue(WelteraGUID, out PluginInfo welteraInfo))
            WelteraCraftyBoxes.Init(welteraInfo);
    }

    /// <summary>
    /// Resources are named "AlnoRa.Assets." plus the bundle name; for example, "aaacrafting" is
    /// read from "AlnoRa.Assets.aaacrafting".
    /// </summary>
    private static AssetBundle LoadAssetBundle(string name)
    {
        using Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("AlnoRa.Assets." + name)!;
        return AssetBundle.LoadFromStream(stream);
    }

    /// <summary>
    /// Each line of the data file is "key = text"; lines starting with '#' are comments.
    /// </summary>
    private static void AddEnglishTexts()
    {
        using Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("AlnoRa.Assets.English.txt")!;
        using StreamReader reader = new(stream);
        // ReadLine returns null at the end of the stream, which ends the loop.
        while (reader.ReadLine() is { } line)
        {
            // Only the first '=' splits the line, so the text itself may contain '='. For example,
            // "$k = a = b" gives the key "$k" and the text "a = b". The '#' test looks at the raw
            // line, so a comment indented with spaces is read as a word if it contains '='.
            int eq = line.IndexOf('=');
            if (line.StartsWith("#") || eq < 0) continue;
            Localization.instance.AddWord(line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim());
        }
    }
}

public static class ToggleExtensions
{
    /// <summary>
    /// Both read the current value on every call, so a setting changed while the game runs takes
    /// effect at the next check.
    /// </summary>
    public static bool IsOn(this ConfigEntry<AlnoRaPlugin.Toggle> entry) => entry.Value == AlnoRaPlugin.Toggle.On;
    public static bool IsOff(this ConfigEntry<AlnoRaPlugin.Toggle> entry) => entry.Value == AlnoRaPlugin.Toggle.Off;
}
