/*
 * An Active Directory group, identified only by its name.
 */
namespace Gallerel.UpdateClient.Models.Settings
{
	public class ActiveDirectoryGroup
	{
		public string Name { get; set; }
	}
}
