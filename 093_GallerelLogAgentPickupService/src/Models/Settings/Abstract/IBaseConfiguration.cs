using System.Collections.Generic;

namespace Gallerel.LogAgent.PickupService.Models.Settings.Abstract
{
    /// <summary>
    /// The settings every source type shares (BaseConfiguration), as the settings upgrade and the hosts' counts read them.
    /// </summary>
    public interface IBaseConfiguration
    {
        bool Enabled { get; set; }
        GallerelLogApi LogAPI { get; set; }
        bool UseConfigurationDatabase { get; set; }
        string ConfigurationDatabaseConnectionString { get; set; }
        List<ReplaceRule> ReplaceRules { get; set; }
    }
}
