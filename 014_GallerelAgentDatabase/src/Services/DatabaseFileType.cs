/*
 * File kinds are stored as a byte numbered 0 to 2, and the default is Rows.
 */
namespace Gallerel.Agent.Database.Services;

public enum DatabaseFileType : byte
{
    Rows = 0,
    Log = 1,
    Filestream = 2
}
