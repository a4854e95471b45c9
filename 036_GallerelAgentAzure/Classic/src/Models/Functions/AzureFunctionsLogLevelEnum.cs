/*
 * Log severity levels, implicitly numbered from 0 for Trace up to 6 for None.
 */
namespace Gallerel.Agent.Azure.Models.Functions
{
    public enum AzureFunctionsLogLevelEnum
    {
        Trace,
        Debug,
        Information,
        Warning,
        Error,
        Critical,
        None
    }
}
