/*
 * Values for the update-all modal: customer, environment, ids, texts, JavaScript manager, the
 * target installation and the close action.
 */
using Gallerel.UpdateClient.Models.Settings;

namespace Gallerel.UpdateClient.Models.Modals
{
	public class UpdateAllModal
	{
		public string CustomerName { get; set; }
		public string Environment { get; set; }
		public string UpdateAllModalId { get; set; }
		public string AriaLabelledBy { get; set; }
		public string Title { get; set; }
		public string Description { get; set; }
		public string JSManager { get; set; }
		public Installation Installation { get; set; }
		public string CloseClick { get; set; }
	}
}
