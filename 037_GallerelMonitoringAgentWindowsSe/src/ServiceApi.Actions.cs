/*
 * Builds the action catalogue, serves the IIS list and performance-counter calls, and holds
 * helpers the other ServiceApi parts use. GetActions gathers the per-category helpers' actions and
 * the generic ones, filtered by category name, and Actions wraps them in an authenticated
 * collection response. The lookups resolve an application name to a group and server, either in
 * the running settings or in a model read from file. The response helpers pair data with embedded
 * templates, and the remaining regions clean diagnostics filters, shape chart time axes, and
 * collect certificate thresholds and chain views.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Gallerel.Libraries.Common.Assemblies;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Metrics.Control;
using Gallerel.Libraries.Models.Generic.Metrics.Options;
using Gallerel.Libraries.Models.Generic.Metrics.Options.DisplayFormat;
using Gallerel.Libraries.Models.Generic.Metrics.Options.Scales;
using Gallerel.Libraries.Models.Generic.Metrics.Options.Scales.XAxesScale;
using Gallerel.Libraries.Models.Generic.Metrics.Options.Scales.YAxesScale;
using Gallerel.Libraries.Models.Generic.Mustache.Fields;
using Gallerel.MonitoringAgent.WindowsServer.Helpers;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data.Interfaces;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;
using Action = Gallerel.Libraries.Models.Generic.Mustache.Actions.Action;

namespace Gallerel.MonitoringAgent.WindowsServer
{
    /// <summary>
    /// The action list, the IIS list and counter actions, and the shared lookups and responses the
    /// other ServiceApi parts call. IWindowsServerContract gathers every operation for the one
    /// endpoint the hosts open.
    /// </summary>
    public partial class ServiceApi : Contracts.IWindowsServerContract
    {
        #region Actions

        /// <summary>
        /// The actions of one category (the filter), or of every category when no filter is given.
        /// </summary>
        public static List<Action> GetActions(string filter = "")
        {
            // Every action shares this one field list, the helpers included, so each action's form
            // asks for the resource, category and application names.
            var fields = new List<Field>
            {
                new Field { Name = "resourceName", FieldType = FieldType.String, Description = "Name of the resource" },
                new Field { Name = "categoryName", FieldType = FieldType.String, Description = "Name of the category" },
                new Field { Name = "applicationName", FieldType = FieldType.String, Description = "Name of the application" }
            };

            // Is matches the filter case-insensitively against any of the given categories. An
            // empty or whitespace filter matches everything, so calling with no filter returns
            // every action. For example, a filter of "Disk" yields Details and Edit.
            bool Is(params string[] categories) => string.IsNullOrWhiteSpace(filter) || categories.Any(c => Strings.Compare(filter, c, true));
            // Method defaults to GET, and the actions that change state pass POST.
            Action Create(string id, string name, string displayName, string description, string method = "GET") =>
                new Action { ActionId = Guid.Parse(id), Name = name, DisplayName = displayName, Description = description, Method = method, Fields = fields };

            var actions = new List<Action>();

            // The category helpers contribute first and in this order, which is also the order in
            // which the list is returned.
            if (Is(WindowsServerCategoryName.WindowsServer)) actions.AddRange(WindowsServerHelper.GetActions(fields));
            if (Is(WindowsServerCategoryName.WindowsService)) actions.AddRange(WindowsServicesHelper.GetActions(fields));
            if (Is(WindowsServerCategoryName.WindowsScheduledTask)) actions.AddRange(WindowsScheduledTaskHelper.GetActions(fields));
            if (Is(WindowsServerCategoryName.EventLog)) actions.AddRange(EventLogHelper.GetActions(fields));
            if (Is(WindowsServerCategoryName.Network)) actions.AddRange(NetworkHelper.GetActions(fields));
            // Both certificate-store categories share CertificateHelper's actions, while virtual
            // certificates get their own set below.
            if (Is(WindowsServerCategoryName.LocalMachinCertificate, WindowsServerCategoryName.CurrentCertificate)) actions.AddRange(CertificateHelper.GetActions(fields));
            if (Is(WindowsServerCategoryName.VirtualCertificate)) actions.AddRange(CertificateHelper.GetVirtualCertificateActions(fields));
            if (Is(WindowsServerCategoryName.IISBinding)) actions.AddRange(IISBindingHelper.GetActions(fields));
            if (Is(WindowsServerCategoryName.Diagnostics)) actions.AddRange(DiagnosticsLogHelper.GetActions(fields));

            // Details covers these categories but not CpuCore. A filter of "CpuCore" therefore
            // gets Edit from the next block and no Details.
            if (Is(WindowsServerCategoryName.Memory, WindowsServerCategoryName.Cpu, WindowsServerCategoryName.Disk, WindowsServerCategoryName.Ping, WindowsServerCategoryName.IIS, WindowsServerCategoryName.PowerShell, WindowsServerCategoryName.IISApplicationPool))
            {
                actions.Add(Create("6D2B1F0C-3A54-4E1B-9C61-0F7E2D4A8B13", "Details", Constants.ActionDetails, "Show details for the resource"));
            }

            // Threshold editing covers CpuCore but leaves out PowerShell and the IIS application
            // pool.
            if (Is(WindowsServerCategoryName.Memory, WindowsServerCategoryName.Cpu, WindowsServerCategoryName.CpuCore, WindowsServerCategoryName.Disk, WindowsServerCategoryName.Ping, WindowsServerCategoryName.IIS))
            {
                actions.Add(Create("B83E5C27-9D41-4F06-A2E8-71C4D5B96F20", "Edit", Constants.ActionEditThresholds, "Edit the monitoring thresholds of the resource"));
            }

            // Only the IIS category gets the list, the counters and the log cleanup, and the
            // cleanup is a POST.
            if (Is(WindowsServerCategoryName.IIS))
            {
                actions.Add(Create("1F4C7A92-5E38-4B0D-8D16-C2A9E3F7B054", "List", Constants.ActionListApplications, "List the web applications and their application pools"));
                actions.Add(Create("9A0E3D5B-7C21-4F8A-B64D-3E1F2C8A7D96", "PerformanceCounters", Constants.ActionIISPerformanceCounters, "Show the IIS performance counters"));
                actions.Add(Create("4E7B2C19-0A63-4D5F-9E82-B1C6D3A4F078", "IIS_CleanLog31Days", "Clean logs older than 31 days", "Delete IIS log files older than 31 days", "POST"));
            }

            // Pools and web and FTP sites share start, stop and recycle. The action named Restart
            // carries the recycle display name.
            if (Is(WindowsServerCategoryName.IISApplicationPool, WindowsServerCategoryName.IISWebSite, WindowsServerCategoryName.IISFtpSite))
            {
                actions.Add(Create("C5D8E1A3-2B7F-4960-8E4C-0D9A6F3B1E27", "Start", Constants.ActionStart, "Start the IIS resource", "POST"));
                actions.Add(Create("7B3F9E4D-6A12-4C85-B0D7-E2F5A8C1D394", "Stop", Constants.ActionStop, "Stop the IIS resource", "POST"));
                actions.Add(Create("2E9A4C6F-8D35-4B17-A3E0-5F7C1B9D2E48", "Restart", Constants.ActionRecycle, "Recycle the IIS resource", "POST"));
            }

            if (Is(WindowsServerCategoryName.PowerShell))
            {
                actions.Add(Create("8C1D5E7A-4F29-4B63-9A0E-D3B7F2C6E591", "PowerShell_ActionScripts", "User actions", "List the user action scripts of the PowerShell script"));
            }

            return actions;
        }

        /// <summary>
        /// Authentication is checked before anything is listed. The collection carries the service
        /// version and one item per action.
        /// </summary>
        public override ApiCollection Actions(string filter = "")
        {
            if (!IsAuthenticated())
                return Response_Unauthorized();

            var collection = new Collection { Version = _version, Items = new List<Item>() };
            foreach (var action in GetActions(filter))
            {
                collection.Items.Add(new Item { Data = action });
            }

            return Response_Ok_WithEtag(collection);
        }

        /// <summary>
        /// Lists the web applications of an IIS resource with their application pools.
        /// </summary>
        public ApiCollection List(string resourceName, string categoryName, string applicationName)
        {
            try
            {
                // The three parameters are rewritten in place, being passed by ref, before any
                // use, so the catch below also sees the rewritten resourceName.
                StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);
                // The shared IIS handler does the work, selected by the "List" mode string.
                return IIS_DetailsListEdit(resourceName, categoryName, applicationName, "List");
            }
            catch (Exception ex)
            {
                // Any exception becomes an error response instead of reaching the host.
                return CreateSafeErrorResponse($"Cannot list the web applications of '{resourceName}'.", ex, resourceName);
            }
        }

        /// <summary>
        /// Reads the IIS performance counters of the server (WMI).
        /// </summary>
        public ApiCollection PerformanceCounters(string resourceName, string categoryName, string applicationName)
        {
            try
            {
                StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

                // Only the IIS category has counters, so other categories are refused before any
                // lookup or WMI read.
                if (!IsCategoryType(categoryName, new[] { WindowsServerCategoryName.IIS }))
                {
                    return CreateSafeErrorResponse($"The category '{categoryName}' has no performance counters.", null, resourceName);
                }

                // The lookup can return a group with no server when only a group name matches, and
                // that case is refused the same as no match.
                var (group, windowsServer) = GetGroupAndServerFromApplicationName(applicationName);
                if (windowsServer == null)
                {
                    return CreateSafeErrorResponse($"Can not find a Windows Server Monitoring configuration entry matching the Application name: '{applicationName}'", null, resourceName);
                }

                // The counters are read on the server's address with the server's own account.
                var usage = IisHelper.GetIISPerformance(windowsServer.Address, windowsServer.GetAccount());

                // A single item carries the context the counter view shows together with the
                // counter values.
                return CreateDetailsResponse(new List<Item>
                {
                    new Item { Data = new { ResourceName = resourceName, ApplicationName = applicationName, GroupName = group.Name, ServerAddress = windowsServer.Address, Counters = usage } }
                }, "IIS_PerformanceCounters");
            }
            catch (Exception ex)
            {
                return CreateSafeErrorResponse($"Cannot read the IIS performance counters of '{applicationName}'.", ex, resourceName);
            }
        }

        /// <summary>
        /// This agent offers no dynamic values, so the list is empty for every resource.
        /// </summary>
        public ApiCollection DynamicValues(string resourceName, string categoryName, string applicationName)
        {
            // Authentication is required even though the list is always empty.
            if (!IsAuthenticated())
                return Response_Unauthorized();

            return Response_Ok(CreateCollection_MultipleOk(new List<Action>()));
        }

        #endregion

        #region Lookups

        /// <summary>
        /// The running configuration's group and server for an application name: the server of
        /// that name (exact match) and its group, else the group of that name with no server.
        /// </summary>
        private (GroupConfiguration, WindowsServerEntry) GetGroupAndServerFromApplicationName(string applicationName)
        {
            return FindGroupAndServer(_settings.Groups, applicationName);
        }

        /// <summary>
        /// As GetGroupAndServerFromApplicationName, in a settings model read from the file (the
        /// entries are the model's own, so changes to them are saved with it).
        /// </summary>
        private (GroupConfiguration GroupSetting, WindowsServerEntry ServerSetting) GetGroupAndServerFromApplicationNameFromModel(string applicationName, SettingsModel settingsModel)
        {
            // A null model yields (null, null), because FindGroupAndServer treats null groups as
            // empty.
            return FindGroupAndServer(settingsModel?.Groups, applicationName);
        }

        private static (GroupConfiguration, WindowsServerEntry) FindGroupAndServer(IEnumerable<GroupConfiguration> groups, string applicationName)
        {
            // Null groups are dropped and the list is built once, because it is read twice: once
            // for server names and once for group names.
            var groupList = (groups ?? Enumerable.Empty<GroupConfiguration>()).Where(g => g != null).ToList();

            foreach (var group in groupList)
            {
                // Server names are compared ordinally and case-sensitively, so "web01" does not
                // match "WEB01". The first group that holds a match wins.
                var server = group.Servers?.FirstOrDefault(s => string.Equals(s.Name, applicationName, StringComparison.Ordinal));
                if (server != null)
                {
                    return (group, server);
                }
            }

            // Only with no server match does a group of that exact name come back, with a null
            // server. If nothing matches, both values are null.
            return (groupList.FirstOrDefault(g => string.Equals(g.Name, applicationName, StringComparison.Ordinal)), null);
        }

        /// <summary>
        /// The comparison ignores case through Strings.Compare, so "iis" matches the IIS category.
        /// </summary>
        private static bool IsCategoryType(string categoryName, string[] categories) =>
            categories.Any(c => Strings.Compare(categoryName, c, true));

        #endregion

        #region Responses and templates

        /// <summary>
        /// The embedded html templates (src/Templates/NAME.html) joined in order.
        /// </summary>
        private static Template GetTemplates(List<string> names)
        {
            // Each name maps to a resource name under the Templates namespace and is read from
            // this assembly. For example, _CommonScripts becomes
            // Gallerel.MonitoringAgent.WindowsServer.Templates._CommonScripts.html.
            return EmbeddedResources.GetTemplates(
                names.Select(n => "Gallerel.MonitoringAgent.WindowsServer.Templates." + n + ".html").ToList(),
                Assembly.GetAssembly(typeof(ServiceApi)));
        }

        private static Template GetTemplate(string name) => GetTemplates(new List<string> { name });

        /// <summary>
        /// One item holding the threshold form's data, with the common scripts and the form.
        /// </summary>
        private ApiCollection CreateThresholdEditResponse(object data, string templateName)
        {
            // The collection holds exactly one item, and _CommonScripts is always joined ahead of
            // the form template.
            var collection = new Collection
            {
                Items = new List<Item> { new Item { Data = data } },
                Template = GetTemplates(new List<string> { "_CommonScripts", templateName })
            };

            return Response_Ok_WithEtag(collection);
        }

        /// <summary>
        /// The detail items with the common scripts and the details view.
        /// </summary>
        private ApiCollection CreateDetailsResponse(IEnumerable<Item> items, string templateName)
        {
            // The items are copied into a list once, so a lazy sequence is enumerated only here.
            var collection = new Collection
            {
                Items = items.ToList(),
                Template = GetTemplates(new List<string> { "_CommonScripts", templateName })
            };

            return Response_Ok_WithEtag(collection);
        }

        /// <summary>
        /// Saves the model, clears the cached configuration and applies it to the running agent.
        /// </summary>
        private void SaveSettingsAndRefresh(SettingsModel settingsModel) => SaveSettingsAndClearCache(settingsModel, out _);

        /// <summary>
        /// The evaluation types for a select, the current one marked selected.
        /// </summary>
        private List<object> GetEvaluationTypes(FreeEvaluationType evaluationType)
        {
            // There is one entry per enum member, in declaration order. The value is the stored
            // integer, and selected is the attribute text the template writes, which is empty for
            // every member except the current one.
            return Enum.GetValues(typeof(FreeEvaluationType)).Cast<FreeEvaluationType>()
                .Select(e => (object)new { displayValue = CreateEvaluationTypeDisplay(e), value = (int)e, selected = e == evaluationType ? "selected" : string.Empty })
                .ToList();
        }

        /// <summary>
        /// Only Fixed gets a unit in its label, and the other members show their enum names, such
        /// as Percent.
        /// </summary>
        private static string CreateEvaluationTypeDisplay(FreeEvaluationType evaluationType) =>
            evaluationType == FreeEvaluationType.Fixed ? "Fixed (MB)" : evaluationType.ToString();

        /// <summary>
        /// Label and value pairs for a details section, leaving out the empty ones.
        /// </summary>
        private static List<object> BuildDetailPairs((string Label, string Value)[] pairs) =>
            pairs.Where(p => !string.IsNullOrWhiteSpace(p.Value)).Select(p => (object)new { p.Label, p.Value }).ToList();

        #endregion

        #region Diagnostics filter

        /// <summary>
        /// Trims the filter's texts; blank ones become null (no filter).
        /// </summary>
        private static void NormalizeDiagnosticsFilter(DiagnosticsFilterInput filterInput)
        {
            // Clean turns null, empty and whitespace-only text into null and trims the rest, so "
            // ERROR " becomes "ERROR".
            string Clean(string value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

            filterInput.Level = Clean(filterInput.Level);
            filterInput.SearchText = Clean(filterInput.SearchText);
            filterInput.GroupBy = Clean(filterInput.GroupBy);
            filterInput.Logger = Clean(filterInput.Logger);
            filterInput.Ndc = Clean(filterInput.Ndc);
            // The date bounds stay text here, and TryParseFilterDate turns them into values.
            filterInput.FromUtc = Clean(filterInput.FromUtc);
            filterInput.ToUtc = Clean(filterInput.ToUtc);
        }

        /// <summary>
        /// A filter date, read as UTC when it carries no offset.
        /// </summary>
        private static bool TryParseFilterDate(string value, out DateTimeOffset date) =>
            DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out date);

        #endregion

        #region Graphs

        /// <summary>
        /// Chart options for the graph's time range: a time x axis whose step and label format
        /// follow the range, and the given y axes.
        /// </summary>
        private static ScalesResponsiveTooltipsOptions GetTimeScale(GraphAction graphAction, List<IYAxesScale> yAxesScales)
        {
            // The time range picks the tick unit and step. For example, "past hour" gives a tick
            // every 5 minutes labelled HH:mm. Any other value, null included, falls back to
            // 60-second steps. The cast in the first arm gives all arms the common IDisplayFormat
            // type.
            var (unit, unitStepSize, displayFormat) = graphAction.Options?.TimeRange switch
            {
                "past 15 min" => ("minute", 1, (IDisplayFormat)new DisplayFormatMinute { minute = "HH:mm" }),
                "past hour" => ("minute", 5, new DisplayFormatMinute { minute = "HH:mm" }),
                "past day" => ("minute", 180, new DisplayFormatMinute { minute = "MMM D, HH:mm" }),
                "past week" => ("day", 1, new DisplayFormatDay { day = "MMM D" }),
                _ => ("second", 60, new DisplayFormatSecond { second = "HH:mm:ss" })
            };

            // With index mode and intersect off, the tooltip lists every dataset at the hovered x
            // position, not only the one under the cursor.
            return new ScalesResponsiveTooltipsOptions
            {
                responsive = true,
                tooltips = new { mode = "index", intersect = false },
                scales = new XYAxesScales
                {
                    XAxes = [new BarXAxesStackedTimeScale { time = new TimeScale { unit = unit, unitStepSize = unitStepSize, displayFormats = displayFormat, tooltipFormat = "YYYY-MM-DD HH:mm:ss" } }],
                    YAxes = yAxesScales
                }
            };
        }

        /// <summary>
        /// The statistic's log time as Unix time in milliseconds (the graph labels).
        /// </summary>
        private static double GetUnixTime(IStatistic statistic) =>
            new DateTimeOffset(DateTime.SpecifyKind(statistic.LogDateTime, DateTimeKind.Utc)).ToUnixTimeMilliseconds();

        #endregion

        #region Certificates

        /// <summary>
        /// The thresholds and remarks for a certificate: those of its specific configuration
        /// (matched on issuer and subject), else the group's.
        /// </summary>
        private static void GetTimeSpansForMatchedCertificate(GroupConfiguration group, Certificate matchedCertificate,
            out int errorTimeSpan, out int warningTimeSpan, out string resourceRemarks, out SpecificCertificate specificCertificate)
        {
            // Issuer and subject must both match the certificate's simple names, ignoring case,
            // and the first specific entry that matches wins.
            specificCertificate = group.CertificateUsage?.SpecificCertificate?.FirstOrDefault(c =>
                Strings.Compare(c.IssuedBy, matchedCertificate.IssuerSimpleName, true) && Strings.Compare(c.IssuedTo, matchedCertificate.SubjectSimpleName, true));

            // The specific entry's value is used first, then the group's, then 0. For example,
            // with no specific match and a group ErrorTimeSpan of 14, the result is 14.
            errorTimeSpan = specificCertificate?.ErrorTimeSpan ?? group.CertificateUsage?.ErrorTimeSpan ?? 0;
            warningTimeSpan = specificCertificate?.WarningTimeSpan ?? group.CertificateUsage?.WarningTimeSpan ?? 0;
            // Once a specific entry matches, only its description is used, and a null description
            // becomes empty rather than falling back to the group's.
            resourceRemarks = (specificCertificate != null ? specificCertificate.Description : group.CertificateUsage?.Description) ?? string.Empty;
        }

        /// <summary>
        /// The certificate's chain, leaf first, for the details view; status and statusInformation
        /// take the chain's combined status flags and texts, and chainStatus is false when any
        /// element has a status.
        /// </summary>
        private static void CreateCertificateChainView(ref X509ChainStatusFlags status, ref string statusInformation, Certificate matchedCertificate,
            List<CertificateChainElement> certificates, ref bool chainStatus)
        {
            // Without a chain, nothing is added and the ref values keep what the caller passed in.
            var chain = matchedCertificate.Chain;
            if (chain == null)
            {
                return;
            }

            var count = chain.ChainElements.Count;
            for (var i = 0; i < count; i++)
            {
                var element = chain.ChainElements[i];
                // The position decides the type. With three elements they are certificate, chain
                // and root, while a lone element is certificate because root needs at least two.
                var type = i == count - 1 && count > 1 ? "root" : i == 0 ? "certificate" : "chain";

                // The indent grows by two spaces per level, so index 2 gives four spaces followed
                // by "└─ ".
                certificates.Add(new CertificateChainElement
                {
                    Arrow = new string(' ', i * 2) + (i == 0 ? string.Empty : "└─ "),
                    Type = type,
                    Name = element.Certificate.GetNameInfo(X509NameType.SimpleName, false),
                    Thumbprint = element.Certificate.Thumbprint,
                    FriendlyName = element.Certificate.FriendlyName,
                    CertificateVerified = element.ChainElementStatus.Length == 0,
                    SignatureAlgorithm = element.Certificate.SignatureAlgorithm.FriendlyName,
                    CertificateArchived = element.Certificate.Archived,
                    ValidFromDateTime = element.Certificate.NotBefore,
                    ValidToDateTime = element.Certificate.NotAfter
                });

                // Status flags from all elements are OR-ed together and their texts appended one
                // after another, and a single status anywhere sets chainStatus to false.
                foreach (var elementStatus in element.ChainElementStatus)
                {
                    status |= elementStatus.Status;
                    statusInformation += elementStatus.StatusInformation;
                    chainStatus = false;
                }
            }
        }

        #endregion
    }
}
