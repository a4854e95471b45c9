/*
 * Builds the Angular expressions for a save, close, delete and restore footer whose buttons depend
 * on access flags. The helpers add caller expressions to fixed conditions. Add mode can be
 * excluded, a read-only expression hides the block through ng-if, and save stays disabled while
 * the form is pristine or a name check runs.
 */
using Microsoft.AspNetCore.Html;

namespace Gallerel.WebClientCore.Models.Panels.Footers
{
    public class SaveAndCloseWithDeleteAndRestoreAccessPanel
    {
        /// <summary>
        /// ng-show="pristine"
        /// </summary>
        public string NgShow { get; set; }

        /// <summary>
        /// ng-show="isAdd"
        /// </summary>
        public string NgIsAdd { get; set; }

        /// <summary>
        /// ng-show="missing"
        /// </summary>
        public string NgMissing { get; set; }

        /// <summary>
        /// "connection", "view"
        /// </summary>
        public string ModelName { get; set; }

        /// <summary>
        /// &lt;a ng-click="close()"...
        /// </summary>
        public string CloseLink { get; set; }

        /// <summary>
        /// "&amp;&amp; !isAdd"
        /// </summary>
        public HtmlString DisableOnAdd()
        {
            // A blank NgIsAdd adds nothing, leaving the surrounding condition unchanged.
            if (string.IsNullOrWhiteSpace(NgIsAdd))
            {
                return HtmlString.Empty;
            }

            // The leading space and && let the result be appended to an existing condition.
            // Example: "isAdd" gives " && !isAdd".
            return new HtmlString(@" && !" + NgIsAdd);
        }

        public bool IsPermitedModify { get; set; }

        public bool IsPermitedCreate { get; set; }

        public PermittedCreateOrModify PermittedCreateOrModify { get; set; }

        public bool InsideCard { get; set; }

        /// <summary>
        /// "form.$invalid || !modifingData || (missing &amp;&amp; invalidFileExtension)".
        /// </summary>
        public string NgDisableSave { get; set; }

        /// <summary>
        /// Used on modals.
        /// </summary>
        public bool ActionsRightAligned { get; set; }

        public string NgReadOnly { get; set; }

        public HtmlString ReadOnlyNgIf()
        {
            if (!string.IsNullOrWhiteSpace(this.NgReadOnly))
            {
                // The parentheses negate the whole expression. Example: "a || b" gives ng-if="!(a
                // || b)".
                return new HtmlString($@"ng-if=""!({this.NgReadOnly})"""); 
            }

            return HtmlString.Empty;
        }

        public HtmlString DisableSaveExpression()
        {
            if (!string.IsNullOrWhiteSpace(this.NgDisableSave))
            {
                // The caller's condition is wrapped so its own operators stay grouped. Example:
                // "form.$invalid" gives "pristine === true || nameCheckPending ||
                // (form.$invalid)".
                return new HtmlString(@"pristine === true || nameCheckPending || (" + this.NgDisableSave + ")");
            }

            // The two base conditions apply whether or not a caller condition is set.
            return new HtmlString(@"pristine === true || nameCheckPending");
        }

        /// <summary>
        /// Floats left by default; right alignment adds ml-2 spacing.
        /// </summary>
        public string ActionsFloatClass { get { return ActionsRightAligned == false ? @"float-left" : @"float-right ml-2"; } }
    }
}
