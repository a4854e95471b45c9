using System.Linq;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Html;
using Gallerel.Libraries.Model.Config.Interfaces;

namespace Gallerel.WebClientCore.Extensions;

/// <summary>Text helpers the item views use: tag badges and encoded names.</summary>
public static class TagExtensions
{
    /// <summary>The item's tags as badges (names HTML-encoded); empty when it has none.</summary>
    public static IHtmlContent FormatTags(this ITaggable item, string cssClass) =>
        new HtmlString(string.Concat((item?.Tags ?? []).Where(tag => !string.IsNullOrWhiteSpace(tag?.Name))
            .Select(tag => $"<span class=\"badge badge-secondary {cssClass}\">{HtmlEncoder.Default.Encode(tag.Name)}</span> ")));

    /// <summary>The value HTML-encoded, for names placed inside markup strings.</summary>
    public static string Text(this string value) => HtmlEncoder.Default.Encode(value ?? string.Empty);
}
