/*
 * Holds an enable flag that defaults to true and two count limits that default to 0.
 */
namespace Gallerel.Agent.Azure.Settings.Base
{
	public class StorageBaseSettings
	{
		public bool Enabled { get; set; } = true;
		
		public int CountWarningLimit { get; set; } = 0;
		
		public int CountErrorLimit { get; set; } = 0;
	}
}
