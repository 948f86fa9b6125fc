using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace AlnoRa.RecipeTracking;

/// <summary>
/// The tracker panel on the HUD (RecipeTrackerPanel in the mod's asset bundle). Each tracked recipe
/// is a copy of recipeTemplate with one line per material; the panel shows while anything is tracked.
/// </summary>
public class RecipeTrackerUI : MonoBehaviour
{
    public static RecipeTrackerUI Instance = null!;

    public RecipeUI recipeTemplate = null!;
    public Transform recipeContainer = null!;
    public List<RecipeUI> RecipeUIs = new();

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Tracks the recipe, or raises its multiplier when it is tracked already.
    /// </summary>
    public void AddSelectedRecipe(Recipe recipe)
    {
        if (!recipe) return;
        RecipeUI recipeUI = RecipeUIs.Find(ui => ui.Recipe == recipe);
        if (recipeUI == null)
        {
            recipeUI = Instantiate(recipeTemplate, recipeContainer ? recipeContainer : transform);
            recipeUI.gameObject.SetActive(true);
            recipeUI.Recipe = recipe;
            recipeUI.RecipeMultiplier = 1;
            if (recipeUI.recipeStubRecipeImage) recipeUI.recipeStubRecipeImage.sprite = recipe.m_item.m_itemData.GetIcon();
            recipeUI.recipeRequirementStub.SetActive(false);
            foreach (Piece.Requirement requirement in recipe.m_resources)
            {
                if (!requirement.m_resItem || requirement.m_amount <= 0) continue;
                GameObject line = Instantiate(recipeUI.recipeRequirementStub, recipeUI.recipeReqContainerStub.transform);
                line.SetActive(true);
                recipeUI.RequirementTexts[requirement] = line.GetComponentInChildren<TextMeshProUGUI>(true);
            }
            RecipeUIs.Add(recipeUI);
        }
        else
        {
            recipeUI.RecipeMultiplier++;
        }
        Refresh(recipeUI);
        SetShown();
    }

    /// <summary>
    /// Lowers the recipe's multiplier, and stops tracking it at zero.
    /// </summary>
    public void RemoveSelectedRecipe(Recipe recipe)
    {
        RecipeUI recipeUI = RecipeUIs.Find(ui => ui.Recipe == recipe);
        if (recipeUI == null) return;
        if (--recipeUI.RecipeMultiplier <= 0)
        {
            RecipeUIs.Remove(recipeUI);
            Destroy(recipeUI.gameObject);
        }
        else
        {
            Refresh(recipeUI);
        }
        SetShown();
    }

    private static void Refresh(RecipeUI recipeUI)
    {
        foreach (Piece.Requirement requirement in recipeUI.Recipe.m_resources)
        {
            if (!requirement.m_resItem) continue;
            int have = Player.m_localPlayer ? Player.m_localPlayer.GetInventory().CountItems(requirement.m_resItem.m_itemData.m_shared.m_name) : 0;
            recipeUI.UpdateRequirement(requirement, have, recipeUI);
        }
    }

    private void SetShown()
    {
        bool shown = RecipeUIs.Count > 0;
        if (shown && AlnoRaPlugin.RecipeTrackerUIPrefab) AlnoRaPlugin.RecipeTrackerUIPrefab.SetActive(true);
        gameObject.SetActive(shown);
    }
}
