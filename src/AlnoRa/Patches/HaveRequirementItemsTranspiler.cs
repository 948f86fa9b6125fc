using System.Collections.Generic;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace AlnoRa.Patches;

/// <summary>
/// Batch crafting. The amount field beside the craft button sets N; while the crafting panel shows
/// the craft tab, a recipe needs N times its materials, and one press of Craft crafts N times.
/// </summary>
[HarmonyPatch(typeof(Player), nameof(Player.HaveRequirementItems))]
public static class HaveRequirementItemsTranspiler
{
    internal static TMP_InputField AmountInput = null!;
    private static bool _repeating;

    /// <summary>
    /// Every requirement amount the check reads is multiplied by the batch amount.
    /// </summary>
    private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
    {
        return instructions.MethodReplacer(
            AccessTools.Method(typeof(Piece.Requirement), nameof(Piece.Requirement.GetAmount)),
            AccessTools.Method(typeof(HaveRequirementItemsTranspiler), nameof(GetBatchAmount)));
    }

    public static int GetBatchAmount(Piece.Requirement requirement, int qualityLevel)
    {
        return requirement.GetAmount(qualityLevel) * GetCurrentCraftAmount();
    }

    /// <summary>
    /// The amount in the field, at least 1; empty or not a number counts as 1. Outside the visible
    /// craft tab, and while the batch's single crafts run, it is 1.
    /// </summary>
    public static int GetCurrentCraftAmount()
    {
        if (_repeating || !AmountInput || !InventoryGui.IsVisible() || !InventoryGui.instance.InCraftTab()) return 1;
        return ReadAmount();
    }

    private static int ReadAmount() => int.TryParse(AmountInput.text, out int amount) && amount > 1 ? amount : 1;

    /// <summary>
    /// The first craft checks for N times the materials; when it succeeds the other N - 1 crafts
    /// follow, each using one set.
    /// </summary>
    [HarmonyPatch(typeof(InventoryGui), "DoCrafting")]
    private static class DoCraftingBatchPatch
    {
        private static void Prefix(InventoryGui __instance, Player player, out bool __state)
        {
            Recipe recipe = __instance.m_selectedRecipe.Recipe;
            __state = !_repeating && recipe && GetCurrentCraftAmount() > 1 &&
                      player.HaveRequirements(recipe, false, 1);
        }

        private static void Postfix(InventoryGui __instance, Player player, bool __state)
        {
            if (!__state) return;
            int amount = GetCurrentCraftAmount();
            _repeating = true;
            try
            {
                for (int i = 1; i < amount; i++)
                    __instance.DoCrafting(player);
            }
            finally
            {
                _repeating = false;
            }
        }
    }

    /// <summary>
    /// Adds AAA_AmountMinus, AAA_AmountInput and AAA_AmountPlus to the left of the craft button.
    /// </summary>
    [HarmonyPatch(typeof(InventoryGui), "Awake")]
    private static class InventoryGuiAwakeAmountPatch
    {
        private static void Postfix(InventoryGui __instance)
        {
            RectTransform craft = (RectTransform)__instance.m_craftButton.transform;
            float x = craft.anchoredPosition.x - craft.sizeDelta.x * craft.pivot.x;

            RectTransform field = new GameObject("AAA_AmountInput", typeof(RectTransform), typeof(Image), typeof(TMP_InputField)).transform as RectTransform;
            field.SetParent(craft.parent, false);
            Place(field, craft, x - 60f, 44f);
            field.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.5f);
            TextMeshProUGUI text = Object.Instantiate(__instance.m_recipeName, field);
            text.name = "Text";
            text.alignment = TextAlignmentOptions.Center;
            AmountInput = field.GetComponent<TMP_InputField>();
            AmountInput.textComponent = text;
            AmountInput.contentType = TMP_InputField.ContentType.IntegerNumber;
            AmountInput.text = "1";
            AmountInput.onEndEdit.AddListener(_ => AmountInput.text = ReadAmount().ToString());

            AddStepButton(__instance, craft, "AAA_AmountMinus", "-", x - 106f, -1);
            AddStepButton(__instance, craft, "AAA_AmountPlus", "+", x - 14f, 1);
        }

        private static void AddStepButton(InventoryGui gui, RectTransform craft, string name, string label, float x, int step)
        {
            Button button = Utilities.Utilities.CloneCraftButton(gui, craft.parent, name, label,
                () => AmountInput.text = Mathf.Max(1, ReadAmount() + step).ToString());
            Place((RectTransform)button.transform, craft, x, 24f);
        }

        private static void Place(RectTransform rt, RectTransform craft, float centerX, float width)
        {
            rt.anchorMin = craft.anchorMin;
            rt.anchorMax = craft.anchorMax;
            rt.pivot = new Vector2(0.5f, craft.pivot.y);
            rt.sizeDelta = new Vector2(width, craft.sizeDelta.y);
            rt.anchoredPosition = new Vector2(centerX, craft.anchoredPosition.y);
        }
    }
}
