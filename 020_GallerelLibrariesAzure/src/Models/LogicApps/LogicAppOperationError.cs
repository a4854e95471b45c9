/*
 * Error code and message copied from an action's error block.
 */
namespace Gallerel.Libraries.Azure.Models.LogicApps
{
	public class LogicAppOperationError
	{
        public string code;
		public string message;
	}
}
