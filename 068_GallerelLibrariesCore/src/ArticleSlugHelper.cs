/*
 * The one slug rule: lower case ASCII letters and digits, every other run of characters turned
 * into a single hyphen, no hyphen at either end. Text with no letter or digit gives an empty slug.
 */
using System.Globalization;
using System.Text;

namespace Gallerel.Libraries.Core;

public static class ArticleSlugHelper
{
    public static string Normalize(string? text)
    {
        var slug = new StringBuilder();
        foreach (var c in (text ?? string.Empty).Normalize(NormalizationForm.FormD).ToLowerInvariant())
        {
            if (c is >= 'a' and <= 'z' or >= '0' and <= '9')
            {
                slug.Append(c);
            }
            else if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark && slug.Length > 0 && slug[^1] != '-')
            {
                slug.Append('-');
            }
        }

        return slug.ToString().TrimEnd('-');
    }
}
