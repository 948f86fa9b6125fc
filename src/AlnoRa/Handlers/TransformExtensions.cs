/*
 * Casts a Transform to RectTransform, throwing InvalidCastException when it is not one.
 */
using UnityEngine;

namespace AlnoRa.Handlers;

public static class TransformExtensions
{
    public static RectTransform AsRect(this Transform transform) => (RectTransform)transform;
}
