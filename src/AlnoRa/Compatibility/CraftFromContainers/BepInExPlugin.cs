/*
 * Calls a static GetNearbyContainers method, found by reflection on a type in another loaded
 * assembly, passing a world point and returning that method's container list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlnoRa.Compatibility.CraftFromContainers;

public class BepInExPlugin : ModCompat
{
    public static System.Type? ClassType()
    {
        return System.Type.GetType("CraftFromContainers.BepInExPlugin, CraftFromContainers");
    }

    public static List<Container>? GetNearbyContainers(Vector3 point)
    {
        return InvokeMethod<List<Container>>(ClassType(), null, "GetNearbyContainers", new object[] { point });
    }
}
