/*
 * Drives the loading and error area shown while the page talks to the server. Texts are chosen in
 * a fixed order: caller HTML first, then caller text, which is HTML encoded, then the built-in
 * default. StartLoading decides whether the area starts hidden.
 */
using Microsoft.AspNetCore.Html;
using Gallerel.Libraries.Authorization;
using System.Linq;

namespace Gallerel.WebClientCore.Models.Panels
{
    public class ApiMessagePanel
    {
        public string JSManager { get; set; }

        /// <summary>
        /// Is loading from start?
        /// </summary>
        public bool InitLoading { get; set; }

        /// <summary>
        /// The defaults hold no markup characters, so they are written as they are, without
        /// encoding.
        /// </summary>
        private const string DefaultLoading = "Loading...";
        private const string DefaultLoadingDescription = "Communicating with the server";
        
        /// <summary>
        /// As HtmlString with 'ng-hide' is loading is not activa from start.
        /// </summary>
        /// <returns>The empty string or 'ng-hide'.</returns>
        public HtmlString StartLoading()
        {
            // When loading is active at page load, no class is added, so the area shows at once.
            if (InitLoading)
            {
                return HtmlString.Empty;
            }

            // Otherwise ng-hide keeps the area hidden until the client shows it.
            return new HtmlString("ng-hide");
        }

        /// <summary>
        /// Something like "{{ events ? 1 : 0 }}" or a variable name. OBS!!! Will NOT encode. Insert the markup.
        /// </summary>
        public string ShowLoadingNumberOfItemsVariable { get; set; }

        /// <summary>
        /// Loading...
        /// </summary>
        public string LoadingText { get; set; }

        /// <summary>
        /// Communicating with the server
        /// </summary>
        public string LoadingDescription { get; set; }

        /// <summary>
        /// Communicating with the server
        /// </summary>
        public string LoadingDescriptionHtml { get; set; }

        /// <summary>
        /// Reload.
        /// </summary>
        public string ErrorActionText { get; set; } = "Reload";

        /// <summary>
        /// Writes the loading text. Encoded.
        /// </summary>
        public HtmlString GetLoadingText()
        {
            // Only null selects the default. An empty LoadingText gives empty output, not
            // "Loading...".
            if (LoadingText != null)
            {
                // Encoded, so a "<b>" in the text appears as literal characters.
                return new HtmlString(System.Web.HttpUtility.HtmlEncode(LoadingText));
            }
            return new HtmlString(DefaultLoading);
        }

        /// <summary>
        /// Writes the loading description.
        /// </summary>
        public HtmlString GetLoadingDescription()
        {
            // The raw HTML form wins over the plain text form when both are set.
            if(LoadingDescriptionHtml != null)
            {
                return new HtmlString(LoadingDescriptionHtml);
            }
            if (LoadingDescription != null)
            {
                // Encoded, just like the loading text.
                return new HtmlString(System.Web.HttpUtility.HtmlEncode(LoadingDescription));
            }
            return new HtmlString(DefaultLoadingDescription);
        }

        /// <summary>
        /// OBS!!! Will NOT encode. Insert the markup.
        /// </summary>
        public string ErrorActionNgClick { get; set; }

        /// <summary>
        /// Plain string with no default that this class never changes.
        /// </summary>
        public string ErrorActionNgShow { get; set; }
    }
}
