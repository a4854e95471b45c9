/*
 * Holds one blocked request row; its properties match the column aliases that SQL.ListBlockings
 * selects.
 */
namespace Gallerel.Agent.Database.Services.Database;

public class SPIDLock
{
    public int SPID { get; set; }

    public int BlockedBy { get; set; }

    public DateTime StartTime { get; set; }

    public string Status { get; set; }

    public string Command { get; set; }

    public int DatabaseId { get; set; }

    public string DatabaseName { get; set; }

    public int WaitTime { get; set; }

    public string WaitType { get; set; }

    public string LastWaitType { get; set; }
}
