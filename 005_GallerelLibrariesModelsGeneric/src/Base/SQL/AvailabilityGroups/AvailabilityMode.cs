/*
 * Byte-sized commit modes; values 2 and 3 have no member, and ConfigurationOnly is 4.
 */
namespace Gallerel.Libraries.Models.Generic.Base.SQL.AvailabilityGroups;

// https://learn.microsoft.com/en-us/sql/t-sql/database-console-commands/alter-availability-group-transact-sql?view=sql-server-ver16#arguments
public enum AvailabilityMode : byte
    {
   AsynchronousCommit = 0,
   SynchronousCommit = 1,

   ConfigurationOnly = 4
}
