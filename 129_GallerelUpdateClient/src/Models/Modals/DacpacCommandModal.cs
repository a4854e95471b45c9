/*
 * Values for the dacpac command modal: ids, text, JavaScript manager, sqlpackage and dacpac paths,
 * recovery mode, customer and environment.
 */
namespace Gallerel.UpdateClient.Models.Modals
{
	public class DacpacCommandModal
	{
		public string ModalId { get; set; }
		public string AriaLabelledBy { get; set; }
		public string Title { get; set; }
		public string Text { get; set; }
		public string JSManager { get; set; }
		public string SqlPackagePath { get; set; }
		public string DacpacPath { get; set; }
		public string RecoveryMode { get; set; }
		public string CustomerName { get; set; }
		public string Environment { get; set; }
	}
}
