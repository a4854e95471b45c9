
using log4net;

using System;
using System.Collections.Generic;

using Gallerel.Libraries.Common;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Metrics.Control;
using Gallerel.Libraries.Models.Generic.Metrics.Response;
using Gallerel.Libraries.Service;

using System.Linq;

using Gallerel.MonitoringAgent.WindowsServer.Contracts;
using Gallerel.MonitoringAgent.WindowsServer.Helpers;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data.Interfaces;


using System.Text.Json;

using Microsoft.Win32.TaskScheduler;
using System.Net.NetworkInformation;
using System.Management;
using System.Linq.Expressions;

namespace Gallerel.MonitoringAgent.WindowsServer
{
    public partial class ServiceApi : MonitoringAgentServiceApiBase, IActionsWindowsServer, IActionsWindowsServices, IActionsWindowsScheduledTasks, IActionsEventLog, IActionsNetwork, IActionsPowerShell, IActionsCpu, IActionsMemory, IActionsDisk, IActionsPing, IActionsCertificate, IActionsIis, IActionsDiagnostics
    {

        #region Configuration Sorting Methods

        /// <summary>
        /// Sorts FreeDiskSpecifics collection by Name for consistent display order.
        /// </summary>
        private static void SortFreeDiskSpecifics(Models.GroupConfiguration windowsServer)
        {
            // Lists with zero or one element are skipped because they are already in order. The
            // comparison uses string.CompareTo, which is culture-sensitive, so the resulting order
            // can differ between machines with different cultures, and a null Name on the left
            // side throws.
            if (windowsServer.FreeDiskSpecifics is { Count: > 1 })
            {
                windowsServer.FreeDiskSpecifics.Sort((a, b) =>
                    a.Name.CompareTo(b.Name));
            }
        }

        /// <summary>
        /// Sorts Windows Service Filters collection by DisplayNameFilter for consistent display order.
        /// </summary>
        private static void SortWindowsServiceFilters(Models.GroupConfiguration windowsServer)
        {
            if (windowsServer.WindowsServicesOptions?.WindowsServiceFilters is { Count: > 1 })
            {
                windowsServer.WindowsServicesOptions.WindowsServiceFilters.Sort((a, b) =>
                    a.DisplayNameFilter.CompareTo(b.DisplayNameFilter));
            }
        }

        /// <summary>
        /// Sorts Windows Scheduled Task Filters and Specifics collections by Filter/Name
        /// for consistent display order. Also sorts ExitCodes within each specific task.
        /// </summary>
        private static void SortWindowsScheduledTasks(Models.GroupConfiguration windowsServer)
        {
            if (windowsServer.WindowsScheduledTaskFilters is { Count: > 1 })
            {
                windowsServer.WindowsScheduledTaskFilters.Sort((a, b) =>
                    a.Filter.CompareTo(b.Filter));
            }

            if (windowsServer.WindowsScheduledTaskSpecifics is { Count: > 1 })
            {
                windowsServer.WindowsScheduledTaskSpecifics.Sort((a, b) =>
                    a.Name.CompareTo(b.Name));
            }

            // Sort ExitCodes within each specific task
            if (windowsServer.WindowsScheduledTaskSpecifics is { Count: > 0 })
            {
                foreach (Models.Settings.WindowsScheduledTaskSpecific task in windowsServer.WindowsScheduledTaskSpecifics)
                {
                    // ExpectedExitCodes is not null-checked here, unlike the nested lists in
                    // SortEventLogs; a task with a null list throws. This loop runs even for a
                    // single task, so codes are sorted whenever any specific exists.
                    task.ExpectedExitCodes.Sort((a, b) => a.Value.CompareTo(b.Value));
                }
            }
        }

