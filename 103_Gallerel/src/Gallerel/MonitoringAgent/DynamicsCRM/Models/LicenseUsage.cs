namespace Gallerel.MonitoringAgent.DynamicsCRM.Models
{
    /// <summary>
    /// The numbers are the keys of LogFileEventsStaticValues.LicenseEvaluationType.
    /// </summary>
    public enum LicenseEvaluationType
    {
        None = 0,
        Free = 1,
        Used = 2
    }

    /// <summary>
    /// Limits for the licence resource: a maximum of used licences or a minimum of free ones.
    /// </summary>
    public class LicenseUsage
    {
        public LicenseEvaluationType EvaluationType { get; set; }
        public int WarningLimit { get; set; }
        public int ErrorLimit { get; set; }

        public static LicenseUsage GetDefaults()
        {
            return new LicenseUsage { EvaluationType = LicenseEvaluationType.None };
        }
    }
}
