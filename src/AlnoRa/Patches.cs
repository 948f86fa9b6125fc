/*
 * Connects crafting UI patches to shared state. An inventory change raises MaxCraftAmount's
 * refresh flag, and every requirement slot that the inventory GUI sets up gets a handler that
 * remembers its requirement. Right-clicking a hovered slot while crafting costs are off gives an
 * admin or host the materials for the current craft amount.
 */
using AlnoRa.Patches;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;

namespace AlnoRa
{
  [HarmonyPatch(typeof(Inventory), "Changed")]
  internal static class InventoryChangedPatch
  {
    private static void Postfix(Inventory __instance)
    {
      // Only inventories that have a change callback raise the flag.
      if (__instance.m_onChanged == null)
        return;
      
      MaxCraftAmount.InventoryChanged = true;
    }
  }
  [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.SetupRequirement))]
  internal static class SetupRequirementNoCostReqHandlerPatch
  {
    private static void Postfix(Transform elementRoot, Piece.Requirement req)
    {
      // Each requirement slot carries the requirement it shows.
      var handler = elementRoot.GetComponent<NoCostReqHandler>() ?? elementRoot.gameObject.AddComponent<NoCostReqHandler>();
      handler.m_requirement = req;
    }
  }
  public class NoCostReqHandler : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler,
    IPointerClickHandler
  {
    private bool isHovering = false;
    
    internal Piece.Requirement m_requirement;

    public void OnPointerEnter(PointerEventData eventData)
    {
      isHovering = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
      isHovering = false;
    }
    
    public void OnPointerClick(PointerEventData eventData)
    {
      // The hover flag limits the action to a pointer that is still over the slot.
      if (eventData.button == PointerEventData.InputButton.Right && isHovering)
      {
        Player player = Player.m_localPlayer;
        if (player == null)
          return;
        if (m_requirement == null)
          return;
        if (player.NoCostCheat() || (ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoCraftCost)))
        {
          if (ZNet.instance.LocalPlayerIsAdminOrHost())
          {
            // The amount scales with the current craft amount: a requirement of 3 with a craft
            // amount of 5 adds 15 items. The items use the resource's quality and variant and are
            // stamped with the local player as crafter.
            int itemAmount = m_requirement.m_amount * HaveRequirementItemsTranspiler.GetCurrentCraftAmount();
            Vector2i pos =  new Vector2i(-1, -1);
            long id = player.GetPlayerID();
            string name = player.GetPlayerName();
            player.GetInventory().AddItem(m_requirement.m_resItem.gameObject.name, itemAmount, m_requirement.m_resItem.m_itemData.m_quality,
              m_requirement.m_resItem.m_itemData.m_variant, id, name, pos, false);
          }
        }
      }
    }
  }
}
