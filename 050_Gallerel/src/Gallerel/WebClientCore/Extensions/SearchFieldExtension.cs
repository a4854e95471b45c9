/*
 * Serialises search fields into a Select2 data array literal of {id, data:{Name, Description}}
 * objects, with names and descriptions escaped by JavaScriptStringEncode for single-quoted
 * strings.
 */
using Microsoft.AspNetCore.Html;

using Gallerel.Libraries.Model.Config;

using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Gallerel.WebClientCore.Extensions
{
    public static class SearchFieldExtension
    {
        public static HtmlString SearchFieldsToJsonFriendlySelect2Array(this List<SearchField> searchFields)
        {
            var items = string.Empty;

            if (searchFields.Count > 0)
            {
                // SearchFieldId.Value requires every field to have an id; the Count check keeps
                // the seedless Aggregate off an empty list.
                items = searchFields
                    .Select(sf => $"{{id:{sf.SearchFieldId.Value},data:{{Name:'{HttpUtility.JavaScriptStringEncode(sf.Name)}',Description:'{HttpUtility.JavaScriptStringEncode(sf.Description)}'}}}}")
                    .Aggregate((a, b) => string.Format("{0},{1}", a, b));
            }

            return new HtmlString(string.Format("[{0}]", items));
        }
    }
}
