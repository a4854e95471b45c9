using Gallerel.WebClientCore.Models.Parts.Base;

namespace Gallerel.WebClientCore.Models.Parts
{
	/// <summary>
	/// Angular manager names and modal id for the raw message editor controls. Empty strings mean
	/// the value was not set.
	/// </summary>
	public class ViewRawMessageEditorControlsPart : BasePart
	{

		/// <summary>
		/// Identifies the events that holds the widget in ViewMessage. Example: EventJSManager="eventMonitor"
		/// </summary>
		public string EventJSManager { get; set; } = string.Empty;

		/// <summary>
		/// Identifies the encoding controller that only JavaScript codes are using. Example: EncodingJSManager="encodingJS"
		/// </summary>
		public string EncodingJSManager { get; set; } = string.Empty;

		/// <summary>
		/// Identifies the Editor settings to use. Example: EditorSettingsJSManager="viewMessageSettings"
		/// </summary>
		public string EditorSettingsJSManager { get; set; } = string.Empty;

		/// <summary>
		/// Identifies the modal id to attach the dropdown menu selector. Example: ModalId="ViewMessage"
		/// </summary>
		public string ModalId { get; set; } = string.Empty;
	}
}
