/*
 * Fixed numeric ids for DataPower monitoring categories, with their display names in a second
 * class that uses the same member names; for example, Cpu is 6 and is shown as "CPU".
 */
using Gallerel.MonitoringAgent.DataPower.Models.Settings;

namespace Gallerel.MonitoringAgent.DataPower.Models
{
    /// <summary>
    /// These are properties, not constants, so they cannot be used as switch case labels.
    /// </summary>
    public static class DataPowerCategories
    {
        public static int DataPower { get { return 1; } }
        public static int Service { get { return 2; } }
        public static int NotificationRule { get { return 3; } }
        public static int Disk { get { return 4; } }
        public static int Memory { get { return 5; } }
        public static int Cpu { get { return 6; } }
    }
    public class DataPowerCategoryName
    {
        public const string DataPower = "DataPower";
        public const string Service = "Service";
        /// <summary>
        /// This display name contains a space, unlike its member name.
        /// </summary>
        public const string NotificationRule = "Notification Rule";
        public const string Disk = "Disk";
        public const string Memory = "Memory";
        public const string Cpu = "CPU";
    }
}
