/*
 * Reasons a replica is suspended, numbered implicitly 0 to 8 in listed order; inserting a member
 * shifts every later value.
 */
namespace Gallerel.Libraries.Models.Generic.Base.SQL.AvailabilityGroups;

// https://learn.microsoft.com/en-us/sql/relational-databases/system-compatibility-views/sys-dm-hadr-database-replica-states-transact-sql?view=sql-server-ver16#Suspend_Reason

public enum SuspendedReason : byte
{
    SuspendFromUser,
    SuspendFromPartner,
    SuspendFromRedo,
    SuspendFromCapture,
    SuspendFromApply,
    SuspendFromRestart,
    SuspendFromUndo,
    SuspendFromRevalidation,
    SuspendFromXrfUpdate
}
