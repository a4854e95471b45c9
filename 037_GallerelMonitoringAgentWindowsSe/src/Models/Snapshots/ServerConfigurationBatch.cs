/*
 * Groups configured servers with their configuration revision number.
 */
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Snapshots
{
    internal sealed class ServerConfigurationBatch
    {
        internal ServerConfigurationBatch(IEnumerable<WindowsServerEntry> servers, long configurationRevision)
        {
            // A null sequence becomes empty, and ToArray copies it once, so later changes to the
            // source do not reach Servers, though the entries are the same objects.
            this.Servers = (servers ?? Enumerable.Empty<WindowsServerEntry>()).ToArray();
            this.ConfigurationRevision = configurationRevision;
        }

        internal long ConfigurationRevision { get; }

        internal IReadOnlyList<WindowsServerEntry> Servers { get; }
    }
}
