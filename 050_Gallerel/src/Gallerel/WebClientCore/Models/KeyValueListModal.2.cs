using Gallerel.Libraries.Model.Log;
using System.Collections.Generic;

namespace Gallerel.WebClientCore.Models
{
    /// <summary>
    /// Settings for a modal dialog that shows a key/value list.
    /// </summary>
    public class KeyValueListModal
    {
        /// <summary>
        /// Modal id.
        /// </summary>
        public string KeyValueListModalId { get; set; }
        /// <summary>
        /// Used with AreaLabelledById, the associated label element provides a name for the modal dialog when it opens.
        /// </summary>
        public string AriaLabelledBy { get; set; }

        public string Title { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// Script run when OK is clicked.
        /// </summary>
        public string OkClick { get; set; }

        public string ApiState { get; set; }
        public string ApiMessage { get; set; }

        public string List { get; set; }
    }
}
