/*
 * Status strings for applications: started and undeployed.
 */
namespace Gallerel.Libraries.CloudHub.Model
{
    public class ApplicationStatus
    {
        public static string STARTED = "STARTED";
        public static string UNDEPLOYED = "UNDEPLOYED";
    }
}
