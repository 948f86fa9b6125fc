/*
 * Renders one tracked recipe: a header with the crafted item's name and one line per resource
 * requirement. The inventory patches call UpdateRequirement with the player's current count. It
 * restyles the header, then colors the matching line by comparing that count with the requirement
 * scaled by the multiplier.
 */
#region

using System.Collections.Generic;
using AlnoRa.RecipeTracking.Favoriting;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace AlnoRa.RecipeTracking;

public class RecipeUI : MonoBehaviour
{
    /// <summary>
    /// Overwritten by every instance's Awake, so it holds whichever RecipeUI woke last.
    /// </summary>
    public static RecipeUI Instance;

    public GameObject recipeStub;
    public VerticalLayoutGroup recipeStubLayoutGroup;
    public GameObject recipeStubHeader;
    public HorizontalLayoutGroup recipeStubHeaderLayoutGroup;
    public Image recipeStubRecipeImage;
    public TMP_Text recipeStubNameText;
    public GameObject recipeReqContainerStub;
    public VerticalLayoutGroup recipeReqContainerStubLayoutGroup;
    public ContentSizeFitter recipeReqContainerStubCsf;
    public GameObject recipeRequirementStub;
    public TMP_Text recipeRequirementStubText;

    /// <summary>
    /// Requirements without an entry here still refresh the header but have no line to update.
    /// </summary>
    public Dictionary<Piece.Requirement, TextMeshProUGUI> RequirementTexts = [];

    public Recipe Recipe { get; set; }

    /// <summary>
    /// Values above 1 appear as a suffix on the name and multiply every required amount.
    /// </summary>
    public int RecipeMultiplier { get; set; }

    private void Awake()
    {
        Instance = this;
    }

    public void UpdateRequirement(Piece.Requirement requirement, int currentAmount, RecipeUI recipeUI = null)
    {
        // When no other RecipeUI is passed, this instance's multiplier is used.
        if (recipeUI == null) recipeUI = this;
        recipeStubNameText.fontSizeMin = AlnoRaPlugin.RecipeTrackerItemNameMin.Value;
        recipeStubNameText.fontSizeMax = AlnoRaPlugin.RecipeTrackerItemNameMax.Value;
        // For example, a multiplier of 3 appends " x3" to the name, while 1 or less appends
        // nothing.
        string recipeMultiplier = recipeUI.RecipeMultiplier > 1 ? $" x{recipeUI.RecipeMultiplier}" : "";
        recipeStubNameText.text = "<color=#" +
                                  ColorUtility.ToHtmlStringRGBA(AlnoRaPlugin.ItemNameColor.Value) +
                                  ">" + Localization.instance.Localize(Recipe.m_item.m_itemData.m_shared.m_name) +
                                  recipeMultiplier + "</color>";
        if (!RequirementTexts.TryGetValue(requirement, out TextMeshProUGUI requirementText)) return;
        requirementText.fontSizeMin = AlnoRaPlugin.RecipeTrackerReqNameMin.Value;
        requirementText.fontSizeMax = AlnoRaPlugin.RecipeTrackerReqNameMax.Value;
        // Example: a requirement of 5 with multiplier 3 needs 15, so a count of 12 shows (12/15)
        // in the incomplete colors, with each half of the fraction colored separately. A count of
        // 15 or more uses the complete colors.
        bool enoughResources = currentAmount >= requirement.m_amount * recipeUI.RecipeMultiplier;
        requirementText.text = enoughResources
            ? $"<color=#{ColorUtility.ToHtmlStringRGBA(AlnoRaPlugin.RecipeNameColorComplete.Value)}>{Localization.instance.Localize(requirement.m_resItem.m_itemData.m_shared.m_name)}</color> <color=#{ColorUtility.ToHtmlStringRGBA(AlnoRaPlugin.RecipeCompleteColor.Value)}>({currentAmount}/{requirement.m_amount * recipeUI.RecipeMultiplier})</color>"
            : $"<color=#{ColorUtility.ToHtmlStringRGBA(AlnoRaPlugin.RecipeNameColorInComplete.Value)}>{Localization.instance.Localize(requirement.m_resItem.m_itemData.m_shared.m_name)}</color> <color=#{ColorUtility.ToHtmlStringRGBA(AlnoRaPlugin.RecipeIncompleteLeftColor.Value)}>({currentAmount}/</color><color=#{ColorUtility.ToHtmlStringRGBA(AlnoRaPlugin.RecipeIncompleteRightColor.Value)}>{requirement.m_amount * recipeUI.RecipeMultiplier})</color>";
    }
}
