/*
 * Values for a confirmation modal: ids, title, text and the yes and no click actions.
 */
namespace Gallerel.UpdateClient.Models.Modals
{
	public class ConfirmModal
	{
		public string ConfirmModalId { get; set; }
		public string AriaLabelledBy { get; set; }
		public string Title { get; set; }
		public string Text { get; set; }
		public string YesClick { get; set; }
		public string NoClick { get; set; }
	}
}
