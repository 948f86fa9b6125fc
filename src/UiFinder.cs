/*
 * Finds UI RectTransforms by path or name and computes their axis-aligned bounds from their world
 * corners.
 */
using System.Linq;
using UnityEngine;

internal static class UiFinder
{
    public static bool TryFindRect(string pathOrName, out RectTransform rt)
    {
        rt = null;

        // GameObject.Find sees only active objects, so the fallback scans all loaded
        // RectTransforms, inactive ones included, and takes the first exact name match.
        var g = GameObject.Find(pathOrName);          // canonical or full path
        if (g && g.TryGetComponent(out rt)) return true;

        if (g) { rt = g.GetComponent<RectTransform>(); if (rt) return true; }

        var all = Resources.FindObjectsOfTypeAll<RectTransform>();
        rt = all.FirstOrDefault(r => r && r.name == pathOrName);
        return rt != null;
    }

    /// <summary>
    /// Candidates are tried in order, the first hit wins, and null means none matched.
    /// </summary>
    public static RectTransform TryMany(params string[] candidates)
    {
        foreach (var p in candidates)
            if (TryFindRect(p, out var rt)) return rt;
        return null;
    }
    
    public static Rect GetWorldRect(RectTransform target)
    {
        if (!target) return Rect.zero;

        var c = new Vector3[4];
        target.GetWorldCorners(c);

        // Taking the min and max over all four corners keeps the box correct for rotated rects,
        // and a missing target gives Rect.zero.
        float minX = Mathf.Min(Mathf.Min(c[0].x, c[1].x), Mathf.Min(c[2].x, c[3].x));
        float maxX = Mathf.Max(Mathf.Max(c[0].x, c[1].x), Mathf.Max(c[2].x, c[3].x));
        float minY = Mathf.Min(Mathf.Min(c[0].y, c[1].y), Mathf.Min(c[2].y, c[3].y));
        float maxY = Mathf.Max(Mathf.Max(c[0].y, c[1].y), Mathf.Max(c[2].y, c[3].y));
        return Rect.MinMaxRect(minX, minY, maxX, maxY);
    }
}
