/*
 * Builds the click expressions and ng-if attributes for the Maps submenu entries. Custom clicks
 * override the default modal calls.
 */
using System.Linq;
using Microsoft.AspNetCore.Html;
using Gallerel.WebClientCore.Extensions;

namespace Gallerel.WebClientCore.Models.Parts;

/// <summary>
/// Renders the Maps submenu under a popover item beside existing action buttons:
/// a single popover <c>Maps</c> action that opens a
/// small vertical submenu with Mapify/Mermaid actions.
/// </summary>
public class MapifyMermaidItemLinksPart
{
    public MapifyMermaidItemLinksPart() { }

    public MapifyMermaidItemLinksPart(string mapType, string ngId)
    {
        MapType = mapType;
        NgId = ngId;
    }

    public string MapType { get; }

    public string NgId { get; }

    public string NgArguments => "MapTypeEnum." + MapType + ", " + NgId;

    public string? MapifyNgClick { get; set; }

    public string? MermaidNgClick { get; set; }

    public string? NgIf { get; set; }

    public string? MapifyNgIf { get; set; }

    public string MapifyClick => !string.IsNullOrWhiteSpace(MapifyNgClick)
        ? MapifyNgClick
        : "openMapifyModal(" + NgArguments + ")";

    public string MermaidClick => !string.IsNullOrWhiteSpace(MermaidNgClick)
        ? MermaidNgClick
        : "openMermaidModal(" + NgArguments + ")";

    /// <summary>
    /// The Mermaid entry depends only on the shared NgIf.
    /// </summary>
    public HtmlString MermaidAttributes => new(
        MapifyMermaidButtonsPart.Attribute("ng-if", NgIf));

    /// <summary>
    /// Mapify joins the shared and Mapify conditions. For example, "a" and "b" give ng-if="a
    /// &amp;&amp; b". If only one is set, it is used alone. If both are blank, no attribute is
    /// emitted.
    /// </summary>
    public HtmlString MapifyAttributes => new(
        MapifyMermaidButtonsPart.Attribute(
            "ng-if",
            string.Join(" && ", new[] { NgIf, MapifyNgIf }
                .Where(c => !string.IsNullOrWhiteSpace(c)))));
}
