/*
 * Collects network adapter data from four WMI queries that run in parallel, turns it into one
 * usage record per adapter, and renders those records as monitoring resources, threshold statuses,
 * chart series and detail objects for display. On the collection side, CreateNetworkQueryTasks
 * starts the queries, and a NetworkUsageContext carries them, together with the start time, retry
 * count and earlier records, into GetNetworkUsage or GetNetworkUsageWithPreviousState. Those
 * methods wait on the tasks, join each adapter to its IP configuration by interface index and to
 * its byte counters through a PNP entity name, and hand WMI and general failures to
 * HandleNetworkRetry. Upload and download rates come from differences between cumulative byte
 * counters, so a record needs an earlier reading before it has any rate. On the display side,
 * ConvertToResources and NetworkDetails check each record against the group's NetworkUsageLimit,
 * using the samples kept per adapter name in NetworksUsageLastHistory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;


using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;
using Gallerel.Libraries.Models.Generic.Mustache.Fields;
using Gallerel.Libraries.Models.Generic.Metrics.DataSet;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data.Interfaces;
using Gallerel.MonitoringAgent.WindowsServer.Models.Query;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

using ORMi;

using Action = Gallerel.Libraries.Models.Generic.Mustache.Actions.Action;

namespace Gallerel.MonitoringAgent.WindowsServer.Helpers
{
    /// <summary>
    /// Stateless static helper; the logger is its only shared member, and every record it builds or
    /// changes is passed in or returned.
    /// </summary>
    public class NetworkHelper
    {
        /// <summary>
        /// One logger shared by every static method here; all messages, debug ones included, go
        /// under the "NetworkHelper" name.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger("NetworkHelper");

        /// <summary>
        /// Context object holding all network query tasks and configuration for retry operations
        /// </summary>
        public class NetworkUsageContext
        {
            /// <summary>
            /// The adapter query drives all processing, so when it is null the public entry points
            /// return an empty list. The other three tasks are only joined against it.
            /// HandleNetworkRetry replaces all four tasks in place.
            /// </summary>
            public Task<IEnumerable<NetworkAdapter>> NetworksTask { get; set; }
            public Task<IEnumerable<NetworkAdapterConfiguration>> NetworkAdapterConfigurationsTask { get; set; }
            public Task<IEnumerable<NetworkPNPEntity>> NetworkPNPEntitiesTask { get; set; }
            public Task<IEnumerable<NetworkInterface>> NetworkInterfacesTask { get; set; }
            public GroupConfiguration GroupConfig { get; set; }
            /// <summary>
            /// Passed to WorkerItemsHelper.GetTaskTimeoutFromStartTime to get the wait budget for
            /// each task. HandleNetworkRetry leaves it unchanged, so retried waits are still
            /// measured from this time.
            /// </summary>
            public DateTime StartTime { get; set; }
            /// <summary>
            /// Appears in log messages. Each retry attempt increments it before its delay, so the
            /// delay grows with it.
            /// </summary>
            public int RetryCount { get; set; }
            public bool DebugMode { get; set; }
            /// <summary>
            /// Earlier records, matched to adapters by name and MAC address. A matched record is
            /// reused and changed in place, not copied.
            /// </summary>
            public List<NetworkUsage> PreviousNetworkUsage { get; set; }
        }
        /// <summary>
        /// A decimal megabit (10^6 bits). Rates are stored in bytes per second, so the code
        /// multiplies by 8 before dividing: 2,500,000 bytes/s × 8 / 1,000,000 = 20 Mbit/s.
        /// </summary>
        private const double Megabit = 1000000;

        /// <summary>
        /// Maps the 13 standard WMI <c>Win32_NetworkAdapter.NetConnectionStatus</c> codes
        /// to a short, human-readable English label.
        /// </summary>
        public static readonly IReadOnlyDictionary<int, string> OperationalStatusNames =
            new Dictionary<int, string>
            {
                { 0,  "Disconnected"          },
                { 1,  "Connecting"            },
                { 2,  "Connected"             },
                { 3,  "Disconnecting"         },
                { 4,  "Hardware Not Present"  },
                { 5,  "Hardware Disabled"     },
                { 6,  "Hardware Malfunction"  },
                { 7,  "Media Disconnected"    },
                { 8,  "Authenticating"        },
                { 9,  "Authentication Succeeded" },
                { 10, "Authentication Failed" },
                { 11, "Invalid Address"       },
                { 12, "Credentials Required"  },
            };
        /// <summary>
        /// Each call builds a new list of two actions with fixed identifiers. Both actions share
        /// the same defaultFields list instance.
        /// </summary>
        internal static List<Action> GetActions(List<Field> defaultFields)
        {
            return new List<Action>(){
                                new Action() { ActionId= Guid.Parse("B3F6865E-9F44-458F-AE71-C1EE2F3A20F7"),
                                    Name="Network_Details",
                                    DisplayName = "Details",
                                    Description = "Show Network details",
                                    Method = "GET",
                                    Fields = defaultFields },
                                new Action() { ActionId= Guid.Parse("E088292A-C5F6-4926-8C8F-7540B7B5CDE5"),
                                    Name="Edit",
                                    DisplayName = "Edit",
                                    Description = "Edit network Threshold",
                                    Method = "GET",
                                    Fields = defaultFields},
                                };
        }

        /// <summary>
        /// Produces one resource per usage record, in list order. PerformanceHelper.SetGeneralError
        /// runs after the status evaluation, so it always gets the last say on each resource.
        /// </summary>
        internal static IEnumerable<Resource> ConvertToResources(GroupConfiguration group, WindowsServerEntry windowsServer, bool generalError)
        {
            var resources = new List<Resource>();

            foreach (var networkUsage in windowsServer.NetworkUsage)
            {
                // Create the resource
                var resource = CreateNetworkResource(networkUsage, windowsServer);

                // Evaluate network usage and determine status
                EvaluateNetworkResourceStatus(resource, networkUsage, group, windowsServer);

                // Add to collection
                PerformanceHelper.SetGeneralError(generalError, resource);
                resources.Add(resource);
            }

            return resources;
        }

        /// <summary>
        /// Creates a network resource from network usage data
        /// </summary>
        private static Resource CreateNetworkResource(NetworkUsage networkUsage, WindowsServerEntry windowsServer)
        {
            // A null name becomes the empty string. That string is also the key used later to look
            // up the resource's history.
            var name = networkUsage.Name ?? "";

            var description = BuildNetworkDescription(networkUsage);

            return new Resource()
            {
                ApplicationId = windowsServer.ApplicationId,
                CategoryId = WindowsServerCategories.Network,
                Name = name,
                Description = description
            };
        }

        /// <summary>
        /// Builds the description string containing speed and IP configuration
        /// </summary>
        private static string BuildNetworkDescription(NetworkUsage networkUsage)
        {
            var sb = new StringBuilder();
            // Adapter Speed is already in bits per second, so it goes to the converter without the
            // ×8 applied to byte rates elsewhere.
            sb.Append("Speed " + Doubles.ConvertBitsToString(networkUsage.Speed, 1));

            // A null address list prints "IP-address: N/A". An empty list prints no address lines
            // at all, only the speed line.
            if (networkUsage.IPAddresses != null)
            {
                foreach (var address in networkUsage.IPAddresses)
                {
                    sb.Append("\r\n" + address.AddressType + "-address: " + address.Address);
                }
            }
            else
            {
                sb.Append("\r\nIP-address: N/A");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Evaluates network status and sets resource properties based on network state
        /// </summary>
        private static void EvaluateNetworkResourceStatus(Resource resource, NetworkUsage networkUsage, GroupConfiguration group, WindowsServerEntry windowsServer)
        {
            // Check for network errors
            if (networkUsage.HasException)
            {
                // A failed read outranks every other check: the resource becomes Unavailable and
                // no threshold is evaluated.
                resource.StatusCode = ResourceStatusCode.Unavailable;
                resource.LogText = "Cannot retrieve network usage. Exception " + networkUsage.Exception.Message;
                return;
            }

            // Check operational status
            if (networkUsage.OperationalStatus != 2)
            {
                // Any NetConnectionStatus other than 2 ("Connected") is an Error. A code missing
                // from OperationalStatusNames makes the indexer throw KeyNotFoundException.
                resource.StatusCode = ResourceStatusCode.Error;
                resource.LogText = "Network interface is " + OperationalStatusNames[networkUsage.OperationalStatus];
                return;
            }

            // Evaluate usage limits if network is healthy
            EvaluateNetworkUsageLimits(resource, group, windowsServer);
        }

        /// <summary>
        /// Evaluates network usage against configured limits and network history
        /// </summary>
        private static void EvaluateNetworkUsageLimits(Resource resource, GroupConfiguration group, WindowsServerEntry windowsServer)
        {
            // Because of the null-conditional, a null NetworkUsageLimit does not return here. It
            // reaches EvaluateNetworkUsage, which reports Unavailable with the settings message.
            // With None the resource keeps whatever status it was created with.
            if (group.NetworkUsageLimit?.EvaluationType == FreeEvaluationType.None)
            {
                return;
            }

            var networkHistory = new List<IStatistic>();

            // History is keyed by the resource name. A missing key leaves an empty list, and
            // EvaluateNetworkUsage returns OK with empty text for an empty list.
            if (windowsServer.NetworksUsageLastHistory.ContainsKey(resource.Name))
            {
                networkHistory = windowsServer.NetworksUsageLastHistory[resource.Name].GetData();
            }

            resource.StatusCode = EvaluateNetworkUsage(networkHistory, group.NetworkUsageLimit, out var logText);
            resource.LogText = logText;
        }

        /// <summary>
        /// Gets a status for one adapter's samples. Null settings give Unavailable. Samples are cut
        /// to the last Duration seconds, and thresholds apply only when at least one sample
        /// remains. Enabled is not checked here; EvaluateNetworkStatus checks it before calling,
        /// but the resource path through EvaluateNetworkUsageLimits does not.
        /// </summary>
        internal static ResourceStatusCode EvaluateNetworkUsage(List<IStatistic> networkHistory, NetworkUsageQuotaLimit settings, out string logText)
        {
            logText = string.Empty;
            var statusCode = ResourceStatusCode.OK;

            if (settings == null)
            {
                logText = "The settings for the Agent is not correct, ensure that the NetworkUsageLimit is set";
                return ResourceStatusCode.Unavailable;
            }

            // Duration is in seconds and is compared with UtcNow, so LogDateTime values must be
            // UTC. With Duration 300, only samples logged in the last five minutes count.
            var fromTime = DateTime.UtcNow.AddSeconds(-settings.Duration);
            var durationNetworkHistory = FilterNetworkHistoryByDuration(networkHistory, fromTime);

            // Special case: if no historical data, use most recent value
            if (durationNetworkHistory.Count == 0)
            {
                // When no sample is recent enough, the last entry of the full list is used,
                // however old it is. An outdated sample can therefore still raise a status. An
                // empty history leaves the window empty and the result is OK.
                var lastMostRecentHistory = networkHistory.LastOrDefault();
                if (lastMostRecentHistory != null)
                {
                    durationNetworkHistory.Add(lastMostRecentHistory);
                }
            }

            if (durationNetworkHistory.Count > 0)
            {
                statusCode = EvaluateNetworkUsageThresholds(durationNetworkHistory, settings, out logText);
            }

            return statusCode;
        }

        /// <summary>
        /// Filters network history to include only entries within the specified duration
        /// </summary>
        private static List<IStatistic> FilterNetworkHistoryByDuration(List<IStatistic> networkHistory, DateTime fromTime)
        {
            // Keeps the original order and uses a strict comparison, so a sample logged exactly at
            // fromTime is left out.
            var filtered = new List<IStatistic>();

            for (int i = 0; i < networkHistory.Count; i++)
            {
                if (networkHistory[i].LogDateTime > fromTime)
                {
                    filtered.Add(networkHistory[i]);
                }
            }

            return filtered;
        }

        /// <summary>
        /// Evaluates network usage against threshold limits based on evaluation type
        /// </summary>
        private static ResourceStatusCode EvaluateNetworkUsageThresholds(List<IStatistic> durationNetworkHistory, NetworkUsageQuotaLimit settings, out string logText)
        {
            logText = string.Empty;
            var statusCode = ResourceStatusCode.OK;

            // Adapter speed comes from the last sample in the window, and every entry is assumed
            // to be a NetworkUsageStatistic.
            double speed = (durationNetworkHistory[durationNetworkHistory.Count - 1] as NetworkUsageStatistic).Speed;
            // The minimum is used, so a threshold trips only if even the lowest sample in the
            // window exceeds it, meaning usage stayed high for the whole window. Example: download
            // samples of 3, 4 and 5 MB/s give a minimum of 3,000,000 × 8 / 10^6 = 24 Mbit/s. That
            // is above an ErrorLimit of 20, so the result is Error. Upload and download are tested
            // separately, and either one can trip.
            var minDownload = durationNetworkHistory.Min(h => (h as NetworkUsageStatistic).DownloadSpeed);
            var minUpload = durationNetworkHistory.Min(h => (h as NetworkUsageStatistic).UploadSpeed);

            // Any other evaluation type, None included, leaves the status at OK with empty text.
            if (settings.EvaluationType == FreeEvaluationType.Fixed)
            {
                statusCode = EvaluateNetworkUsageFixed(minDownload, minUpload, settings, out logText);
            }
            else if (settings.EvaluationType == FreeEvaluationType.Percent)
            {
                statusCode = EvaluateNetworkUsagePercent(minDownload, minUpload, speed, settings, out logText);
            }

            return statusCode;
        }

        /// <summary>
        /// Evaluates network usage against fixed Mbit/s thresholds
        /// </summary>
        private static ResourceStatusCode EvaluateNetworkUsageFixed(double minDownload, double minUpload, NetworkUsageQuotaLimit settings, out string logText)
        {
            logText = string.Empty;
            var statusCode = ResourceStatusCode.OK;

            // ErrorLimit and WarningLimit are in Mbit/s. Error is checked first so it wins when
            // both are exceeded. For the message, the limit is converted back to bits (limit ×
            // Megabit) so the converter can format it.
            if (minDownload * 8 / Megabit > settings.ErrorLimit || minUpload * 8 / Megabit > settings.ErrorLimit)
            {
                logText = string.Format("Error the network usage has been above the threshold of {0} for more than {1} seconds", Doubles.ConvertBitsToString(settings.ErrorLimit * Megabit, 1), settings.Duration);
                statusCode = ResourceStatusCode.Error;
            }
            else if (minDownload * 8 / Megabit > settings.WarningLimit || minUpload * 8 / Megabit > settings.WarningLimit)
            {
                logText = string.Format("Warning the network usage has been above the threshold of {0} for more than {1} seconds", Doubles.ConvertBitsToString(settings.WarningLimit * Megabit, 1), settings.Duration);
                statusCode = ResourceStatusCode.Warning;
            }

            return statusCode;
        }

        /// <summary>
        /// Evaluates network usage against percentage-based thresholds
        /// </summary>
        private static ResourceStatusCode EvaluateNetworkUsagePercent(double minDownload, double minUpload, double speed, NetworkUsageQuotaLimit settings, out string logText)
        {
            logText = string.Empty;
            var statusCode = ResourceStatusCode.OK;

            // Percent of link speed: bytes × 8 gives bits per second, and that is divided by
            // adapter bits per second. Example: 6,250,000 B/s × 8 = 50,000,000 over a 100,000,000
            // link is 50 %, which is Warning with WarningQuota 40 and ErrorQuota 80. A speed of 0
            // gives Infinity (Error) or, with zero usage, NaN (compares false, so OK).
            double minDownloadPercent = GetNetworkProcent(minDownload * 8, speed);
            double minUploadPercent = GetNetworkProcent(minUpload * 8, speed);

            if (minDownloadPercent > settings.ErrorQuota || minUploadPercent > settings.ErrorQuota)
            {
                logText = string.Format("Error the network usage has been above the threshold of {0} % for more than {1} seconds", settings.ErrorQuota, settings.Duration);
                statusCode = ResourceStatusCode.Error;
            }
            else if (minDownloadPercent > settings.WarningQuota || minUploadPercent > settings.WarningQuota)
            {
                logText = string.Format("Warning the network usage has been above the threshold of {0} % for more than {1} seconds", settings.WarningQuota, settings.Duration);
                statusCode = ResourceStatusCode.Warning;
            }

            return statusCode;
        }

        /// <summary>
        /// One chart point per history entry, in history order, in Mbit/s rounded to two decimals.
        /// NaN or negative rates become NaN gaps instead of being dropped, so the points stay
        /// aligned with the other series. The hard cast throws InvalidCastException for an entry of
        /// another statistic type.
        /// </summary>
        internal static LineDoubleDataSet ConvertUploadToLineDoubleDataSet(ref ExtendedServiceSettings _settings, List<IStatistic> history, string name)
        {
            var dataset = new LineDoubleDataSet()
            {
                label = "U: " + name + " ",
                data = new List<double>()
            };

            for (int i = 0; i < history.Count; i++)
            {
                var entry = (NetworkUsageStatistic)history[i];

                if (!double.IsNaN(entry.UploadSpeed) && entry.UploadSpeed >= 0)
                {
                    // Example: 125,000 B/s × 8 / 10^6 = 1 Mbit/s.
                    dataset.data.Add(Math.Round((entry.UploadSpeed * 8 / Megabit), 2));
                }
                else
                {
                    dataset.data.Add(double.NaN);
                }
            }

            return dataset;
        }

        /// <summary>
        /// Mirrors the upload series point for point. The label prefix differs, and only the upload
        /// label ends with a trailing space.
        /// </summary>
        internal static LineDoubleDataSet ConvertDownloadToLineDoubleDataSet(ref ExtendedServiceSettings _settings, List<IStatistic> history, string name)
        {
            var dataset = new LineDoubleDataSet()
            {
                label = "D: " + name,
                data = new List<double>()
            };

            for (int i = 0; i < history.Count; i++)
            {
                var entry = (NetworkUsageStatistic)history[i];

                if (!double.IsNaN(entry.DownloadSpeed) && entry.DownloadSpeed >= 0)
                {
                    dataset.data.Add(Math.Round((entry.DownloadSpeed * 8 / Megabit), 2));
                }
                else
                {
                    dataset.data.Add(double.NaN);
                }
            }

            return dataset;
        }

        /// <summary>
        /// Takes the first record whose name matches by the one-argument Compare;
        /// FindMatchingPreviousNetworkUsage uses the two-argument form. A null list or no match
        /// throws InvalidOperationException and asks the caller to retry later.
        /// </summary>
        internal static IEnumerable<Item> NetworkDetails(string resourceName, GroupConfiguration group, WindowsServerEntry windowsServer)
        {
            NetworkUsage network = null;

            if (windowsServer.NetworkUsage != null)
            {
                for (int i = 0; i < windowsServer.NetworkUsage.Count; i++)
                {
                    if (windowsServer.NetworkUsage[i].Name.Compare(resourceName))
                    {
                        network = windowsServer.NetworkUsage[i];
                        break;
                    }
                }
            }

            if (network != null)
            {
                return GetNetworkDetails(network, group, windowsServer);
            }
            else
            {
                throw new InvalidOperationException("The network: '" + resourceName + "' on server: '" + windowsServer.Name + "' has no data; this may be due to a recent restart, please retry the operation in a minute!");
            }
        }
        /// <summary>
        /// Builds the single detail item for one adapter. The history list is read once and shared
        /// by the status evaluation, the recent-samples table and the metrics, so all three
        /// describe the same samples.
        /// </summary>
        private static IEnumerable<Item> GetNetworkDetails(NetworkUsage network, GroupConfiguration group, WindowsServerEntry windowsServer)
        {
            List<Item> items = new List<Item>();

            // Build network details object
            var networkDetailsObject = BuildNetworkDetailsObject(network);

            // Get network history for charting
            List<IStatistic> history = GetNetworkHistory(windowsServer, network.Name);

            // Evaluate network status and build summary
            var evaluation = EvaluateNetworkStatus(network, history, group.NetworkUsageLimit);
            // Maps the evaluated status to the icon, colour class and text shown next to the
            // summary.
            var statusDisplay = GetNetworkStatusDisplay(evaluation.Status);
            // Needs the evaluation first, because the summary shows its log text and last-occurred
            // time.
            var summary = BuildNetworkSummary(network, evaluation, statusDisplay);

            // Build history and metrics
            var networkHistory = BuildNetworkHistory(history);
            var networkMetrics = BuildNetworkMetrics(history);

            // Build general, adapter, and settings objects
            var networkGeneralObject = BuildNetworkGeneralObject(network);
            var networkAdapterObject = BuildNetworkAdapterObject(network);
            var networkSettingsObject = BuildNetworkSettingsObject(group.NetworkUsageLimit);

            // Create the final item
            items.Add(new Item()
            {
                Data = new
                {
                    Name = network.Name,
                    ServerName = windowsServer.Name,
                    HostName = windowsServer.HostName ?? windowsServer.Name,
                    ServerDescription = windowsServer.Description,
                    ServerUniqueIdentifier = windowsServer.Name,
                    ServerAddress = windowsServer.Address,
                    Category = "Network",
                    GroupName = group.Name,
                    GroupDescription = group.Description,
                    Summary = summary,
                    HasHistory = networkHistory.Count > 0,
                    History = networkHistory,
                    HistoryCount = networkHistory.Count,
                    HasMetrics = networkMetrics != null,
                    Metrics = networkMetrics,
                    General = networkGeneralObject,
                    NetworkDetails = networkDetailsObject,
                    Adapter = networkAdapterObject,
                    Settings = networkSettingsObject,
                    IsNetwork = true
                }
            });

            // Always holds exactly one item. GetCurrentForSettings reads only the first element.
            return items;
        }

        /// <summary>
        /// Builds the network details object with MAC address and IP information
        /// </summary>
        private static object BuildNetworkDetailsObject(NetworkUsage network)
        {
            // Each list is empty, never null, when the source list is null, so templates can
            // always iterate them.
            var ipAddresses = BuildIPAddressList(network.IPAddresses);
            var defaultGateways = BuildDefaultIPGatewaysList(network.DefaultIPGateways);
            var ipSubnets = BuildIPSubnetsList(network.IPSubnets);

            return new
            {
                MACAddress = network.MACAddress,
                IPAddresses = ipAddresses,
                DefaultIPGateways = defaultGateways,
                IPSubnets = ipSubnets
            };
        }

        /// <summary>
        /// Builds the IP address list for network details
        /// </summary>
        private static List<object> BuildIPAddressList(List<global::Gallerel.MonitoringAgent.WindowsServer.Models.Data.IPAddress> ipAddresses)
        {
            var list = new List<object>();

            if (ipAddresses != null)
            {
                foreach (var address in ipAddresses)
                {
                    list.Add(new
                    {
                        Address = address.Address,
                        AddressType = address.AddressType
                    });
                }
            }

            return list;
        }

        /// <summary>
        /// Builds the default IP gateways list for network details
        /// </summary>
        private static List<object> BuildDefaultIPGatewaysList(List<IPValuePlaceHolder> defaultIPGateways)
        {
            var list = new List<object>();

            if (defaultIPGateways != null)
            {
                foreach (var gateway in defaultIPGateways)
                {
                    list.Add(new
                    {
                        Val = gateway.Value
                    });
                }
            }

            return list;
        }

        /// <summary>
        /// Builds the IP subnets list for network details
        /// </summary>
        private static List<object> BuildIPSubnetsList(List<IPValuePlaceHolder> ipSubnets)
        {
            var list = new List<object>();

            if (ipSubnets != null)
            {
                foreach (var subnet in ipSubnets)
                {
                    list.Add(new
                    {
                        Val = subnet.Value
                    });
                }
            }

            return list;
        }

        /// <summary>
        /// Gets network history data for charting purposes
        /// </summary>
        private static List<IStatistic> GetNetworkHistory(WindowsServerEntry windowsServer, string networkName)
        {
            // A null dictionary or a missing name gives an empty list. That later yields
            // HasHistory false and null metrics.
            List<IStatistic> history = new List<IStatistic>();
            if (windowsServer.NetworksUsageLastHistory != null && windowsServer.NetworksUsageLastHistory.ContainsKey(networkName))
            {
                history = windowsServer.NetworksUsageLastHistory[networkName].GetData();
            }
            return history;
        }

        /// <summary>
        /// Builds the general network information object
        /// </summary>
        private static object BuildNetworkGeneralObject(NetworkUsage network)
        {
            // Indexes OperationalStatusNames directly, so an unknown status code throws here as
            // well.
            var status = OperationalStatusNames[network.OperationalStatus];
            var speed = Doubles.ConvertBitsToString(network.Speed, 1);

            return new
            {
                Status = status,
                Speed = speed,
                BytesReceived = network.BytesReceived,
                BytesSent = network.BytesSent
            };
        }

        /// <summary>
        /// Builds the network adapter object
        /// </summary>
        private static object BuildNetworkAdapterObject(NetworkUsage network)
        {
            return new
            {
                AdapterType = network.AdapterType,
                ProductName = network.ProductName,
                ServiceName = network.ServiceName
            };
        }

        /// <summary>
        /// Builds the network threshold settings object for display.
        /// </summary>
        private static object BuildNetworkSettingsObject(NetworkUsageQuotaLimit usageLimit)
        {
            // Precomputes labels, icon classes and boolean flags for each evaluation type, so the
            // display template can branch on plain values instead of comparing enum values.
            return new
            {
                Enabled = usageLimit.Enabled,
                EnabledLabel = usageLimit.Enabled ? "Enabled" : "Disabled",
                EnabledIconClass = usageLimit.Enabled ? "fal fa-toggle-on text-success" : "fal fa-toggle-off text-muted",
                EvaluationType = usageLimit.EvaluationType,
                EvaluationTypeLabel = GetEvaluationTypeLabel(usageLimit.EvaluationType),
                EvaluationIcon = GetEvaluationIcon(usageLimit.EvaluationType),
                IsFixedEvaluationType = usageLimit.EvaluationType == FreeEvaluationType.Fixed,
                IsPercentEvaluationType = usageLimit.EvaluationType == FreeEvaluationType.Percent,
                IsNoneEvaluationType = usageLimit.EvaluationType == FreeEvaluationType.None,
                WarningLimit = usageLimit.WarningLimit,
                WarningLimitDisplay = GetLimitDisplay(usageLimit.EvaluationType, usageLimit.WarningLimit),
                ErrorLimit = usageLimit.ErrorLimit,
                ErrorLimitDisplay = GetLimitDisplay(usageLimit.EvaluationType, usageLimit.ErrorLimit),
                WarningQuota = usageLimit.WarningQuota,
                WarningQuotaDisplay = $"{usageLimit.WarningQuota} %",
                ErrorQuota = usageLimit.ErrorQuota,
                ErrorQuotaDisplay = $"{usageLimit.ErrorQuota} %",
                Duration = usageLimit.Duration,
                Description = usageLimit.Description,
                HasDescription = !string.IsNullOrWhiteSpace(usageLimit.Description)
            };
        }

        /// <summary>
        /// Gets the evaluation type label
        /// </summary>
        private static string GetEvaluationTypeLabel(FreeEvaluationType evaluationType)
        {
            // Any value other than these three falls back to the enum's own name.
            return evaluationType switch
            {
                FreeEvaluationType.None => "None",
                FreeEvaluationType.Fixed => "Fixed",
                FreeEvaluationType.Percent => "Percent",
                _ => evaluationType.ToString()
            };
        }

        /// <summary>
        /// Gets the evaluation icon class
        /// </summary>
        private static string GetEvaluationIcon(FreeEvaluationType evaluationType)
        {
            // None and any unlisted value share the ban icon.
            return evaluationType switch
            {
                FreeEvaluationType.Fixed => "far fa-tachometer",
                FreeEvaluationType.Percent => "far fa-percentage",
                _ => "far fa-ban"
            };
        }

        /// <summary>
        /// Gets the display string for a limit based on evaluation type
        /// </summary>
        private static string GetLimitDisplay(FreeEvaluationType evaluationType, double limit)
        {
            // Only Fixed limits get a unit: 50 shows as "50 Mbit/s". Other types show the bare
            // number.
            return evaluationType == FreeEvaluationType.Fixed ? $"{limit} Mbit/s" : $"{limit}";
        }

        /// <summary>
        /// Returns one entry per adapter, each with a 1-based index and that adapter's detail data.
        /// count equals the number of entries added. A null input gives an empty list with count 0.
        /// </summary>
        internal static List<object> GetCurrentForSettings(List<NetworkUsage> networkUsage, GroupConfiguration group, WindowsServerEntry windowsServer, out int count)
        {
            int index = 0;
            count = 0;
            if (networkUsage != null)
            {
                var networkSetting = new List<object>();
                foreach (var network in networkUsage)
                {
                    // Incremented before details are built, so numbering starts at 1 and follows
                    // input order.
                    index++;
                    var networkDetailsItems = GetNetworkDetails(network, group, windowsServer);

                    var networkDetails = new List<Item>();

                    foreach (var displayItem in networkDetailsItems)
                    {
                        networkDetails.Add(displayItem);
                    }

                    // Because GetNetworkDetails always returns one item, every adapter contributes
                    // an entry.
                    if (networkDetails != null && networkDetails.Count > 0)
                    {
                        object data = networkDetails[0].Data;

                        networkSetting.Add(new
                        {
                            index,
                            data
                        });
                    }
                }

                count = networkSetting.Count;
                return networkSetting;
            }
            else
            {
                return new List<object>();
            }

        }

        /// <summary>
        /// Checks in priority order: a failed read gives Unavailable, any status other than
        /// Connected gives Error, and only then are limits checked, and only when settings exist,
        /// are Enabled and are not None. The last-occurred time is taken from the newest sample
        /// whatever the status.
        /// </summary>
        private static (ResourceStatusCode Status, string LogText, string LastOccured) EvaluateNetworkStatus(NetworkUsage network, List<IStatistic> history, NetworkUsageQuotaLimit settings)
        {
            ResourceStatusCode statusCode = ResourceStatusCode.OK;
            string logText = string.Empty;
            string lastOccured = string.Empty;

            // Check for network errors first
            if (network.HasException)
            {
                statusCode = ResourceStatusCode.Unavailable;
                // Unlike the resource path, this path tolerates a null Exception and just appends
                // nothing.
                logText = "Cannot retrieve network usage. Exception: " + network.Exception?.Message;
            }
            // Check operational status
            else if (network.OperationalStatus != 2)
            {
                statusCode = ResourceStatusCode.Error;
                logText = "Network interface is " + OperationalStatusNames[network.OperationalStatus];
            }
            // Check usage limits if settings are configured
            else if (settings != null && settings.Enabled && settings.EvaluationType != FreeEvaluationType.None)
            {
                statusCode = EvaluateNetworkUsage(history, settings, out logText);
            }

            // Get last occurred time from history
            if (history != null && history.Count > 0)
            {
                // Ordering by time, not taking the list's last entry, gives the newest sample even
                // if the list is unordered.
                var lastEntry = history.OrderByDescending(h => h.LogDateTime).FirstOrDefault();
                if (lastEntry != null)
                {
                    // Local time with invariant culture, so the format does not change with the
                    // machine's regional settings.
                    lastOccured = lastEntry.LogDateTime.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                }
            }

            return (statusCode, logText, lastOccured);
        }

        /// <summary>
        /// Each known status gets its own icon, colour and text. Any other value shows the enum
        /// name with a question icon.
        /// </summary>
        private static (string StatusIcon, string StatusIconColor, string StatusText) GetNetworkStatusDisplay(ResourceStatusCode status)
        {
            switch (status)
            {
                case ResourceStatusCode.OK:
                    return ("far fa-check-circle", "text-success", "OK");
                case ResourceStatusCode.Warning:
                    return ("far fa-exclamation-triangle", "text-warning", "Warning");
                case ResourceStatusCode.Error:
                    return ("far fa-times-circle", "text-danger", "Error");
                case ResourceStatusCode.Unavailable:
                    return ("far fa-ban", "text-muted", "Unavailable");
                default:
                    return ("far fa-question-circle", "text-muted", status.ToString());
            }
        }

        private static object BuildNetworkSummary(NetworkUsage network, (ResourceStatusCode Status, string LogText, string LastOccured) evaluation, (string StatusIcon, string StatusIconColor, string StatusText) statusDisplay)
        {
            // Without data (a null record or a failed read), status and speed show "Not available"
            // and rates show "N/A". NaN rates also show "N/A".
            var hasNetworkData = network != null && !network.HasException;
            var operationalStatus = hasNetworkData ? OperationalStatusNames[network.OperationalStatus] : "Not available";
            var speed = hasNetworkData ? Doubles.ConvertBitsToString(network.Speed, 1) : "Not available";
            // Rates are stored in bytes per second, so they are multiplied by 8 before formatting
            // as bits.
            var uploadSpeed = hasNetworkData && !double.IsNaN(network.UploadSpeed) ? Doubles.ConvertBitsToString(network.UploadSpeed * 8, 1) : "N/A";
            var downloadSpeed = hasNetworkData && !double.IsNaN(network.DownloadSpeed) ? Doubles.ConvertBitsToString(network.DownloadSpeed * 8, 1) : "N/A";

            return new
            {
                OperationalStatus = operationalStatus,
                Speed = speed,
                UploadSpeed = uploadSpeed,
                DownloadSpeed = downloadSpeed,
                HasLogText = !string.IsNullOrWhiteSpace(evaluation.LogText),
                LogText = evaluation.LogText,
                HasLastOccured = !string.IsNullOrWhiteSpace(evaluation.LastOccured),
                LastOccured = evaluation.LastOccured,
                HasException = network?.HasException ?? false,
                ExceptionMessage = network?.Exception?.Message,
                StatusIcon = statusDisplay.StatusIcon,
                StatusIconColor = statusDisplay.StatusIconColor,
                StatusText = statusDisplay.StatusText
            };
        }

        /// <summary>
        /// Newest 20 samples first. Entries that are not NetworkUsageStatistic are skipped, so
        /// fewer than 20 rows can appear even when more samples exist.
        /// </summary>
        private static List<object> BuildNetworkHistory(IEnumerable<IStatistic> history)
        {
            var historyList = new List<object>();
            if (history == null)
            {
                return historyList;
            }

            // Show recent data points limited to 20 for display
            foreach (var item in history.OrderByDescending(h => h.LogDateTime).Take(20))
            {
                if (item is NetworkUsageStatistic networkStat)
                {
                    var logDateTime = networkStat.LogDateTime.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    // Negative rates, which come from a counter that went down between readings,
                    // show as "N/A" just like NaN.
                    var uploadSpeedDisplay = double.IsNaN(networkStat.UploadSpeed) || networkStat.UploadSpeed < 0 ? "N/A" : Doubles.ConvertBitsToString(networkStat.UploadSpeed * 8, 1);
                    var downloadSpeedDisplay = double.IsNaN(networkStat.DownloadSpeed) || networkStat.DownloadSpeed < 0 ? "N/A" : Doubles.ConvertBitsToString(networkStat.DownloadSpeed * 8, 1);
                    // A speed of zero or less shows as "N/A".
                    var speedDisplay = networkStat.Speed > 0 ? Doubles.ConvertBitsToString(networkStat.Speed, 1) : "N/A";

                    historyList.Add(new
                    {
                        LogDateTime = logDateTime,
                        UploadSpeed = uploadSpeedDisplay,
                        DownloadSpeed = downloadSpeedDisplay,
                        Speed = speedDisplay
                    });
                }
            }
            return historyList;
        }

        /// <summary>
        /// Summarises only samples where both rates are valid numbers of zero or more. Returns null
        /// when there is no history or no such sample, which the detail item exposes as HasMetrics
        /// false.
        /// </summary>
        private static object BuildNetworkMetrics(IEnumerable<IStatistic> history)
        {
            if (history == null)
            {
                return null;
            }

            // Filter for valid network statistics with non-negative speed values for both upload and download and order by time (newest first)
            var validStats = history.OfType<NetworkUsageStatistic>()
                                  .Where(s => !double.IsNaN(s.UploadSpeed) && s.UploadSpeed >= 0 &&
                                             !double.IsNaN(s.DownloadSpeed) && s.DownloadSpeed >= 0)
                                  .OrderByDescending(s => s.LogDateTime)
                                  .ToList();
            if (validStats.Count == 0)
            {
                return null;
            }

            // Calculate statistics for upload speed
            var uploadAvg = validStats.Average(s => s.UploadSpeed);
            var uploadMax = validStats.Max(s => s.UploadSpeed);
            var uploadMin = validStats.Min(s => s.UploadSpeed);

            // Calculate statistics for download speed
            var downloadAvg = validStats.Average(s => s.DownloadSpeed);
            var downloadMax = validStats.Max(s => s.DownloadSpeed);
            var downloadMin = validStats.Min(s => s.DownloadSpeed);

            // Find time range
            var latest = validStats.First();
            var oldest = validStats.Last();
            var window = latest.LogDateTime - oldest.LogDateTime;

            return new
            {
                UploadSpeedAvg = Doubles.ConvertBitsToString(uploadAvg * 8, 1),
                UploadSpeedMax = Doubles.ConvertBitsToString(uploadMax * 8, 1),
                UploadSpeedMin = Doubles.ConvertBitsToString(uploadMin * 8, 1),
                DownloadSpeedAvg = Doubles.ConvertBitsToString(downloadAvg * 8, 1),
                DownloadSpeedMax = Doubles.ConvertBitsToString(downloadMax * 8, 1),
                DownloadSpeedMin = Doubles.ConvertBitsToString(downloadMin * 8, 1),
                SampleCount = validStats.Count,
                HasHistory = validStats.Count > 1 && window > TimeSpan.Zero,
                HistoryWindow = FormatSampleWindow(window, validStats.Count),
                FirstMeasurement = oldest.LogDateTime.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture),
                LatestMeasurement = latest.LogDateTime.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)
            };
        }

        /// <summary>
        /// Chooses the largest unit that reaches 1. Examples: 45 s gives "45 seconds", 90 s gives
        /// "1.5 minutes", 36 h gives "1.5 days". One sample, or no elapsed time, gives "Single
        /// sample".
        /// </summary>
        private static string FormatSampleWindow(TimeSpan window, int sampleCount)
        {
            if (sampleCount <= 1 || window <= TimeSpan.Zero)
            {
                return "Single sample";
            }

            if (window.TotalDays >= 1)
            {
                return $"{Math.Round(window.TotalDays, 2)} days";
            }

            if (window.TotalHours >= 1)
            {
                return $"{Math.Round(window.TotalHours, 2)} hours";
            }

            if (window.TotalMinutes >= 1)
            {
                return $"{Math.Round(window.TotalMinutes, 1)} minutes";
            }

            return $"{Math.Round(window.TotalSeconds, 0)} seconds";
        }
        /// <summary>
        /// Sends failures by type. Timeouts and access denials return an error record without
        /// retrying. An AggregateException wrapping a ManagementException, and any other exception,
        /// go to HandleNetworkRetry. An AggregateException with any other inner exception falls
        /// through to the general handler, so it is retried too.
        /// </summary>
        public static List<NetworkUsage> GetNetworkUsage(WMIHelper wmiRootCimV2Helper, NetworkUsageContext context)
        {
            var networkUsages = new List<NetworkUsage>();

            // Validate that the main network task was created
            if (context.NetworksTask == null)
            {
                // No adapter task means nothing to wait on. The result is an empty list, not an
                // error record.
                return networkUsages;
            }

            try
            {
                return ProcessNetworkUsageInternal(context);
            }
            catch (TimeoutException ex)
            {
                log.Error($"Timeout Error. Cannot retrieve network usage for server: {context.GroupConfig.Name} for the {context.RetryCount} time.", ex);
                // The error record carries the exception, so ConvertToResources shows it as one
                // Unavailable resource.
                return OnNetworkTaskFailsCreateResponse(ex);
            }
            catch (AggregateException ex) when (ex.InnerException is System.Management.ManagementException)
            {
                // Handle WMI-specific exceptions with retry logic
                log.Error($"WMI exception while getting network usage for server: {context.GroupConfig.Name} for the {context.RetryCount} time.", ex.InnerException);

                // Attempt retry for WMI issues
                return HandleNetworkRetry(wmiRootCimV2Helper, context, ex.InnerException);
            }
            catch (System.UnauthorizedAccessException ex)
            {
                log.Error($"Access denied while getting network usage for server: {context.GroupConfig.Name}", ex);
                return OnNetworkTaskFailsCreateResponse(ex);
            }
            catch (Exception ex)
            {
                log.Error($"Cannot retrieve network usage for server: {context.GroupConfig.Name} for the {context.RetryCount} time.", ex);

                // Attempt retry for general exceptions
                return HandleNetworkRetry(wmiRootCimV2Helper, context, ex);
            }
        }

        /// <summary>
        /// Internal method to process network usage, can throw exceptions that will be caught and retried
        /// </summary>
        private static List<NetworkUsage> ProcessNetworkUsageInternal(NetworkUsageContext context)
        {
            // Waits for the adapter query, then for the three secondary queries, and builds one
            // record per adapter without reusing any earlier record.
            var networkUsages = new List<NetworkUsage>();

            // Wait for main query with timeout calculation
            var timeout = Helpers.WorkerItemsHelper.GetTaskTimeoutFromStartTime(context.StartTime, out var message, out var elapsedMilliseconds);

            // Wait returns false when the budget runs out. For a faulted task it throws an
            // AggregateException, which the entry methods sort by its inner exception.
            if (!context.NetworksTask.Wait(timeout))
            {
                var logMessage = $"Timeout Error. Cannot retrieve network usage for server: {context.GroupConfig.Name}. {message}, elapsed time in 'ms' is {elapsedMilliseconds}";
                log.Error(logMessage);
                throw new TimeoutException(message);
            }

            // Wait for dependent queries with reasonable timeouts
            WaitForNetworkTasks(context.NetworkAdapterConfigurationsTask, context.NetworkPNPEntitiesTask, context.NetworkInterfacesTask, context.GroupConfig.Name, timeout);

            // Rethrows the task's AggregateException, so a WMI failure reaches the handler that
            // filters for a ManagementException.
            if (context.NetworksTask.Exception != null)
            {
                var errorMsg = "Cannot retrieve network usage for server: " + context.GroupConfig.Name + ".";
                log.Error(errorMsg);
                throw context.NetworksTask.Exception;
            }

            LogDebug("For each NetworkAdapter", context.DebugMode);

            // Process network adapters
            foreach (var networkAdapter in context.NetworksTask.Result)
            {
                // Every adapter yields a record, even when no configuration or counter entry
                // matches it.
                var nu = ProcessNetworkAdapter(networkAdapter, context.NetworkAdapterConfigurationsTask, context.NetworkPNPEntitiesTask, context.NetworkInterfacesTask);
                networkUsages.Add(nu);
            }

            return networkUsages;
        }

        /// <summary>
        /// Gets network usage with speed calculations using previous state
        /// </summary>
        public static List<NetworkUsage> GetNetworkUsageWithPreviousState(WMIHelper wmiRootCimV2Helper, NetworkUsageContext context)
        {
            // Handles failures exactly as GetNetworkUsage does. The only difference is that
            // adapters are matched to earlier records so that rates can be computed.
            var networkUsages = new List<NetworkUsage>();

            // Validate that the main network task was created
            if (context.NetworksTask == null)
            {
                return networkUsages;
            }

            try
            {
                return ProcessNetworkUsageWithPreviousStateInternal(context);
            }
            catch (TimeoutException ex)
            {
                log.Error($"Timeout Error. Cannot retrieve network usage for server: {context.GroupConfig.Name} for the {context.RetryCount} time.", ex);
                return OnNetworkTaskFailsCreateResponse(ex);
            }
            catch (AggregateException ex) when (ex.InnerException is System.Management.ManagementException)
            {
                // Handle WMI-specific exceptions with retry logic
                log.Error($"WMI exception while getting network usage for server: {context.GroupConfig.Name} for the {context.RetryCount} time.", ex.InnerException);

                // Attempt retry for WMI issues
                return HandleNetworkRetry(wmiRootCimV2Helper, context, ex.InnerException);
            }
            catch (System.UnauthorizedAccessException ex)
            {
                log.Error($"Access denied while getting network usage for server: {context.GroupConfig.Name}", ex);
                return OnNetworkTaskFailsCreateResponse(ex);
            }
            catch (Exception ex)
            {
                log.Error($"Cannot retrieve network usage for server: {context.GroupConfig.Name} for the {context.RetryCount} time.", ex);

                // Attempt retry for general exceptions
                return HandleNetworkRetry(wmiRootCimV2Helper, context, ex);
            }
        }

        /// <summary>
        /// Internal method to process network usage with previous state, can throw exceptions that will be caught and retried
        /// </summary>
        private static List<NetworkUsage> ProcessNetworkUsageWithPreviousStateInternal(NetworkUsageContext context)
        {
            var networkUsages = new List<NetworkUsage>();

            // Wait for main query with timeout calculation
            var timeout = Helpers.WorkerItemsHelper.GetTaskTimeoutFromStartTime(context.StartTime, out var message, out var elapsedMilliseconds);

            if (!context.NetworksTask.Wait(timeout))
            {
                var logMessage = $"Timeout Error. Cannot retrieve network usage for server: {context.GroupConfig.Name}. {message}, elapsed time in 'ms' is {elapsedMilliseconds}";
                log.Error(logMessage);
                throw new TimeoutException(message);
            }

            // Wait for dependent queries with reasonable timeouts
            WaitForNetworkTasks(context.NetworkAdapterConfigurationsTask, context.NetworkPNPEntitiesTask, context.NetworkInterfacesTask, context.GroupConfig.Name, timeout);

            if (context.NetworksTask.Exception != null)
            {
                var errorMsg = "Cannot retrieve network usage for server: " + context.GroupConfig.Name + ".";
                log.Error(errorMsg);
                throw context.NetworksTask.Exception;
            }

            LogDebug("Processing network adapters - calculating speed metrics using previous state for delta calculations (bytes sent/received differences)", context.DebugMode);

            // Process network adapters with previous state for speed calculation
            foreach (var networkAdapter in context.NetworksTask.Result)
            {
                // When an adapter matches an earlier record, that object itself is changed and
                // returned, so the new list shares instances with PreviousNetworkUsage.
                var previousState = FindMatchingPreviousNetworkUsage(context.PreviousNetworkUsage, networkAdapter);
                var nu = ProcessNetworkAdapterWithPreviousState(networkAdapter, context.NetworkAdapterConfigurationsTask, context.NetworkPNPEntitiesTask, context.NetworkInterfacesTask, previousState);
                networkUsages.Add(nu);
            }

            return networkUsages;
        }

        /// <summary>
        /// Finds the matching previous network usage entry for a given network adapter
        /// </summary>
        private static NetworkUsage FindMatchingPreviousNetworkUsage(List<NetworkUsage> previousNetworkUsage, NetworkAdapter networkAdapter)
        {
            // With no earlier records, every adapter gets a fresh record and so has no rate on
            // this pass.
            if (previousNetworkUsage == null || previousNetworkUsage.Count == 0)
            {
                return null;
            }

            // Find previous usage with same name and MAC address
            foreach (var prev in previousNetworkUsage)
            {
                // Name by the two-argument Compare, MAC by exact string equality, and the first
                // match wins. An adapter whose MAC changed gets a fresh record.
                if ((prev.Name.Compare(networkAdapter.Name, true)) &&
                    (prev.MACAddress == networkAdapter.MACAddress))
                {
                    return prev;
                }
            }

            return null;
        }

        /// <summary>
        /// Waits for all network-related tasks to complete within the specified timeout
        /// </summary>
        private static void WaitForNetworkTasks(Task<IEnumerable<NetworkAdapterConfiguration>> networkAdapterConfigurationsTask, Task<IEnumerable<NetworkPNPEntity>> networkPNPEntitiesTask, Task<IEnumerable<NetworkInterface>> networkInterfacesTask, string serverName, int timeout)
        {
            // Wait for network adapter configurations task
            WaitForTaskWithExceptionHandling(networkAdapterConfigurationsTask, "networkAdapterConfigurationsTask", serverName, timeout);

            // Wait for network PNP entities task
            WaitForTaskWithExceptionHandling(networkPNPEntitiesTask, "networkPNPEntitiesTask", serverName, timeout);

            // Wait for network interfaces task
            WaitForTaskWithExceptionHandling(networkInterfacesTask, "networkInterfacesTask", serverName, timeout);
        }

        /// <summary>
        /// Waits for a single task to complete with proper exception handling and logging
        /// </summary>
        private static void WaitForTaskWithExceptionHandling(Task task, string taskName, string serverName, int timeout)
        {
            try
            {
                // A timeout on these secondary tasks stops processing, because reading its Result
                // would block. A fault is only logged, and a faulted task throws again later when
                // its Result is read.
                if (!task.Wait(timeout))
                {
                    // Thrown to the caller. The handlers below catch only other exceptions, so the
                    // timeout still ends processing.
                    var msg = $"Timeout waiting for {taskName} task for server: {serverName}";
                    log.Error(msg);
                    throw new TimeoutException(msg);
                }
            }
            catch (TimeoutException)
            {
                throw;
            }
            catch (AggregateException ex) when (ex.InnerException is System.Management.ManagementException mgEx)
            {
                // A faulted secondary task is only logged here. Reading its Result later rethrows
                // the fault as an AggregateException.
                log.Error($"WMI exception with {taskName} task for server: {serverName}", mgEx);
                // Continue with partial data
            }
            catch (Exception ex)
            {
                log.Error($"There is a problem with the {taskName} task for server: {serverName}", ex);
                // Continue with partial data
            }
        }

        /// <summary>
        /// Processes a single network adapter and returns the network usage data
        /// </summary>
        private static NetworkUsage ProcessNetworkAdapter(NetworkAdapter networkAdapter, Task<IEnumerable<NetworkAdapterConfiguration>> networkAdapterConfigurationsTask, Task<IEnumerable<NetworkPNPEntity>> networkPNPEntitiesTask, Task<IEnumerable<NetworkInterface>> networkInterfacesTask)
        {
            // Builds a fresh record from the adapter row, then adds IP settings and counters. A
            // fresh record has no earlier reading, so this pass stores counters but computes no
            // rate.
            var nu = new NetworkUsage()
            {
                Name = networkAdapter.Name,
                MACAddress = networkAdapter.MACAddress,
                Speed = networkAdapter.Speed,
                OperationalStatus = networkAdapter.OperationalStatus,
                AdapterType = networkAdapter.AdapterType,
                ProductName = networkAdapter.ProductName,
                ServiceName = networkAdapter.ServiceName
            };

            // Process IP configuration
            ProcessNetworkAdapterConfiguration(nu, networkAdapter, networkAdapterConfigurationsTask);

            // Process network performance data
            ProcessNetworkPerformanceData(nu, networkAdapter, networkPNPEntitiesTask, networkInterfacesTask);

            return nu;
        }

        /// <summary>
        /// Processes a single network adapter with speed calculation using previous state
        /// </summary>
        private static NetworkUsage ProcessNetworkAdapterWithPreviousState(NetworkAdapter networkAdapter, Task<IEnumerable<NetworkAdapterConfiguration>> networkAdapterConfigurationsTask, Task<IEnumerable<NetworkPNPEntity>> networkPNPEntitiesTask, Task<IEnumerable<NetworkInterface>> networkInterfacesTask, NetworkUsage previousState)
        {
            NetworkUsage nu;

            // If we have previous state, use it as a base for speed calculations
            if (previousState != null)
            {
                // Reusing the earlier object keeps its byte counters and collection time, which
                // the rate calculation needs. Name, MAC, adapter type, product and service keep
                // their earlier values. Only status and speed are refreshed.
                nu = previousState;

                // Update current hardware status
                nu.OperationalStatus = networkAdapter.OperationalStatus;
                nu.Speed = networkAdapter.Speed;
            }
            else
            {
                // Create new network usage object with current data
                nu = new NetworkUsage()
                {
                    Name = networkAdapter.Name,
                    MACAddress = networkAdapter.MACAddress,
                    Speed = networkAdapter.Speed,
                    OperationalStatus = networkAdapter.OperationalStatus,
                    AdapterType = networkAdapter.AdapterType,
                    ProductName = networkAdapter.ProductName,
                    ServiceName = networkAdapter.ServiceName
                };
            }

            // Process IP configuration (always update static data)
            ProcessNetworkAdapterConfiguration(nu, networkAdapter, networkAdapterConfigurationsTask);

            // Process network performance data with speed calculations
            ProcessNetworkPerformanceData(nu, networkAdapter, networkPNPEntitiesTask, networkInterfacesTask);

            return nu;
        }

        /// <summary>
        /// Processes network adapter configuration data
        /// </summary>
        private static void ProcessNetworkAdapterConfiguration(NetworkUsage nu, NetworkAdapter networkAdapter, Task<IEnumerable<NetworkAdapterConfiguration>> networkAdapterConfigurationsTask)
        {
            // Reading Result on a faulted configuration task throws here and ends the whole pass.
            // Every configuration with the adapter's interface index is applied, so the last match
            // wins.
            foreach (var config in networkAdapterConfigurationsTask.Result)
            {
                if (config.InterfaceIndex == networkAdapter.InterfaceIndex)
                {
                    // Addresses are cleared before each matching configuration. A configuration
                    // that is not IP-enabled therefore leaves them null, and the description shows
                    // "IP-address: N/A". Gateways and subnets are not cleared, so a reused record
                    // keeps earlier values when the new configuration has none.
                    nu.IPAddresses = null; // Clear IP addresses

                    if (config.IPEnabled)
                    {
                        SetIPAddresses(nu, config);
                        SetDefaultGateways(nu, config);
                        SetIPSubnets(nu, config);
                    }
                }
            }
        }

        /// <summary>
        /// Sets IP addresses from network adapter configuration
        /// </summary>
        private static void SetIPAddresses(NetworkUsage nu, NetworkAdapterConfiguration config)
        {
            // A null address array leaves the list null. Otherwise a new list replaces the old
            // one.
            if (config.IPAddress != null)
            {
                nu.IPAddresses = [];
                foreach (var ipaddress in config.IPAddress)
                {
                    nu.IPAddresses.Add(new global::Gallerel.MonitoringAgent.WindowsServer.Models.Data.IPAddress
                    {
                        Address = ipaddress
                    });
                }
            }
        }

        /// <summary>
        /// Sets default gateways from network adapter configuration
        /// </summary>
        private static void SetDefaultGateways(NetworkUsage nu, NetworkAdapterConfiguration config)
        {
            if (config.DefaultIPGateway != null)
            {
                // A new list each time, so gateways are replaced, never appended to what a reused
                // record held.
                nu.DefaultIPGateways = [];
                foreach (var gateway in config.DefaultIPGateway)
                {
                    nu.DefaultIPGateways.Add(new IPValuePlaceHolder() { Value = gateway });
                }
            }
        }

        /// <summary>
        /// Sets IP subnets from network adapter configuration
        /// </summary>
        private static void SetIPSubnets(NetworkUsage nu, NetworkAdapterConfiguration config)
        {
            if (config.IPSubnet != null)
            {
                // A new list each time, so subnets are replaced, never appended to what a reused
                // record held.
                nu.IPSubnets = [];
                foreach (var subnet in config.IPSubnet)
                {
                    nu.IPSubnets.Add(new IPValuePlaceHolder() { Value = subnet });
                }
            }
        }

        /// <summary>
        /// Processes network performance data and calculates speeds
        /// </summary>
        private static void ProcessNetworkPerformanceData(NetworkUsage nu, NetworkAdapter networkAdapter, Task<IEnumerable<NetworkPNPEntity>> networkPNPEntitiesTask, Task<IEnumerable<NetworkInterface>> networkInterfacesTask)
        {
            // Joins in two steps: adapter to PNP entity by DeviceID, then PNP entity name to
            // performance interface. If either step finds nothing, counters and rates are left
            // untouched. The PNP query keeps only entities whose service is 'netvsc', so other
            // adapters never get counters.
            NetworkPNPEntity pnpEntity = null;
            foreach (var networkPnpEntity in networkPNPEntitiesTask.Result)
            {
                if (networkPnpEntity.DeviceID == networkAdapter.DeviceID)
                {
                    pnpEntity = networkPnpEntity;
                    break;
                }
            }

            if (pnpEntity != null)
            {
                // Rewrites the PNP name into the interface naming form: '(' and ')' become '[' and
                // ']', and '#', '/' and '\' become '_'. Example: "Adapter (x) #2" becomes "Adapter
                // [x] _2".
                var privateName = pnpEntity.Name.Replace('(', '[').Replace(')', ']').Replace('#', '_').
                                            Replace('/', '_').
                                            Replace('\\', '_');

                NetworkInterface networkInterface = null;
                // Matched with the two-argument Compare. The first matching interface is used.
                networkInterface = networkInterfacesTask.Result.FirstOrDefault(ni => ni.Name.Compare(privateName, true));

                if (networkInterface != null)
                {
                    UpdateNetworkSpeedCalculations(nu, networkInterface);
                }
            }
        }

        /// <summary>
        /// Updates network speed calculations based on current and previous readings
        /// </summary>
        private static void UpdateNetworkSpeedCalculations(NetworkUsage nu, NetworkInterface networkInterface)
        {
            // Rate = counter difference / seconds elapsed, in bytes per second. Example: BytesSent
            // goes from 1,000,000 to 4,000,000 over 60 s, giving 50,000 B/s, shown as 400 kbit/s.
            // A counter that drops gives a negative rate, which the chart and history code show as
            // a gap or "N/A".
            var currentTime = DateTime.UtcNow;

            // Calculate speeds if we have previous data
            if (nu.CollectionTime > DateTime.MinValue)
            {
                var timeDelta = currentTime - nu.CollectionTime;

                // A zero or negative interval leaves the earlier rates in place and skips the
                // division.
                if (timeDelta.TotalSeconds > 0)
                {
                    // Upload speed = (current bytes sent - previous bytes sent) / time delta
                    nu.UploadSpeed = (networkInterface.BytesSent - nu.BytesSent) / timeDelta.TotalSeconds;

                    // Download speed = (current bytes received - previous bytes received) / time delta
                    nu.DownloadSpeed = (networkInterface.BytesReceived - nu.BytesReceived) / timeDelta.TotalSeconds;
                }
            }

            // Note: NetworkInterface bytes are cumulative totals
            // We need to track the previous values to calculate the speed (delta)

            nu.BytesSent = networkInterface.BytesSent;
            // Stored after the rate calculation, because that calculation needs the previous
            // values still held in the record.
            nu.BytesReceived = networkInterface.BytesReceived;
            // Taken before the counters were read and stored last, so the next pass measures its
            // interval from this reading.
            nu.CollectionTime = currentTime;
        }

        /// <summary>
        /// Handles network query retries for WMI and other connection issues
        /// </summary>
        private static List<NetworkUsage> HandleNetworkRetry(WMIHelper wmiHelper, NetworkUsageContext context, Exception originalException)
        {
            // Retry configuration: 3 attempts with increasing delay
            const int maxRetries = 3;
            // The wait before each attempt is 50 ms × RetryCount. Starting from RetryCount 0, that
            // is 50, 100 and 150 ms.
            const int retryDelayMs = 50; // Initial delay, increases with each retry

            for (int retryAttempt = 0; retryAttempt < maxRetries; retryAttempt++)
            {
                try
                {
                    // Increment retry count for logging and timeout calculations
                    context.RetryCount++;

                    // Add small delay before retry to let any transient issues resolve
                    Task.Delay(retryDelayMs * context.RetryCount).Wait();

                    // Each attempt starts four new queries on the same helper and replaces the
                    // tasks in the context, so the earlier tasks are no longer used.
                    CreateNetworkQueryTasks(wmiHelper,
                        out var networksTask,
                        out var networkAdapterConfigsTask,
                        out var networkPnpEntitiesTask,
                        out var networkInterfacesQueryTask);

                    context.NetworksTask = networksTask;
                    context.NetworkAdapterConfigurationsTask = networkAdapterConfigsTask;
                    context.NetworkPNPEntitiesTask = networkPnpEntitiesTask;
                    context.NetworkInterfacesTask = networkInterfacesQueryTask;

                    List<NetworkUsage> networkUsageResults;

                    // Use simple approach based on available previous data
                    // The previous data refresh logic is handled in the main refresh methods
                    if (context.PreviousNetworkUsage != null && context.PreviousNetworkUsage.Count > 0)
                    {
                        // Have previous data - use it for accurate speed calculations
                        networkUsageResults = ProcessNetworkUsageWithPreviousStateInternal(context);
                    }
                    else
                    {
                        // No previous data - use baseline method (will show 0 speeds)
                        networkUsageResults = ProcessNetworkUsageInternal(context);
                    }

                    // Check if we got valid results (not an error response)
                    if (networkUsageResults != null && networkUsageResults.Count > 0 && networkUsageResults[0].Exception == null)
                    {
                        return networkUsageResults; // Success!
                    }

                    // If this is the last retry attempt, return the last response
                    if (retryAttempt == maxRetries - 1)
                    {
                        return networkUsageResults;
                    }

                    LogDebug($"Network query returned invalid data on attempt {retryAttempt + 1}, retrying...", context.DebugMode);
                }
                catch (Exception retryEx)
                {
                    // Failed attempts before the last are logged only in debug mode, and the loop
                    // moves on to the next attempt.
                    LogDebug($"Network query failed on attempt {retryAttempt + 1}: {retryEx.Message}", context.DebugMode);

                    // If this is the last retry attempt, log and return failure response
                    if (retryAttempt == maxRetries - 1)
                    {
                        // Failures of the query on this attempt arrive here.
                        log.Error($"Cannot retrieve network usage for server: {context.GroupConfig.Name} after {maxRetries} attempts.", retryEx);
                        // Return error response after all retries failed
                        return OnNetworkTaskFailsCreateResponse(retryEx);
                    }
                }
            }

            // All retries failed
            log.Error($"Cannot retrieve network usage for server: {context.GroupConfig.Name} after retrying for {context.RetryCount} times.", originalException);
            return OnNetworkTaskFailsCreateResponse(originalException);
        }

        /// <summary>
        /// Creates a response when network task fails, containing error information
        /// </summary>
        private static List<NetworkUsage> OnNetworkTaskFailsCreateResponse(System.Exception ex)
        {
            // One record named "Network usage" carrying the exception. Display code then shows a
            // single Unavailable entry in place of the adapters.
            return new List<NetworkUsage>() { new NetworkUsage() { Name = "Network usage", Exception = ex } };
        }

        /// <summary>
        /// Logs debug message if debug mode is enabled
        /// </summary>
        private static void LogDebug(string msg, bool debugMode)
        {
            // Nothing is written unless the caller's debug flag is set, so debug messages cost
            // only the string building.
            if (debugMode)
            {
                log.Debug(msg);
            }
        }

        /// <summary>
        /// Both arguments must be in the same unit. A zero totalSpeed gives Infinity, or NaN when
        /// speed is also zero.
        /// </summary>
        public static double GetNetworkProcent(double speed, double totalSpeed)
        {
            return (speed / totalSpeed) * 100;
        }

        /// <summary>
        /// Creates parallel tasks for network adapters, network adapter configurations, 
        /// network PNP entities, and network interfaces queries
        /// </summary>
        /// <param name="_wmiRootCimV2Helper">WMI helper instance for executing queries</param>
        /// <param name="networkAdaptersTask">Output: Task for getting network adapters</param>
        /// <param name="networkAdapterConfigurationsTask">Output: Task for getting network adapter configurations</param>
        /// <param name="networkPNPEntitiesTask">Output: Task for getting network PNP entities</param>
        /// <param name="networkInterfacesTask">Output: Task for getting network interfaces</param>
        internal static void CreateNetworkQueryTasks(WMIHelper _wmiRootCimV2Helper, out Task<IEnumerable<NetworkAdapter>> networkAdaptersTask, out Task<IEnumerable<NetworkAdapterConfiguration>> networkAdapterConfigurationsTask, out Task<IEnumerable<NetworkPNPEntity>> networkPNPEntitiesTask, out Task<IEnumerable<NetworkInterface>> networkInterfacesTask)
        {
            // All four queries start at once and are not awaited here. Callers wait on them
            // through a NetworkUsageContext. The adapter query keeps only adapters that have a
            // connection name.
            networkAdaptersTask = _wmiRootCimV2Helper.QueryAsync<NetworkAdapter>(@"SELECT ServiceName,ProductName,NetConnectionID,MACAddress,InterfaceIndex,Speed,NetConnectionStatus,AdapterType,PNPDeviceID FROM Win32_NetworkAdapter WHERE NetConnectionID IS NOT NULL");
            // No query text is given, so ORMi builds the query from the mapped model type.
            networkAdapterConfigurationsTask = _wmiRootCimV2Helper.QueryAsync<NetworkAdapterConfiguration>();
            // Only PNP entities whose service is 'netvsc' are returned. These are the only
            // entities the counter join can use.
            networkPNPEntitiesTask = _wmiRootCimV2Helper.QueryAsync<NetworkPNPEntity>("Select Name, DeviceID From Win32_PNPEntity WHERE Service = 'netvsc'");
            // As with the configuration query, the query comes from the model mapping. Its Name
            // must match the rewritten PNP name for counters to be read.
            networkInterfacesTask = _wmiRootCimV2Helper.QueryAsync<NetworkInterface>();
        }
    }
}
