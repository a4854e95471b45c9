/*
 * Status strings for instances: started and terminated.
 */
namespace Gallerel.Libraries.CloudHub.Model
{
    public class InstanceStatus
    {
        public static string STARTED = "STARTED";
        public static string TERMINATED = "TERMINATED";
    }
}
