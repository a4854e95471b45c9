/*
 * Supplies the strings a save, delete and restore footer writes into its Angular attributes.
 * Optional conditions become suffixes starting with " && ", so the view can append them to its own
 * expressions. Permanent delete has its own show and disable expressions, and by default it is
 * shown and enabled. Its tooltip is escaped for a JavaScript string.
 */
using Microsoft.AspNetCore.Html;
using System.Text.Encodings.Web;

namespace Gallerel.WebClientCore.Models.Panels.Footers
{
    public class SaveAndCloseWithDeleteAndRestorePanel
    {
        /// <summary>
        /// Property NgShow
        /// </summary>
        public string NgShow { get; set; }
        /// <summary>
        /// Property NgIsAdd
        /// </summary>
        public string NgIsAdd { get; set; }
        /// <summary>
        /// Property NgMissing
        /// </summary>
        public string NgMissing { get; set; }
        /// <summary>
        /// Property CloseLink
        /// </summary>
        public string CloseLink { get; set; }
        /// <summary>
        /// Property NgShowDelete
        /// </summary>
        public string NgShowDelete { get; set; }

        public HtmlString DeleteCondition()
        {
            // A blank NgShowDelete adds no condition.
            if (string.IsNullOrWhiteSpace(this.NgShowDelete))
            {
                return HtmlString.Empty;
            }

            // Example: "canDelete" gives " && (canDelete)". The parentheses keep an || inside from
            // changing the outer condition.
            return new HtmlString(string.Format(@" && ({0})",this.NgShowDelete));
        }
        /// <summary>
        /// "Connection", "Service", "View" 
        /// </summary>
        public string ModelName { get; set; }

        /// <summary>
        /// saveAndShowIcon
        /// </summary>
        public string SaveAndShowIcon { get; set; } = string.Empty;
        /// <summary>
        /// saveAndShowLink
        /// </summary>
        public string SaveAndShowLink { get; set; } = string.Empty;
        /// <summary>
        /// saveAndShowDisabled
        /// </summary>
        public string SaveAndShowDisabled { get; set; } = string.Empty;

        /// <summary>
        /// Property ShowPermanentDelete.
        /// </summary>
        /// <value>true|false. Optional. However important to control the state of the Option</value>
        public bool ShowPermanentDelete { get; set; }

        /// <summary>
        /// Optional expression that disables only Permanent Delete button. e.g. ng-disabled="hasDependentMonitorAgents"
        /// </summary>
        public string NgDisablePermanentDelete { get; set; } = "false";

        /// <summary>
        /// Complete ng-show expression for Permanent Delete button (without key ng-show itself). e.g. ng-show="permanentDeleteNgShow"
        /// </summary>
        public string PermanentDeleteNgShow { get; set; } = "true";

        /// <summary>
        /// Optional title (tooltip) shown when Permanent Delete is disabled via ng-disabled on the element itself.
        /// </summary>
        public string PermanentDeleteDisabledTitle { get; set; } = string.Empty;

        public string PermanentDeleteDisabledTitleLiteral()
        {
            return JavaScriptEncoder.Default.Encode(PermanentDeleteDisabledTitle ?? string.Empty);
        }

        public HtmlString DisableOnAdd()
        {
            // A blank NgIsAdd adds no condition.
            if (string.IsNullOrWhiteSpace(this.NgIsAdd))
            {
                return HtmlString.Empty;
            }

            // The value is inserted as it is, without brackets. Example: "isAdd" gives " &&
            // !isAdd".
            return new HtmlString(string.Format(@" && !{0}",this.NgIsAdd));
        }
    }
}
