/*
 * ReadWrite is ReadOnly plus All, value 3; stored as a byte.
 */
namespace Gallerel.Libraries.Models.Generic.Base.SQL.AvailabilityGroups;

public enum AllowConnection : byte
{
    No = 0,
    ReadOnly = 1,
    All = 2,
    ReadWrite = ReadOnly + All
}
