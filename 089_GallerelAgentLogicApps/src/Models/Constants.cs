/*
 * Date format patterns with seven-digit fractional seconds, one adding a zone suffix.
 */
namespace Gallerel.Agent.LogicApps.Models
{
	public class Constants
	{
		public const string DATEFORMAT = "yyyy-MM-dd HH:mm:ss.fffffff";

		public const string DATEFORMATWITHZONE = "yyyy-MM-ddTHH:mm:ss.fffffff%K";
	}
}
