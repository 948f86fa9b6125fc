/*
 * Calls two static chest-search methods by reflection on another mod's inventory helper. It passes
 * a target object, a range, an optional item and a ward-check flag (true by default), and returns
 * their container lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlnoRa.Compatibility.TillValhalla;

public class TillValhalla : ModCompat
{
    public static Type? ClassType()
    {
        return Type.GetType("TillValhalla.InventoryAssistant, TillValhalla");
    }

    public static List<Container>? GetNearbyChests(GameObject target, float range, bool checkWard = true)
    {
        return InvokeMethod<List<Container>>(ClassType(), null, "GetNearbyChests", new object[] { target, range, checkWard });
    }

    public static List<Container>? GetNearbyChestsWithItem(GameObject target, float range, ItemDrop.ItemData itemInfo, bool checkWard = true)
    {
        return InvokeMethod<List<Container>>(ClassType(), null, "GetNearbyChestsWithItem", new object[] { target, range, itemInfo, checkWard });
    }
}
