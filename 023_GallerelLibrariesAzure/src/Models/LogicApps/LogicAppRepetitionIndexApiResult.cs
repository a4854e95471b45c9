/*
 * Repetition index entry, mapped one to one into LogicAppOperationRepetition.
 */
namespace Gallerel.Libraries.Azure.Models.LogicApps
{
	public class LogicAppRepetitionIndexApiResult
	{
		public string scopeName { get; set; }
		public int itemIndex { get; set; }
	}
}
