/*
 * One scope name and item index, copied from a repetition index entry.
 */
namespace Gallerel.Libraries.Azure.Models.LogicApps
{
	public class LogicAppOperationRepetition
	{
		public string scopeName { get; set; }
		public int itemIndex { get; set; }
	}
}
