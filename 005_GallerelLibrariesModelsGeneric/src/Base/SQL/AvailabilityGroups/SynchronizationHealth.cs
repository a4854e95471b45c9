/*
 * Health levels ordered by value, from 0 not healthy to 2 healthy, so numeric comparison ranks
 * them.
 */
namespace Gallerel.Libraries.Models.Generic.Base.SQL.AvailabilityGroups;

// https://learn.microsoft.com/en-us/sql/t-sql/database-console-commands/alter-availability-group-transact-sql?view=sql-server-ver16#arguments

public enum SynchronizationHealth : byte
{
    NotHealthy = 0,
    PartiallyHealthy = 1,
    Healthy = 2
}
