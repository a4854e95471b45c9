/*
 * Carries the settings a view reads to render the Custom Metadata definition form: the AngularJS
 * expression for the definition, an id suffix, a CanManage expression, an inline flag and a
 * repository bit to lock. The view writes the values unchanged into markup and into the ng-init
 * call, so each must be valid expression text there.
 */
namespace Gallerel.WebClientCore.Models.Parts
{
    /// <summary>
    /// Each property may be left unset because the view supplies fallbacks for null or empty
    /// values. Id becomes the scope's {{$id}}, CanManage becomes true, and PermittedRepoBit becomes
    /// 0.
    /// </summary>
    public class CustomMetaDataDefinitionFormPart
    {
        /// <summary>
        /// Name of the AngularJS property holding the definition (optionally with a "[x]" indexer, e.g. "view.CustomMetaData[0]").
        /// Note: no trailing dot — expression builders insert the separator when needed.
        /// </summary>
        public string ManagerExpr { get; set; } = "manager.CustomMetaData";

        /// <summary>
        /// Marks element ids unique so the form can be rendered more than once on a page.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Value to use for Angular expression [this.CanManage] 
        /// </summary>
        public string CanManage { get; set; }

        /// <summary>
        /// When true, the tags are not rendered and the name is not marked as required
        /// (they are managed by a parent container, e.g. the Repository Item edit form card).
        /// </summary>
        public bool Inline { get; set; }

        /// <summary>
        /// The Custom Metadata bit locked for removal from the repository item being edited
        /// (the page's own type), or null or empty when there is nothing to lock.
        /// </summary>
        public string PermittedRepoBit { get; set; }
    }
}
