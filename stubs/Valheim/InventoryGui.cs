// Stands in for the game's own classes (the inventory screen's crafting panel): plain flow, written from the callers.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryGui : MonoBehaviour
{
    public struct RecipeDataPair
    {
        public Recipe Recipe;
        public ItemDrop.ItemData ItemData;
        public GameObject InterfaceElement;
        public bool CanCraft;

        public RecipeDataPair(Recipe recipe, ItemDrop.ItemData data, GameObject element, bool canCraft)
        {
            Recipe = recipe;
            ItemData = data;
            InterfaceElement = element;
            CanCraft = canCraft;
        }
    }

    public static InventoryGui instance;
    public bool m_visible;
    public RectTransform m_crafting;
    public RectTransform m_recipeListRoot;
    public Scrollbar m_recipeListScroll;
    public float m_recipeListSpace = 32f;
    public float m_recipeListBaseSize;
    public GameObject m_recipeElementPrefab;
    public List<RecipeDataPair> m_availableRecipes = new List<RecipeDataPair>();
    public RecipeDataPair m_selectedRecipe;
    public int m_selectedVariant;
    public float m_craftTimer = -1f;
    public float m_craftDuration = 0.5f;
    public TextMeshProUGUI m_recipeName;
    public TMP_Text m_recipeDecription;
    public Image m_recipeIcon;
    public TMP_Text m_itemCraftType;
    public Button m_craftButton;
    public TextMeshProUGUI m_armor;
    public InventoryGrid m_containerGrid;
    public Scrollbar m_trophyListScroll;
    public Button m_tabCraft;
    public Button m_tabUpgrade;
    public GameObject[] m_recipeRequirementList = new GameObject[0];
    public Container m_currentContainer;

    public void Awake()
    {
        instance = this;
        m_recipeListBaseSize = m_recipeListRoot.rect.height;
        if (m_recipeElementPrefab) m_recipeElementPrefab.SetActive(false);
        m_craftButton.onClick.AddListener(OnCraftPressed);
        m_tabCraft.onClick.AddListener(OnTabCraftPressed);
        m_tabUpgrade.onClick.AddListener(OnTabUpgradePressed);
        m_visible = false;
        m_crafting.gameObject.SetActive(false);
    }

    public void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public static bool IsVisible() => instance && instance.m_visible;

    public void Show(Container container, int activeGroup = 1)
    {
        m_currentContainer = container;
        m_visible = true;
        m_crafting.gameObject.SetActive(true);
        m_tabCraft.interactable = false;
        m_tabUpgrade.interactable = true;
        UpdateCraftingPanel();
    }

    public void Hide()
    {
        m_visible = false;
        m_craftTimer = -1f;
        m_currentContainer = null;
        m_crafting.gameObject.SetActive(false);
    }

    public bool InCraftTab() => !m_tabCraft.interactable;
    public bool InUpradeTab() => !m_tabUpgrade.interactable;

    public void OnTabCraftPressed()
    {
        m_tabCraft.interactable = false;
        m_tabUpgrade.interactable = true;
        UpdateCraftingPanel();
    }

    public void OnTabUpgradePressed()
    {
        m_tabCraft.interactable = true;
        m_tabUpgrade.interactable = false;
        UpdateCraftingPanel();
    }

    public void UpdateCraftingPanel(bool focusView = false)
    {
        Player player = Player.m_localPlayer;
        if (!player) return;
        var recipes = new List<Recipe>();
        if (InCraftTab())
            player.GetAvailableRecipes(ref recipes);
        else if (ObjectDB.instance)
            foreach (var item in player.GetInventory().GetAllItems())
            {
                if (item.m_quality >= item.m_shared.m_maxQuality) continue;
                foreach (Recipe r in ObjectDB.instance.m_recipes)
                    if (r && r.m_item && r.m_item.m_itemData.m_shared.m_name == item.m_shared.m_name && !recipes.Contains(r)) recipes.Add(r);
            }
        RecipeDataPair prev = m_selectedRecipe;
        UpdateRecipeList(recipes);
        int index = m_availableRecipes.FindIndex(p => p.Recipe == prev.Recipe && p.ItemData == prev.ItemData);
        if (index < 0 || !prev.Recipe) index = m_availableRecipes.Count > 0 ? 0 : -1;
        SetRecipe(index, focusView);
    }

    public void UpdateRecipeList(List<Recipe> recipes)
    {
        Player player = Player.m_localPlayer;
        foreach (RecipeDataPair p in m_availableRecipes) Object.Destroy(p.InterfaceElement);
        m_availableRecipes.Clear();
        foreach (Recipe recipe in recipes)
        {
            if (InCraftTab())
            {
                AddRecipeToList(player, recipe, null, player.HaveRequirements(recipe, false, 1));
            }
            else
            {
                foreach (ItemDrop.ItemData item in player.GetInventory().GetAllItems())
                {
                    if (item.m_shared.m_name != recipe.m_item.m_itemData.m_shared.m_name) continue;
                    if (item.m_quality >= item.m_shared.m_maxQuality) continue;
                    AddRecipeToList(player, recipe, item, player.HaveRequirements(recipe, false, item.m_quality + 1));
                }
            }
        }
        m_availableRecipes.Sort((a, b) => a.Recipe.m_listSortWeight.CompareTo(b.Recipe.m_listSortWeight));
        for (int i = 0; i < m_availableRecipes.Count; i++)
            ((RectTransform)m_availableRecipes[i].InterfaceElement.transform).anchoredPosition = new Vector2(0f, i * -m_recipeListSpace);
        float h = Mathf.Max(m_recipeListBaseSize, m_availableRecipes.Count * m_recipeListSpace);
        m_recipeListRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, h);
    }

    public void AddRecipeToList(Player player, Recipe recipe, ItemDrop.ItemData item, bool canCraft)
    {
        GameObject element = Object.Instantiate(m_recipeElementPrefab, m_recipeListRoot);
        element.SetActive(true);
        ((RectTransform)element.transform).anchoredPosition = new Vector2(0f, m_availableRecipes.Count * -m_recipeListSpace);
        Image icon = element.transform.Find("icon").GetComponent<Image>();
        icon.sprite = recipe.m_item.m_itemData.GetIcon();
        icon.color = canCraft ? Color.white : new Color(1f, 0f, 1f, 0f);
        TextMeshProUGUI nameText = element.transform.Find("name").GetComponent<TextMeshProUGUI>();
        string label = Localization.instance.Localize(recipe.m_item.m_itemData.m_shared.m_name);
        if (recipe.m_amount > 1) label += " x" + recipe.m_amount;
        nameText.text = label;
        nameText.color = canCraft ? Color.white : Color.gray;
        Transform quality = element.transform.Find("QualityLevel");
        if (quality)
        {
            quality.gameObject.SetActive(item != null);
            if (item != null) quality.GetComponent<TextMeshProUGUI>().text = (item.m_quality + 1).ToString();
        }
        Transform selected = element.transform.Find("selected");
        if (selected) selected.gameObject.SetActive(false);
        Button button = element.GetComponent<Button>();
        if (button) button.onClick.AddListener(() => OnSelectedRecipe(element));
        m_availableRecipes.Add(new RecipeDataPair(recipe, item, element, canCraft));
    }

    public void OnSelectedRecipe(GameObject button)
    {
        int index = m_availableRecipes.FindIndex(p => p.InterfaceElement == button);
        SetRecipe(index, false);
    }

    static void MarkSelected(RecipeDataPair pair, bool on)
    {
        if (!pair.InterfaceElement) return;
        Transform t = pair.InterfaceElement.transform.Find("selected");
        if (t) t.gameObject.SetActive(on);
    }

    public void SetRecipe(int index, bool center)
    {
        foreach (var p in m_availableRecipes) MarkSelected(p, false);
        if (index < 0 || index >= m_availableRecipes.Count)
        {
            m_selectedRecipe = default;
            m_selectedVariant = 0;
        }
        else
        {
            m_selectedRecipe = m_availableRecipes[index];
            MarkSelected(m_selectedRecipe, true);
            m_selectedVariant = m_selectedRecipe.ItemData != null ? m_selectedRecipe.ItemData.m_variant : 0;
            m_recipeName.text = Localization.instance.Localize(m_selectedRecipe.Recipe.m_item.m_itemData.m_shared.m_name);
            if (center && m_recipeListScroll && m_availableRecipes.Count > 1)
                m_recipeListScroll.value = 1f - (float)index / (m_availableRecipes.Count - 1);
        }
        UpdateRecipe(Player.m_localPlayer, 0f);
    }

    public int GetSelectedRecipeIndex(bool acceptOneLevelHigher = false)
    {
        int index = m_availableRecipes.FindIndex(p => p.Recipe == m_selectedRecipe.Recipe && p.ItemData == m_selectedRecipe.ItemData);
        return index < 0 ? 0 : index;
    }

    /// <summary>
    /// The dt argument is ignored in this stub, and the craft timer is advanced in Update instead.
    /// The game's UpdateRecipe adds dt to m_craftTimer itself.
    /// </summary>
    public void UpdateRecipe(Player player, float dt)
    {
        Recipe recipe = m_selectedRecipe.Recipe;
        if (!recipe || !player)
        {
            m_recipeName.text = "";
            m_recipeDecription.text = "";
            m_recipeIcon.enabled = false;
            foreach (GameObject slot in m_recipeRequirementList) SetupRequirement(slot.transform, null, player, true, 1);
            m_craftButton.interactable = false;
            return;
        }
        ItemDrop.ItemData data = m_selectedRecipe.ItemData;
        int quality = data != null ? data.m_quality + 1 : 1;
        var shared = recipe.m_item.m_itemData.m_shared;
        Sprite[] icons = shared.m_icons;
        m_recipeIcon.sprite = icons != null && icons.Length > 0 ? icons[Mathf.Clamp(m_selectedVariant, 0, icons.Length - 1)] : null;
        m_recipeIcon.enabled = true;
        m_recipeDecription.text = Localization.instance.Localize(shared.m_description);
        for (int i = 0; i < m_recipeRequirementList.Length; i++)
        {
            Piece.Requirement req = recipe.m_resources != null && i < recipe.m_resources.Length ? recipe.m_resources[i] : null;
            SetupRequirement(m_recipeRequirementList[i].transform, req, player, true, quality);
        }
        m_craftButton.interactable = player.HaveRequirements(recipe, false, quality);
        Transform text = m_craftButton.transform.Find("Text");
        if (text)
            text.GetComponent<TMP_Text>().text = Localization.instance.Localize(data == null ? "$inventory_craftbutton" : "$inventory_upgradebutton");
    }

    public static bool SetupRequirement(Transform elementRoot, Piece.Requirement req, Player player, bool craft, int quality)
    {
        Image icon = elementRoot.Find("res_icon").GetComponent<Image>();
        TMP_Text name = elementRoot.Find("res_name").GetComponent<TMP_Text>();
        TMP_Text amount = elementRoot.Find("res_amount").GetComponent<TMP_Text>();
        int need = req != null && req.m_resItem ? req.GetAmount(quality) : 0;
        bool show = need > 0;
        icon.gameObject.SetActive(show);
        name.gameObject.SetActive(show);
        amount.gameObject.SetActive(show);
        if (!show) return false;
        var data = req.m_resItem.m_itemData;
        icon.sprite = data.GetIcon();
        name.text = Localization.instance.Localize(data.m_shared.m_name);
        int have = player ? player.GetInventory().CountItems(data.m_shared.m_name) : 0;
        amount.text = have + "/" + need;
        amount.color = have < need ? Color.red : Color.white;
        return true;
    }

    public void DoCrafting(Player player)
    {
        Recipe recipe = m_selectedRecipe.Recipe;
        if (!recipe || !player) return;
        ItemDrop.ItemData upgrade = m_selectedRecipe.ItemData;
        int quality = upgrade != null ? upgrade.m_quality + 1 : 1;
        if (!player.HaveRequirements(recipe, false, quality)) return;
        if (upgrade == null)
        {
            if (player.GetInventory().AddItem(recipe.m_item.gameObject.name, recipe.m_amount, quality, m_selectedVariant, player.GetPlayerID(), player.GetPlayerName()) == null)
                return;
        }
        else
        {
            upgrade.m_quality = quality;
            player.GetInventory().Changed();
        }
        bool free = player.NoCostCheat() || (ZoneSystem.instance && ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoCraftCost));
        if (!free) player.ConsumeResources(recipe.m_resources, quality);
        UpdateCraftingPanel();
    }

    public void OnCraftPressed()
    {
        if (m_selectedRecipe.Recipe && m_craftTimer < 0f) m_craftTimer = 0f;
    }

    public void Update()
    {
        if (!m_visible) return;
        if (m_craftTimer >= 0f)
        {
            m_craftTimer += Time.deltaTime;
            if (m_craftTimer >= m_craftDuration)
            {
                DoCrafting(Player.m_localPlayer);
                m_craftTimer = -1f;
            }
        }
        UpdateRecipeGamepadInput();
        UpdateRecipe(Player.m_localPlayer, Time.deltaTime);
    }

    public void UpdateRecipeGamepadInput()
    {
        if (m_availableRecipes.Count == 0) return;
        int index = GetSelectedRecipeIndex();
        if (ZInput.GetButtonDown("JoyLStickDown") || ZInput.GetButtonDown("JoyDPadDown"))
            SetRecipe(Mathf.Min(m_availableRecipes.Count - 1, index + 1), true);
        else if (ZInput.GetButtonDown("JoyLStickUp") || ZInput.GetButtonDown("JoyDPadUp"))
            SetRecipe(Mathf.Max(0, index - 1), true);
    }
}
