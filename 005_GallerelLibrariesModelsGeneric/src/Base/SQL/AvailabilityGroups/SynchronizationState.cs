/*
 * Synchronization states with fixed byte values 0 to 4, so reordering the lines keeps their
 * numbers.
 */
namespace Gallerel.Libraries.Models.Generic.Base.SQL.AvailabilityGroups;

// https://learn.microsoft.com/en-us/sql/t-sql/database-console-commands/alter-availability-group-transact-sql?view=sql-server-ver16#arguments

public enum SynchronizationState : byte
{
    NotSynchronizing = 0,
    Synchronizing = 1,
    Synchronized = 2,
    Reverting = 3,
    Initializing = 4
}
