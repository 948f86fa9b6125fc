/*
 * Checks that loading the plug-in writes every known setting into its config file, and that
 * editing one value in that file and loading again changes what the crafting panel builds.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace AlnoRa.Tests;

public class StartTests
{
    [Fact]
    public void LoadWritesEverySettingAndAnEditedSettingTakesEffectAtTheNextLoad()
    {
        // This first load writes the file; the reload below passes keepFiles so the hand-edited
        // copy survives instead of being written afresh.
        TestWorld.Load();
        string config = File.ReadAllText(TestWorld.ConfigFile);
        foreach (string key in new[]
                 {
                     "Paginator", "VanillaLike", "GridSizeOption", "FavoritingSystem", "FavoriteToggle", "ShowMaxCraftAmountToggle",
                     "LimitRecipesToStation", "RespectStationLevel", "ItemNameFontMin", "ItemNameFontMax", "RequirementFontMin",
                     "RequirementFontMax", "ItemNameColor", "MaterialNameColorComplete", "MaterialNameColorIncomplete",
                     "CountColorComplete", "CountColorIncompleteHave", "CountColorIncompleteNeed"
                 })
            Assert.Contains(key + " = ", config);

        TestWorld.Simple(3).Open();
        Assert.NotNull(GameObject.Find("Pagination_Horizontal"));
        Assert.NotNull(GameObject.Find("AAA_FilterRow"));

        // Only the Paginator line is flipped, so the filter row staying while pagination
        // disappears shows the edit reached that one setting alone.
        File.WriteAllText(TestWorld.ConfigFile, config.Replace("Paginator = On", "Paginator = Off"));
        TestWorld.Load(keepFiles: true);
        TestWorld.Simple(3).Open();
        Assert.Null(GameObject.Find("Pagination_Horizontal"));
        Assert.NotNull(GameObject.Find("AAA_FilterRow"));
    }
}
