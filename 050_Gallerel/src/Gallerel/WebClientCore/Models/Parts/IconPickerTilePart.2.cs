namespace Gallerel.WebClientCore.Models.Parts
{
    /// <summary>
    /// Icon preview tile whose button opens an icon picker. Both required expressions are evaluated
    /// by Angular, not by the server.
    /// </summary>
    public class IconPickerTilePart
    {
        /// <summary>
        /// Member expression evaluated as the src of the img tag.
        /// e.g. "menu.getMenuIconFileName(menu)" or "MessageFlowIconResolver.resolve($parent.messageType)"
        /// </summary>
        public required string PreviewExpression { get; set; }

        /// <summary>
        /// Expression placed in ng-click on the tile button, opening the icon picker modal.
        /// e.g. "OpenMenuIconPicker(menu, 'MenuIconLocation')" or "OpenMFEPickerPopup($parent.messageType, MessageFlowIconResolver.SourceType.Logical)"
        /// </summary>
        public required string ClickExpression { get; set; }

        /// <summary>
        /// Optional member expression for ng-disabled on the tile button.
        /// e.g. "menu.IsLocked" or "false". When null/empty, no ng-disabled attribute is rendered.
        /// </summary>
        public string? DisabledExpression { get; set; }

        /// <summary>
        /// Optional id attribute on the root div.
        /// </summary>
        public string? Id { get; set; }

        /// <summary>
        /// testid stem. Root, button, and img get testid, button-testid, and img-testid.
        /// </summary>
        /// <example>
        /// <code>
        /// <![CDATA[
        /// var part = new IconPickerTilePart
        /// {
        ///     TestId = "menu-icon",
        ///     PreviewExpression = "menu.getMenuIconFileName(menu)",
        ///     ClickExpression = "OpenMenuIconPicker(menu, 'LogAgentIconLocation')",
        ///     DisabledExpression = "menu.IsLocked"
        /// };
        /// ]]>
        /// </code>
        /// </example>
        public string? TestId { get; set; }
    }
}
