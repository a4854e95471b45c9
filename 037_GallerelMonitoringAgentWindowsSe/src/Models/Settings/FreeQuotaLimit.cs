/*
 * A configurable quota limit that starts enabled with a duration of 120. All other fields keep
 * their type defaults.
 */
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

public class FreeQuotaLimit : ConfigurableQuotaLimit
{
    public FreeQuotaLimit()
    {
        Enabled = true;
        Duration = 120;
    }
}
