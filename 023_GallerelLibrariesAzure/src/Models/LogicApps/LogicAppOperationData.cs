/*
 * Link description with uri, content version and an integer size.
 */
namespace Gallerel.Libraries.Azure.Models.LogicApps
{
	public class LogicAppOperationData
	{
		public string uri;
		public string contentVersion;
		public int contentSize;
	}
}
