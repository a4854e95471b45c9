/*
 * Enumerates the partial interval kinds and whether a size threshold counts as a percent or as
 * megabytes.
 */
namespace Gallerel.MonitoringAgent.SQL.Models.Settings
{
    public enum PartialIntervalType
    {
        Default = 0,
        Floating = 1,
        FloatingMultipleDays = 2
    }

    public enum SizeEvaluationType
    {
        Percent = 0,
        Megabyte = 1
    }
}
