/*
 * A settings contract with a single read-write Enabled flag.
 */
namespace Gallerel.Agent.AzureLogicApps.Models.Settings.Interfaces
{
    public interface IPeasantSettings
    {
        bool Enabled { get; set; }
    }
}
