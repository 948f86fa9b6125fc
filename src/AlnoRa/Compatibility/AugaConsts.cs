/*
 * Holds three scene-hierarchy paths as string constants: the crafting tab content, the craft
 * button inside it, and a text field under a cloned text-input panel.
 */
namespace AlnoRa.Compatibility
{
    public  class AugaConsts
    {
        public const string augaCrafting = "_GameMain/LoadingGUI/PixelFix/IngameGui/Inventory_screen/root/RightPanel/TabContent/TabContent_Crafting";
        public const string augaCraftingButton = "_GameMain/LoadingGUI/PixelFix/IngameGui/Inventory_screen/root/RightPanel/TabContent/TabContent_Crafting/RightColumn/CraftButton";
        public const string textInputField = "_GameMain/LoadingGUI/PixelFix/IngameGui/AugaTextInput(Clone)/panel/TextField";
    }
}
