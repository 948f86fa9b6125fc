/*
 * Creates the tutorial overlay object under the in-game Tutorial UI when the HUD wakes, unless one
 * already exists, and asks it to start whenever the inventory screen opens.
 */
#pragma warning disable IDE1006
using HarmonyLib;

namespace AlnoRa.Patches;


[HarmonyPatch(typeof(Hud), nameof(Hud.Awake))]
internal static class HudAwakePatchAddTutOverlay
{
    internal static void Postfix(Hud __instance)
    {
        var tutOverlay = UnityEngine.GameObject.Find(nameof(TutorialOverlay));
        if (tutOverlay != null) return;
        
        // Parenting comes before AddComponent because TutorialOverlay.OnEnable reads its parent's
        // Canvas, and OnEnable can run as soon as the component is added.
        var overGui = new UnityEngine.GameObject(nameof(TutorialOverlay));
        overGui.transform.SetParent(
            UnityEngine.GameObject.Find("_GameMain/LoadingGUI/PixelFix/IngameGui/Tutorial/").transform, false);
        _ = overGui.AddComponent<TutorialOverlay>();
    }
}

/// <summary>
/// Opening the crafting panel starts the tutorial until the player has seen it once.
/// </summary>
[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Show))]
internal static class InventoryGuiShowStartTutorial
{
    internal static void Postfix() => TutorialOverlay.StartCraftingTutorial();
}
