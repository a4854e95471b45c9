/*
 * An Active Directory user, identified only by its name.
 */
namespace Gallerel.UpdateClient.Models.Settings
{
	public class ActiveDirectoryUser
	{
		public string Name { get; set; }
	}
}
