/*
 * Holds the settings for the Mapify and Mermaid dropdown items, with default labels and Mermaid
 * shown. The click expressions fall back to openMapifyModal or openMermaidModal with MapType and
 * NgId, unless an override is set.
 */
using Microsoft.AspNetCore.Html;
using Gallerel.WebClientCore.Extensions;

namespace Gallerel.WebClientCore.Models.Parts;

public class MapifyMermaidDropdownMenuPart
{
    public MapifyMermaidDropdownMenuPart() { }

    public string MapifyLabel { get; set; } = "Show in Mapify";

    public string MermaidLabel { get; set; } = "Show in Mermaid";

    public bool ShowMermaid { get; set; } = true;

    /// <summary>
    /// Only this constructor sets MapType and NgId.
    /// </summary>
    public MapifyMermaidDropdownMenuPart(string mapType, string ngId)
    {
        MapType = mapType;
        NgId = ngId;
    }

    public string MapType { get; }

    public string NgId { get; }

    public string? NgShow { get; set; }

    public string? NgIf { get; set; }

    public string NgArguments => "MapTypeEnum." + MapType + ", " + NgId;

    public string? MapifyNgClick { get; set; }

    public string? MermaidNgClick { get; set; }

    public bool? ShowMapify { get; set; }

    public string MapifyClick => !string.IsNullOrWhiteSpace(MapifyNgClick)
        ? MapifyNgClick
        : "openMapifyModal(" + NgArguments + ")";

    public string MermaidClick => !string.IsNullOrWhiteSpace(MermaidNgClick)
        ? MermaidNgClick
        : "openMermaidModal(" + NgArguments + ")";

    /// <summary>
    /// Reuses the button part's Attribute helper, so blank conditions emit nothing.
    /// </summary>
    public HtmlString ItemAttributes => new(
        MapifyMermaidButtonsPart.Attribute("ng-show", NgShow) +
        MapifyMermaidButtonsPart.Attribute("ng-if", NgIf));
}
