namespace Gallerel.WebClientCore.Models.Parts
{
    /// <summary>
    /// Part for the Mermaid-backed Mapify dropdown menu rendered by _DropdownItemMermaidMapifyFactory.cshtml.
    /// Carries the MapTypeEnum string value and entity NgId needed to construct the
    /// openDiagramPopupMermaid($event, ...) ng-click argument string.
    /// </summary>
    public class MapifyMermaidDropdownMenuPart
    {
        /// <summary>
        /// Both values are fixed at construction because NgArguments is derived from them.
        /// </summary>
        public MapifyMermaidDropdownMenuPart(string mapType, string ngId)
        {
            MapType = mapType;
            NgId = ngId;
        }

        /// <summary>
        /// The MapTypeEnum string value (e.g. "C4System", "MessageType").
        /// Interpolated as MapTypeEnum.{MapType} in the ng-click expression.
        /// </summary>
        public string MapType { get; }

        /// <summary>
        /// The ng-model expression that resolves the entity's numeric ID at runtime
        /// (e.g. "item.C4SystemId", "messageType.MessageTypeId").
        /// </summary>
        public string NgId { get; }

        /// <summary>
        /// Optional ng-show expression. When set the dropdown item is only rendered when the
        /// expression evaluates to true (e.g. "diagramperms.UseNamespaces").
        /// </summary>
        public string? NgShow { get; set; }

        /// <summary>
        /// The ng-click argument string passed to openDiagramPopupMermaid.
        /// Format: "MapTypeEnum.{MapType}, {NgId}"
        /// </summary>
        public string NgArguments => "MapTypeEnum." + MapType + ", " + NgId;

        /// <summary>
        /// Produces the formatted ng-show attribute including surrounding markup,
        /// or an empty string when NgShow is null or empty.
        /// </summary>
        public string NgShowHtml
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(NgShow))
                {
                    // Whitespace-only NgShow values are treated as absent, so no empty ng-show is
                    // written that would hide the item.
                    return "ng-show=\"" + NgShow + "\"";
                }
                return "";
            }
        }
    }
}
