/*
 * Base for all modal models. It holds the id, the aria label reference, the title and the text. It
 * also holds the Angular expression the modal binds to, "modal" by default, optional icon markup
 * and the name of a header actions partial.
 */
using Microsoft.AspNetCore.Html;

namespace Gallerel.WebClientCore.Models.Modals.Contracts
{
    public abstract class BaseModal : IBaseModel
    {
        /// <summary>
        /// Unique id of model.
        /// </summary>
        public string ModalId { get; set; }

        public string AriaLabelledBy { get; set; }

        /// <summary>
        /// Gets or sets the modal title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the modal text/message.
        /// </summary>
        public string Text { get; set; }

        /// <remarks>Which expression to bind against in controller. Default: "modal".</remarks>
        public string ModalExpression { get; set; } = "modal";

        /// <summary>
        /// Html code.
        /// </summary>
        /// <remarks>&lt;i class="fas fa-lock"&gt;&gt;</remarks>
        public string Icon { get; set; }

        public HtmlString WriteIcon()
        {
            // A blank icon writes nothing; otherwise the markup goes out raw, not encoded.
            if (!string.IsNullOrWhiteSpace(Icon))
            {
                return new HtmlString(Icon);
            }

            return HtmlString.Empty;
        }

        /// <summary>
        /// Optional partial name for the header actions.
        /// </summary>
        public string HeaderActionsPartial { get; set; }
    }
}
