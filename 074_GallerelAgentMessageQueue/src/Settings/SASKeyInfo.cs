/*
 * A Service Bus namespace name paired with its protected SAS connection string.
 */
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.MessageQueue.Settings;

public class SASKeyInfo
{
    public string NamespaceName { get; set; }

    [Protect]
    public string ConnectionString { get; set; }
}
