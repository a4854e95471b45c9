/*
 * Root settings section holding the single UseLazyLoading flag.
 */
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.MessageQueue.Settings;

[SettingsSection("UseLazyLoading", Order = 6, RootObject = true)]
public class UseLazyLoadingSettingsModel
{
    public bool UseLazyLoading { get; set; }
}
