/*
 * Wraps a static GetNearbyContainers method, found by reflection, that returns the containers near
 * a world point.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlnoRa.Compatibility.OdinsCraftyBoxes;

public class CraftyBoxes : ModCompat
{
    public static Type ClassType()
    {
        return Type.GetType("CraftyBoxes.Utils.Functions, CraftyBoxes");
    }
    public static List<Container>? GetNearbyContainers(Vector3 point)
    {
        return InvokeMethod<List<Container>>(ClassType(), null, "GetNearbyContainers", new object[] { point });
    }
}
