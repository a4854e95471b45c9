/*
 * An empty class with only a parameterless constructor, holding no data or behaviour.
 */
namespace Gallerel.Libraries.Model.Config.Permissions
{
    public class MonitorViewPermissionObjectTypes
    {
        public MonitorViewPermissionObjectTypes()
        {

        }
    }
}
