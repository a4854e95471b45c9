/*
 * Pairs a job identifier with its count of consecutive failed runs.
 */
namespace Gallerel.Agent.Database.Services.Database;

public class JobConsecutiveFails
{
    public Guid JobId { get; set; }

    public int ConsecutiveFails { get; set; }
}
