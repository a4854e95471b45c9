/*
 * Bundles fetched API data for display. Each view model takes an already-fetched item and its
 * related data in the constructor and adds only derived values. The Mule 3.x model recomputes flow
 * statistics on each read. The hybrid and CloudHub models carry metrics or log events as given,
 * and the server and flow models wrap one item.
 */
using System.Collections.Generic;
using System.Linq;
using Gallerel.MonitoringAgent.Mule.Models.Data;
using Gallerel.MonitoringAgent.Mule.Models.Data.CloudHubs;
using Gallerel.MonitoringAgent.Mule.Models.Data.Hybrid;
using Gallerel.MonitoringAgent.Mule.Models.Data.Hybrid.Applications;
using Gallerel.MonitoringAgent.Mule.Models.Data.Hybrid.Servers;

namespace Gallerel.MonitoringAgent.Mule.Models.ViewModels
{
    /// <summary>
    /// A Mule 3.x application with its flows and the flows' statistics summed.
    /// </summary>
    public class MuleApplicationDetailsViewModel
    {
        public MuleApplicationDetailsViewModel(MuleApplication application, string serverName, List<MuelFlow> flows)
        {
            Application = application;
            ServerName = serverName;
            Flows = flows;
        }

        public MuleApplication Application { get; set; }

        public string ServerName { get; set; }

        public List<MuelFlow> Flows { get; set; }

        /// <summary>
        /// Recomputed from the current Flows on every read, and an empty list sums to 0. Flows must
        /// not be null, or Sum throws.
        /// </summary>
        public int TotalProcessedEvents => Flows.Sum(f => f.ProcessedEvents);

        public int TotalExecutionErrors => Flows.Sum(f => f.ExecutionErrors);

        public int TotalFatalErrors => Flows.Sum(f => f.FatalErrors);

        public int TotalEventsReceived => Flows.Sum(f => f.TotalEventsReceived);

        /// <summary>
        /// Min and Max throw on an empty sequence, so an empty flow list reports 0. Flows with 5 ms
        /// and 12 ms give 5 and 12.
        /// </summary>
        public int MinProcessingTime => Flows.Count == 0 ? 0 : Flows.Min(f => f.MinProcessingTime);

        public int MaxProcessingTime => Flows.Count == 0 ? 0 : Flows.Max(f => f.MaxProcessingTime);
    }

    /// <summary>
    /// A hybrid application with its flows and, when the monitoring query answered, its metrics.
    /// </summary>
    public class MuleHybridApplicationDetailsViewModel
    {
        public MuleHybridApplicationDetailsViewModel(HybridsApplication application, string serverName, List<HybridsFlow> flows, Metrics metrics)
        {
            Application = application;
            ServerName = serverName;
            Flows = flows;
            // Kept as given, including null, so a view must check it before reading the
            // aggregates.
            Metrics = metrics;
        }

        public HybridsApplication Application { get; set; }

        public string ServerName { get; set; }

        public List<HybridsFlow> Flows { get; set; }

        public Metrics Metrics { get; set; }
    }

    /// <summary>
    /// A CloudHub application with its latest log events.
    /// </summary>
    public class MuleCloudHubApplicationDetailsViewModel
    {
        public MuleCloudHubApplicationDetailsViewModel(CloudHubsApplication application, List<Event> logs)
        {
            Application = application;
            Logs = logs;
        }

        public CloudHubsApplication Application { get; set; }

        public List<Event> Logs { get; set; }

        /// <summary>
        /// Gives null instead of throwing when the application or its Workers block is missing;
        /// Workers.Amount 2 gives 2.
        /// </summary>
        public int? WorkersAmount => Application?.Workers?.Amount;
    }

    public class MuleHybridServerDetailsViewModel
    {
        public MuleHybridServerDetailsViewModel(HybridsServer server)
        {
            Server = server;
        }

        public HybridsServer Server { get; set; }
    }

    public class MuleHybridFlowDetailsViewModel
    {
        /// <summary>
        /// A flow carries no application name, so the caller supplies it alongside the flow.
        /// </summary>
        public MuleHybridFlowDetailsViewModel(HybridsFlow flow, string applicationName)
        {
            Flow = flow;
            ApplicationName = applicationName;
        }

        public HybridsFlow Flow { get; set; }

        public string ApplicationName { get; set; }
    }
}