        /// <summary>
        /// Sorts EventLog Options and all nested collections (Sources, InstanceIds, EventData)
        /// for consistent display order.
        /// </summary>
        private static void SortEventLogs(Models.GroupConfiguration windowsServer)
        {
            // Unlike the other sort helpers this checks Count > 0, not > 1, because even a single
            // EventLog option still needs its nested Sources, InstanceIds, EventData and
            // ClearSettings sorted.
            if (windowsServer.EventLogOptions is { Count: > 0 })
            {
                windowsServer.EventLogOptions.Sort((a, b) =>
                    a.Name.CompareTo(b.Name));

                // Sort nested collections within each EventLog option
                foreach (Models.Settings.EventLogOptions eventLog in windowsServer.EventLogOptions)
                {
                    // Each nested list is null-checked with ?. but its elements are not: a null
                    // Name, Value or Address in any element makes CompareTo throw
                    // NullReferenceException, and List.Sort surfaces that as
                    // InvalidOperationException.
                    eventLog.Sources?.Sort((a, b) =>
                        a.Name.CompareTo(b.Name));

                    eventLog.InstanceIds?.Sort((a, b) =>
                        a.Value.CompareTo(b.Value));

                    // Sort EventData with null-safe comparison
                    eventLog.EventData?.Sort(CompareEventLogEventData);

                    eventLog.ClearSettings?.Sort((a, b) =>
                        a.Address.CompareTo(b.Address));
                }
            }
        }

        /// <summary>
        /// Sorts Ping Options collection by Name for consistent display order.
        /// </summary>
        private static void SortPingOptions(Models.GroupConfiguration windowsServer)
        {
            if (windowsServer.PingOptions is { Count: > 1 })
            {
                windowsServer.PingOptions.Sort((a, b) =>
                    a.Name.CompareTo(b.Name));
            }
        }

        /// <summary>
        /// Sorts PowerShell Script Collections and all nested PowerShell scripts
        /// for consistent display order.
        /// </summary>
        private static void SortPowerShells(Models.GroupConfiguration windowsServer)
        {
            // Sort PowerShell Script Collections
            if (windowsServer.PowerShellScriptCollections is { Count: > 1 })
            {
                windowsServer.PowerShellScriptCollections.Sort((a, b) =>
                    a.Name.CompareTo(b.Name));
            }

            // Sort PowerShells within each collection
            if (windowsServer.PowerShellScriptCollections is null)
            {
                // Stops early only for a null list; an empty list falls through to a loop that
                // does nothing.
                return;
            }

            foreach (Models.Settings.PowerShellScriptCollection collection in windowsServer.PowerShellScriptCollections)
            {
                // A null collection entry is skipped here, but the collection-level sort above
                // would already have thrown on it, because the comparer dereferences a.Name
                // without a null check.
                if (collection?.PowerShells is { Count: > 1 })
                {
                    collection.PowerShells.Sort((a, b) =>
                        a.DisplayName.CompareTo(b.DisplayName));
                }
            }
        }

        /// <summary>
        /// Sorts Certificate Usage collections (SpecificCertificate and OtherUsers)
        /// for consistent display order.
        /// </summary>
        private static void SortCertificates(Models.GroupConfiguration windowsServer)
        {
            // Both checks use ?. on CertificateUsage, so a missing CertificateUsage leaves both
            // lists untouched instead of throwing.
            if (windowsServer.CertificateUsage?.SpecificCertificate is { Count: > 1 })
            {
                windowsServer.CertificateUsage.SpecificCertificate.Sort((a, b) =>
                    a.IssuedBy.CompareTo(b.IssuedBy));
            }

            if (windowsServer.CertificateUsage?.OtherUsers is { Count: > 1 })
            {
                windowsServer.CertificateUsage.OtherUsers.Sort((a, b) =>
                    a.DisplayName.CompareTo(b.DisplayName));
            }
        }

        /// <summary>
        /// Sorts Servers collection by Name for consistent display order in UI.
        /// </summary>
        private static void SortServers(Models.GroupConfiguration windowsServer)
        {
            if (windowsServer.Servers is { Count: > 1 })
            {
                windowsServer.Servers.Sort((a, b) =>
                    a.Name.CompareTo(b.Name));
            }
        }

        /// <summary>
        /// Compares two EventLog EventData objects for sorting.
        /// Handles null Name/Value properties gracefully by treating them as empty strings.
        /// </summary>
        private static int CompareEventLogEventData(EventLogEventData p1, EventLogEventData p2)
        {
            // Normalize null values to empty strings for null-safe comparison
            p1.Name ??= string.Empty;
            // The comparer writes back into the items it compares: a null Name or Value becomes an
            // empty string on the stored object, so sorting EventData also rewrites those nulls
            // permanently. Value is only normalized when the Names tie, so a null Value can
            // survive if its Name is unique.
            p2.Name ??= string.Empty;

            // Compare Name first, then Value as tiebreaker
            int nameComparison = p1.Name.CompareTo(p2.Name);

            if (nameComparison != 0)
            {
                return nameComparison;
            }

            // Secondary sort by Value when Names are equal
            p1.Value ??= string.Empty;
            p2.Value ??= string.Empty;

            // Ordinal-by-culture CompareTo on two empty strings returns 0, so entries whose Name
            // and Value were both null end up adjacent but keep no guaranteed relative order,
            // since List.Sort is not stable.
            return p1.Value.CompareTo(p2.Value);
        }

