/*
 * Seeding choice as a byte; AUTOMATIC is 0, so it is the default.
 */
namespace Gallerel.Libraries.Models.Generic.Base.SQL.AvailabilityGroups;

public enum SeedingMode : byte
{
    AUTOMATIC = 0,
    MANUAL = 1
}
