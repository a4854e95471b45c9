/*
 * Gives each execution status its number from 1 to 9, so an integer status casts straight to a
 * member; member names stay lowercase.
 */
namespace Gallerel.MonitoringAgent.Database.Models.SSISDB
{
    // https://docs.microsoft.com/en-us/sql/integration-services/system-views/executions-ssisdb-database
    public enum ExecutionStatusCodes
    {
        created = 1,
        running = 2,
        canceled = 3,
        failed = 4,
        pending = 5,
        endedUnexpectedly = 6,
        succeeded = 7,
        stopping = 8,
        completed= 9
    }
}
