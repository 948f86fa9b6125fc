using System.Collections.Generic;

namespace AlnoRa.Handlers;

/// <summary>
/// The craft tab's sorted and filtered recipes of the last full build. The next update reuses them
/// only when nothing but the page changed: the page buttons say so once, and TryConsumeReuse uses
/// that up.
/// </summary>
public static class RecipeListPerfCache
{
    public static List<Recipe> CraftSortedFiltered = new();
    public static bool PageFlipOnly;

    private static bool _saved;
    private static string _filter = string.Empty;
    private static bool _favoritesOnly;
    private static int _nativeCount;

    public static bool TryConsumeReuse(string filter, bool favoritesOnly, int nativeCount)
    {
        bool pageFlip = PageFlipOnly;
        PageFlipOnly = false;
        return pageFlip && _saved && _filter == filter && _favoritesOnly == favoritesOnly && _nativeCount == nativeCount;
    }

    /// <summary>
    /// The list holds every page, so the page it was built on does not matter.
    /// </summary>
    public static void Save(string filter, bool favoritesOnly, int page, int nativeCount, List<Recipe> sortedFiltered)
    {
        _filter = filter;
        _favoritesOnly = favoritesOnly;
        _nativeCount = nativeCount;
        CraftSortedFiltered = sortedFiltered;
        _saved = true;
    }

    public static void Invalidate()
    {
        _saved = false;
        PageFlipOnly = false;
    }
}
