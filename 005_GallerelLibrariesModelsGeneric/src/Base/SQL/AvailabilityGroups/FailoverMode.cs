/*
 * Failover choice stored as a byte; Automatic is the default 0.
 */
namespace Gallerel.Libraries.Models.Generic.Base.SQL.AvailabilityGroups;

public enum FailoverMode : byte
{
    Automatic = 0,
    Manual = 1
}
