/*
 * Repositions the socket icons and socket button that the Jewelcrafting mod places inside the
 * crafting panel's "Decription" child. A Harmony postfix on InventoryGui.UpdateRecipe runs the
 * socket layout and then the button layout after each recipe update. Both steps stop when the
 * Jewelcrafting API is not loaded or that child is missing.
 */
using AlnoRa.Patches;
using Jewelcrafting;
using UnityEngine;

namespace AlnoRa.Compatibility
{
    public class Jewelcrafting : ModCompat
    {
        public static System.Type ClassType()
        {
            return System.Type.GetType("Jewelcrafting.GemStones+AddSocketAddingTab, Jewelcrafting");
        }

        /// <summary>
        /// Returns false instead of throwing in four cases: no API, an unresolved type, no
        /// InventoryGui instance, or any exception from the reflected call.
        /// </summary>
        public static bool TabOpen()
        {
            if (!API.IsLoaded()) return false;
            System.Type type = ClassType();
            if (type == null || InventoryGui.instance == null) return false;
            try
            {
               return InvokeMethod<bool>(type, null, "TabOpen", System.Array.Empty<object>());
            }
            catch
            {
                return false;
            }
        }

        public static void ChangeSocketLocation(InventoryGui gui)
        {
            if (!API.IsLoaded()) return;
            RectTransform? Description = gui.m_crafting.transform.Find("Decription") as RectTransform;
            if (Description == null) return;
            // Up to ten sockets are looked up by name; a slot whose child is missing stays null
            // and is skipped in the layout loop.
            RectTransform[] ItemSocketRects = new RectTransform[10];
            
            int count = 0;
            for (int i = 0; i < 10; i++)
            {
                ItemSocketRects[i] = Description.Find($"Jewelcrafting Socket {i}") as RectTransform;
                // Only active sockets count toward the size choice, but inactive ones found by
                // name are still repositioned below.
                if (ItemSocketRects[i] && ItemSocketRects[i].gameObject.activeInHierarchy)
                    count++;
            }
            
            // Keep rotated grid for 6+ sockets
            bool rotated = count > 5;

            // 26 * 0.8 = 20.8 with more than five sockets, 22.4 otherwise.
            float socketSize = (rotated ? 26f : 28f) * 0.8f;
            float xSpacing = rotated ? 30f : 32f;
            // Every socket sits 315 below the description's top edge.
            float topInset = 315f;

            for (int i = 0; i < 10; i++)
            {
                RectTransform? rect = ItemSocketRects[i];
                if (!rect) continue;
                rect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, topInset, socketSize);
                // Sockets form one row keyed by their index: with six active sockets, socket 2
                // sits 10 + 30 * 2 = 70 from the left and is 20.8 wide.
                rect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 10f + (xSpacing * i), socketSize);
            }
        }

        public static void ChangeSocketButtonLocation(InventoryGui gui)
        {
            if (!API.IsLoaded()) return;
            RectTransform? Description = gui.m_crafting.transform.Find("Decription") as RectTransform;
            if (Description == null) return;
            if (!TabOpen()) return;
            RectTransform? SocketButtonLocation = Description.Find("UPGRADE(Clone)(Clone)") as RectTransform;
            if (SocketButtonLocation == null)
                return;
            // Keeps the button's current height and width while pinning it 445 below the top and
            // 170 from the left.
            SocketButtonLocation.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 445f, SocketButtonLocation.rect.height);
            SocketButtonLocation.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 170f, SocketButtonLocation.rect.width);
        }

        [HarmonyLib.HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateRecipe))]
        private static class InventoryGuiUpdateRecipeSocketsPatch
        {
            private static void Postfix(InventoryGui __instance)
            {
                ChangeSocketLocation(__instance);
                ChangeSocketButtonLocation(__instance);
            }
        }
    }
}
