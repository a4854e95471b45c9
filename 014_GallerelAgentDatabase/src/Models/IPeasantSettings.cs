/*
 * Lets settings types expose a single read-write Enabled switch through one shared interface.
 */
namespace Gallerel.Agent.Database.Models;

public interface IPeasantSettings
{
    bool Enabled { get; set; }
}
