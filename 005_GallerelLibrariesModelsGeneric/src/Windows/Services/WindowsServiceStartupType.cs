/*
 * Three startup types; Automatic is 0, so it is the default.
 */
namespace Gallerel.Libraries.Models.Generic.Windows.Services
{
	public enum WindowsServiceStartupType
	{
		Automatic,
		Disabled,
		Manual
	}
}
