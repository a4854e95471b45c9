/*
 * One entry of BaseConfiguration.ReplaceRules, holding a Pattern, a Group1Value and flags for
 * replacing name or URI.
 */
namespace Gallerel.LogAgent.PickupService.Models.Settings
{
    /// <summary>
    /// ReplaceRule Settings
    /// </summary>
    public class ReplaceRule
    {
        public string Name { get; set; }
        public bool ReplaceName { get; set; }
        public bool ReplaceUri { get; set; }
        public string Pattern { get; set; }
        public string Group1Value { get; set; }
    }
}
