/*
 * Turns recipe item names or arbitrary strings into lower-case comparison keys. It removes markup
 * tags, decomposes Unicode in compatibility form, drops control characters and collapses
 * whitespace runs to single spaces.
 */
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace AlnoRa.Utilities;

public static class RecipeNameHelper
{
  private static readonly Regex TagRegex = new("<.*?>", RegexOptions.Compiled);
  public static string GetCleanName(Recipe r)
  {
    string raw = r?.m_item?.m_itemData?.m_shared?.m_name ?? "";
    if (string.IsNullOrWhiteSpace(raw)) return "";

    // Only this path also drops "$", so a token like "$item_sword" becomes "item_sword". A null
    // recipe or a blank name gives an empty string.
    string noTags  = TagRegex.Replace(raw, "").Replace("$", "");
    string unicode = noTags.Normalize(NormalizationForm.FormKD);
    
    string plain = new string(unicode.ToArray().Where(c => !char.IsControl(c)).ToArray());
    plain = Regex.Replace(plain, @"\s+", " ").Trim();
    return plain.ToLowerInvariant();
  }
  
  public static string CleanString(string raw)
  {
    if (string.IsNullOrWhiteSpace(raw)) return "";
    
    string noTags = TagRegex.Replace(raw, "");
    string unicode = noTags.Normalize(NormalizationForm.FormKD);
    string plain = new string(unicode.ToArray().Where(c => !char.IsControl(c)).ToArray());
    
    plain = Regex.Replace(plain, @"\s+", " ").Trim();
    return plain.ToLowerInvariant();
  }
}
