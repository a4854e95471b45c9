/*
 * Pairs one exclusion filter text with an on/off switch, on by default.
 */
namespace Gallerel.Agent.Azure.Base.Models.Settings
{
    public class ExcludeFilter
    {
        public bool Enabled { get; set; } = true;

        public string Filter { get; set; }
    }
}
