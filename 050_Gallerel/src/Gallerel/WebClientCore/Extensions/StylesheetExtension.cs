using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebClientCore.Extensions;

public static class StylesheetExtension
{
    public static Microsoft.AspNetCore.Html.HtmlString StylesheetsToJsonFriendlyArray(this IList<Stylesheet> stylesheets)
    {
        var result = string.Empty;

        // Aggregate without a seed throws on an empty sequence, so an empty list skips it and
        // yields [].
        if (stylesheets.Count > 0)
            result = stylesheets.Select(s =>
            $"{{StylesheetId:{s.StylesheetId.Value},Name:'{System.Web.HttpUtility.JavaScriptStringEncode(s.Name.Replace("\"", "\\u0022")).Replace("\\\\u0022", "\\u0022")}'}}")
                                .Aggregate((a, b) => string.Format("{0},{1}", a, b));

        return new Microsoft.AspNetCore.Html.HtmlString("[" + result + "]");
    }
}
