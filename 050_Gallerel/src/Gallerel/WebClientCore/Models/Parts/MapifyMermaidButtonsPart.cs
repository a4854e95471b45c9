/*
 * Holds the settings for a Mapify and Mermaid button pair. Computed properties turn them into
 * class lists, click expressions and attribute strings. Blank optional values are dropped, so the
 * view can write each result without checks.
 */
using System.Linq;
using Microsoft.AspNetCore.Html;
using Gallerel.WebClientCore.Extensions;

namespace Gallerel.WebClientCore.Models.Parts;

public class MapifyMermaidButtonsPart
{
    public MapifyMermaidButtonsPart() { }

    public string LabelClass { get; set; } = "n-btn-label";

    /// <summary>
    /// MapType and NgId are get-only, so only this constructor sets them. The parameterless one
    /// leaves both null.
    /// </summary>
    public MapifyMermaidButtonsPart(string mapType, string ngId)
    {
        MapType = mapType;
        NgId = ngId;
    }

    public string MapType { get; }

    public string NgId { get; }

    /// <summary>
    /// Example: MapType "Contract" with NgId "item.Id" gives "MapTypeEnum.Contract, item.Id".
    /// </summary>
    public string NgArguments => "MapTypeEnum." + MapType + ", " + NgId;

    public string? ButtonClass { get; set; }

    public string? MermaidButtonClass { get; set; }

    public string? NgShow { get; set; }

    public string? NgIf { get; set; }

    public string? MapifyNgIf { get; set; }

    public string? NgDisabled { get; set; }

    public string? MermaidNgDisabled { get; set; }

    public string? MapifyNgClick { get; set; }

    public string? MermaidNgClick { get; set; }

    public bool? ShowMapify { get; set; }

    public string? MapifyTestId { get; set; }

    public string? MermaidTestId { get; set; }

    /// <summary>
    /// When NgShow is set, the group starts with ng-hide. It stays hidden until ng-show removes
    /// that class.
    /// </summary>
    public string GroupClass => !string.IsNullOrWhiteSpace(NgShow)
        ? "btn-group ng-hide"
        : "btn-group";

    public string MapifyClass => JoinClasses("btn btn-primary", ButtonClass);

    /// <summary>
    /// Example: ButtonClass "btn-sm" with no Mermaid class gives "btn btn-primary btn-sm".
    /// </summary>
    public string MermaidClass => JoinClasses("btn btn-primary", ButtonClass, MermaidButtonClass);

    public string MapifyClick => !string.IsNullOrWhiteSpace(MapifyNgClick)
        ? MapifyNgClick
        : "openMapifyModal(" + NgArguments + ")";

    public string MermaidClick => !string.IsNullOrWhiteSpace(MermaidNgClick)
        ? MermaidNgClick
        : "openMermaidModal(" + NgArguments + ")";

    public HtmlString GroupAttributes => new(
        Attribute("ng-show", NgShow) +
        Attribute("ng-if", NgIf));

    public HtmlString MapifyAttributes => new(
        Attribute("ng-if", MapifyNgIf) +
        Attribute("ng-disabled", NgDisabled) +
        Attribute("data-testid", MapifyTestId));

    /// <summary>
    /// The Mermaid button uses its own disabled expression when one is set, and otherwise uses
    /// NgDisabled.
    /// </summary>
    public HtmlString MermaidAttributes => new(
        Attribute("ng-disabled", string.IsNullOrWhiteSpace(MermaidNgDisabled) ? NgDisabled : MermaidNgDisabled) +
        Attribute("data-testid", MermaidTestId));

    /// <summary>
    /// A blank value emits nothing. Any other value is passed through AngularSafeHtml.Attribute and
    /// gets a leading space, so attributes can be concatenated.
    /// </summary>
    internal static string Attribute(string name, string? value) =>
        string.IsNullOrWhiteSpace(value)
            ? string.Empty
            : $" {name}=\"{AngularSafeHtml.Attribute(value)}\"";

    internal static string JoinClasses(params string?[] classes) =>
        string.Join(" ", classes.Where(c => !string.IsNullOrWhiteSpace(c)));
}