        #endregion

        /// <summary>
        /// Creates a safe error response that doesn't expose internal implementation details to clients.
        /// Sanitizes error messages and logs full details internally.
        /// </summary>
        /// <param name="operationDescription">Human-readable description of the operation that failed.</param>
        /// <param name="ex">The exception that occurred.</param>
        /// <param name="resourceName">Optional name of the resource (e.g., drive letter, service name) that was being accessed.</param>
        /// <returns>A sanitized error response safe to return to clients.</returns>
        private ApiCollection CreateSafeErrorResponse(string operationDescription, Exception ex, string resourceName = null)
        {
            // Log full exception details internally for diagnostics
            LogError($"{operationDescription} - Resource: {resourceName ?? "N/A"}", ex);

            // Return sanitized message to client without internal details
            string safeErrorMessage = $"Unable to complete the operation: {operationDescription}. Please review the agent diagnostics file for additional information.";

            // The client only receives the operation description inside a fixed sentence, so
            // callers must keep operationDescription free of details they do not want exposed,
            // since it is passed through verbatim.
            Collection collection = new()
            {
                Items =
                [
                    new Item()
                    {
                        Data = new Error()
                        {
                            Title = "Error",
                            Message = safeErrorMessage
                        }
                    }
                ],
                Template = GetTemplate("Exception")
            };

            // The error is returned through Response_Ok, so the failure is reported by the
            // "Exception" template and Error item, not by a failing response status; clients must
            // inspect the item to detect it.
            return Response_Ok(collection);
        }

        /// <summary>
        /// Creates an action response collection for execute endpoints.
        /// </summary>
        /// <param name="data">The data payload to include in the response.</param>
        /// <returns>An API collection with the data payload and Execute template type.</returns>
        private ApiCollection CreateExecuteResponse(object data)
        {
            // The payload is wrapped as the single item of the collection and is not validated; a
            // null data still yields one item with null Data.
            Collection collection = new() { Items = [new Item() { Data = data }] };
            collection.Template = GetTemplate("Execute");

            return Response_Ok(collection);
        }

        /// <summary>
        /// Adds a titled section holding the name/value pairs whose value is not empty.
        /// No section is added when every value is empty.
        /// </summary>
        private static void AddSection(string title, (string Name, string Value)[] items, List<object> sections)
        {
            List<object> entries = new();

            for (int i = 0; i < items.Length; i++)
            {
                // Whitespace-only values count as empty and are dropped, so for example ("Host", "
                // ") produces no entry. Entries keep the order of the input array.
                if (!string.IsNullOrWhiteSpace(items[i].Value))
                {
                    entries.Add(new { Name = items[i].Name, Value = items[i].Value });
                }
            }

            // An empty or all-blank items array adds nothing to sections, so callers cannot rely
            // on a section existing for every title they pass.
            if (entries.Count > 0)
            {
                // Entries and sections are anonymous objects, so their property names Title,
                // Items, Name and Value become the serialized field names that clients read.
                sections.Add(new { Title = title, Items = entries });
            }
        }

        #region Nested types

