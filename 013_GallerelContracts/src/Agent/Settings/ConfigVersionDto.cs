/*
 * Carries a single version string; nothing here checks its format.
 */
namespace Gallerel.Contracts.Agent.Settings
{
    public class ConfigVersionDto
    {
        public string Version { get; set; }
    }
}
