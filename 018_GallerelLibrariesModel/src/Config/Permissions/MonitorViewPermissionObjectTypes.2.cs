/*
 * Declares a class with no members or behavior.
 */
namespace Gallerel.Libraries.Model.Config.Permissions;

public class MonitorViewPermissionObjectTypes
{
}