        /// <summary>
        /// Represents the settings used when editing certificate purpose validation behavior.
        /// </summary>
        private sealed class CertificatePurposeEditSettings
        {
            /// <summary>
            /// Gets or sets a value indicating whether is skip purpose validation.
            /// </summary>
            public bool SkipPurposeValidation { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether is skip key usage check.
            /// </summary>
            public bool SkipKeyUsageCheck { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether is skip any purpose eku check.
            /// </summary>
            public bool SkipAnyPurposeEKUCheck { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether is skip server auth requirement.
            /// </summary>
            public bool SkipServerAuthRequirement { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether is skip code signing requirement.
            /// </summary>
            public bool SkipCodeSigningRequirement { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether is skip eku validation for ca certificates.
            /// </summary>
            public bool SkipEKUValidationForCACertificates { get; set; }
        }

        /// <summary>
        /// Represents the disk space snapshot returned by CLI or WMI data sources.
        /// </summary>
        private sealed class DiskSnapshot
        {
            /// <summary>
            /// Gets or sets a value indicating whether has data.
            /// </summary>
            public bool HasData { get; set; }

            /// <summary>
            /// Gets or sets the total bytes.
            /// </summary>
            public long TotalBytes { get; set; }

            /// <summary>
            /// Gets or sets the free bytes.
            /// </summary>
            public long FreeBytes { get; set; }

            /// <summary>
            /// Gets or sets the used bytes.
            /// </summary>
            public long UsedBytes { get; set; }

            /// <summary>
            /// Gets or sets the free percent.
            /// </summary>
            public double? FreePercent { get; set; }

            /// <summary>
            /// Gets or sets the used percent.
            /// </summary>
            public double? UsedPercent { get; set; }

            /// <summary>
            /// Returns a new empty disk snapshot.
            /// </summary>
            public static DiskSnapshot Empty() => new DiskSnapshot { HasData = false };
        }

        /// <summary>
        /// Represents the memory snapshot returned by the overview and detail endpoints.
        /// </summary>
        private sealed class MemorySnapshot
        {
            /// <summary>
            /// Gets or sets a value indicating whether has data.
            /// </summary>
            public bool HasData { get; set; }

            /// <summary>
            /// Gets or sets the total.
            /// </summary>
            public string Total { get; set; }

            /// <summary>
            /// Gets or sets the free.
            /// </summary>
            public string Free { get; set; }

            /// <summary>
            /// Gets or sets the free percent.
            /// </summary>
            public string FreePercent { get; set; }

            /// <summary>
            /// Gets or sets the used.
            /// </summary>
            public string Used { get; set; }

            /// <summary>
            /// Gets or sets the used percent.
            /// </summary>
            public string UsedPercent { get; set; }

            /// <summary>
            /// Returns a new empty memory snapshot.
            /// </summary>
            public static MemorySnapshot Empty() => new MemorySnapshot
            {
                HasData = false,
                Total = "N/A",
                Free = "N/A",
                FreePercent = "N/A",
                Used = "N/A",
                UsedPercent = "N/A"
            };
        }

        /// <summary>
        /// Represents the diagnostics filter payload sent from the browser UI.
        /// </summary>
        private sealed class DiagnosticsFilterInput
        {
            /// <summary>
            /// Gets or sets the level.
            /// </summary>
            public string Level { get; set; }

            /// <summary>
            /// Gets or sets the search text.
            /// </summary>
            public string SearchText { get; set; }

            /// <summary>
            /// Gets or sets the group by.
            /// </summary>
            public string GroupBy { get; set; }

            /// <summary>
            /// Gets or sets the logger.
            /// </summary>
            public string Logger { get; set; }

            /// <summary>
            /// Gets or sets the ndc.
            /// </summary>
            public string Ndc { get; set; }

            /// <summary>
            /// Gets or sets the from utc.
            /// </summary>
            public string FromUtc { get; set; }

            /// <summary>
            /// Gets or sets the to utc.
            /// </summary>
            public string ToUtc { get; set; }
        }

        /// <summary>
        /// Holds information about a changed or added PowerShell script, together with any
        /// user actions whose command line referenced that script and were themselves modified.
        /// </summary>
        private sealed class PowerShellSecurityChange
        {
            /// <summary>
            /// Gets or sets the name of the group.
            /// </summary>
            public string GroupName { get; set; }

            /// <summary>
            /// Gets or sets the name of the script collection.
            /// </summary>
            public string CollectionName { get; set; }

            /// <summary>
            /// Gets or sets the name of the script.
            /// </summary>
            public string ScriptName { get; set; }

            /// <summary>
            /// Gets or sets the new collection settings.
            /// </summary>
            public PowerShellScriptCollection NewCollection { get; set; }

            /// <summary>
            /// Gets or sets the new script settings.
            /// </summary>
            public PowerShellScript NewScript { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether script itself changed.
            /// </summary>
            public bool ScriptItselfChanged { get; set; }

            /// <summary>
            /// Gets or sets the modified user action names.
            /// </summary>
            public List<string> ModifiedUserActionNames { get; set; } = new List<string>();
        }

        #endregion
    }
}
