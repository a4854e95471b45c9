/*
 * Turns a search field configuration into JavaScript literal text for inline script: the search
 * value as a number, null or a quoted string depending on its data type name, and the field's
 * display name as a quoted string. The display name is the field's ArtifactRenaming when
 * non-blank, otherwise its Name.
 */
using System.Globalization;

using Microsoft.AspNetCore.Html;

using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebClientCore.Extensions
{
    public static class SearchFieldConfigurationExtension
    {
        public static HtmlString SearchValueToJsonFriendly(this SearchFieldConfiguration searchFieldConfiguration)
        {
            string value;
            var dataTypeName = searchFieldConfiguration.SearchField.SearchFieldDataType.Name;

            // The data type name is matched exactly and case-sensitively; any name other than the
            // three numeric ones falls to the string branch.
            if (string.Compare(dataTypeName, "Integer") == 0)
            {
                // A value that does not parse is replaced by the JavaScript literal null instead
                // of being emitted, so "abc" becomes null while "42" stays 42.
                value = int.TryParse(searchFieldConfiguration.SearchValue, out _) ? searchFieldConfiguration.SearchValue : null;
            }
            else if (string.Compare(dataTypeName, "Long Integer") == 0)
            {
                value = long.TryParse(searchFieldConfiguration.SearchValue, out _) ? searchFieldConfiguration.SearchValue : null;
            }
            else if (string.Compare(dataTypeName, "Real number with 2 decimals") == 0)
            {
                value = float.TryParse(searchFieldConfiguration.SearchValue, NumberStyles.Float, CultureInfo.InvariantCulture, out _) ? searchFieldConfiguration.SearchValue : null;
            }
            else
            {
                // Backslash is doubled first so the backslashes added by later replacements are
                // not doubled again; quotes, ampersand and angle brackets become escapes so none
                // of them appears literally in the emitted script.
                value = "'" + searchFieldConfiguration.SearchValue
                    .Replace("\\", "\\\\")
                    .Replace("'", "\\'")
                    .Replace("\"", "\\u0022")
                    .Replace("&", "\\u0026")
                    .Replace("<", "\\u003c")
                    .Replace(">", "\\u003e")
                    .Replace("\r", "\\r")
                    .Replace("\n", "\\n")
                    .Replace("\u2028", "\\u2028")
                    .Replace("\u2029", "\\u2029") + "'";
            }

            if (value == null)
            {
                return new HtmlString("null");
            }

            return new HtmlString(value);
        }

        public static HtmlString ArtifactRenamingOrNameToJsonFriendly(this SearchFieldConfiguration searchFieldConfiguration)
        {
            var name = ArtifactRenamingOrName(searchFieldConfiguration);

            // Unlike the search value, line breaks here become single spaces, with \r\n handled
            // before \r and \n so it yields one space.
            return new HtmlString("'" + name
                .Replace("\\", "\\\\")
                .Replace("&", "\\u0026")
                .Replace("<", "\\u003c")
                .Replace(">", "\\u003e")
                .Replace("\r\n", " ")
                .Replace("\r", " ")
                .Replace("\n", " ")
                .Replace("\u2028", " ")
                .Replace("\u2029", " ")
                .Replace("'", "\\'")
                .Replace("\"", "\\u0022") + "'");
        }

        public static string ArtifactRenamingOrName(this SearchFieldConfiguration searchFieldConfiguration)
        {
            string name;
            if (!string.IsNullOrWhiteSpace(searchFieldConfiguration.SearchField.ArtifactRenaming))
            {
                name = searchFieldConfiguration.SearchField.ArtifactRenaming;
            }
            else
            {
                name = searchFieldConfiguration.SearchField.Name;
            }

            return name;
        }
    }
}
