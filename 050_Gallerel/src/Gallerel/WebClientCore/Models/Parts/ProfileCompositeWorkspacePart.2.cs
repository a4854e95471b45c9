namespace Gallerel.WebClientCore.Models.Parts
{
    /// <summary>
    /// Parts definition for the ProfileCompositeWorkspace.cshtml and ProfileCompositeWorkspaceAdmin.cshtml components
    /// </summary>
    /// 
    /// <example>
    /// Usage on a Composite or Composite Monitoring Summary:
    /// <code>
    /// <![CDATA[
    /// @{
    ///     ProfileCompositeWorkspacePart profileComponentData =
    ///     new ProfileCompositeWorkspacePart
    ///     {
    ///         IsCompositeModal =
    ///         false
    ///     }; 
    /// }
    /// @await Html.PartialAsync("ProfileCompositeWorkspace", profileComponentData)
    /// ]]>
    /// </code>
    /// </example>
    /// 
    /// <example>
    /// Usage on the Composite Modal Dialog:
    /// <code>
    /// <![CDATA[
    /// @{
    ///     ProfileCompositeWorkspacePart profileComponentData =
    ///     new ProfileCompositeWorkspacePart
    ///     {
    ///         IsCompositeModal =
    ///         true
    ///     }; 
    /// }
    /// @await Html.PartialAsync("ProfileCompositeWorkspace", profileComponentData)
    /// ]]>
    /// </code>
    /// </example>
    public class ProfileCompositeWorkspacePart
    {
        /// <summary>Returns a string "Modal-" to prefix all id attributes in the view.</summary>
        /// <returns>An empty string if usage on the Composite Monitoring Summary Page or the Composite Details pages. 
        /// Returns <i>Modal-</i> if usage on the Composite Modal Popup dialog.</returns>
        public string IdPrefix
        {
            // The "Modal-" prefix keeps element ids unique when the modal and the page render the
            // same partial together.
            get
            {
                if (IsCompositeModal) { return "Modal-"; }
                return string.Empty;
            }
        }

        /// <summary>Holder for the if-Modal-indicator.</summary>
        public bool IsCompositeModal { get; set; }
    }
}
