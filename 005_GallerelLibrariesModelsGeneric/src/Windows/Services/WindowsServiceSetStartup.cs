/*
 * Startup settings with lowercase text forms, numbered from boot at 0.
 */
namespace Gallerel.Libraries.Models.Generic.Windows.Services
{
	public enum WindowsServiceSetStartup
	{
		boot,
		system,
		auto,
		demand,
		disabled,
		delayed_auto
	}
}
