namespace AlnoRa.Handlers;

/// <summary>
/// The game's item tooltip on a recipe row; UITooltip already holds every field the rows set.
/// </summary>
public class RecipeHoverTooltip : UITooltip
{
}
