using Gallerel.WebClientCore.Models.Parts.Base;

namespace Gallerel.WebClientCore.Models.Parts
{
    /// <summary>
    /// Controller and modal id for the raw message editor widget.
    /// </summary>
    public class ViewRawMessageEditorPart : BasePart
    {
        /// <summary>Identifies the controller to be used inside the widget. Example: JSManager="eventMonitor".</summary>
        public string JSManager { get; set; } = string.Empty;

        /// <summary>Identifies the modal id to attach the dropdown menu selector. Example: ModalId="ViewMessage"</summary>
        public string ModalId { get; set; } = string.Empty;

		/// <summary>
		/// Should also resolve the Encoding from the ViewMessage controller. Example: ResolveEncoding="bool"
		/// </summary>
		public bool ResolveEncoding { get; set; }
	}
}
