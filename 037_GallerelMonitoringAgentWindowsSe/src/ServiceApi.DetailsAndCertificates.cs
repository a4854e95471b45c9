/*
 * Handles the JavaScript REST actions for detail views, edit forms, description saves and server
 * restarts. It picks a category handler by comparing the category name case-insensitively against
 * fixed strings, and turns unmatched categories and thrown exceptions into error responses. The
 * certificate helpers take a server's expired certificates and filter them by store location or by
 * account. They sort the result newest first, cut it into pages of 25 and package it with group
 * and server fields for a template. Other helpers build a certificate's edit settings, grade days
 * left against thresholds, floor display times and find one certificate for a resource name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Newtonsoft.Json;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Contracts.ServiceContracts.MonitorAgent;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.WindowsServer.Contracts;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;
using Gallerel.MonitoringAgent.WindowsServer.Models.ViewModels;

namespace Gallerel.MonitoringAgent.WindowsServer {
    public partial class ServiceApi : MonitoringAgentServiceApiBase, IActionsWindowsServer, IActionsWindowsServices, IActionsWindowsScheduledTasks, IActionsEventLog, IActionsNetwork, IActionsPowerShell, IMonitorAgentService_Metrics_DynamicValues, IBaseContract, IMonitorAgentService, IMetrics, IDynamicValues, IActionsCpu, IActionsMemory, IActionsDisk, IActionsPing, IActionsCertificate, IActionsIis, IActionsDiagnostics {
        #region Javascript REST API
        /// <summary>
        /// Categories are tested in order and the first case-insensitive match returns. Windows
        /// Scheduled Task is tested before any lookup. Every other category first resolves the
        /// group and server from the first backslash segment of applicationName, so a failed lookup
        /// ends in the catch below even for handlers that never use the pair.
        /// </summary>
        public ApiCollection Details(string resourceName, string categoryName, string applicationName, int page) {
            // Pages are 1-based. Clamping zero or negative values to 1 keeps the certificate
            // paging offset, 25 * (page - 1), from going negative.
            if (page <= 0)
                page = 1;

            // The three names are passed by ref, so every comparison and handler below sees the
            // values as the helper left them.
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            try {
                if (Gallerel.Libraries.Common.Generic.Strings.Compare(categoryName, "Windows Scheduled Task", true)) {
                    // The false argument selects details mode. Edit calls the same method with
                    // true.
                    return WindowsScheduledTask_EditDetails(resourceName, categoryName, applicationName, false);
                }
                else {
                    // Only the text before the first backslash is used: "SRV01\svc" gives "SRV01".
                    // A name with no backslash is kept whole.
                    var group = applicationName.Split('\\')[0];

                    // The resolved pair goes only to the Windows Server, certificate and
                    // PowerShell handlers. The other handlers receive just the names.
                    var (groupConfiguration, windowsServer) = GetGroupAndServerFromApplicationName(group);

                    if (Gallerel.Libraries.Common.Generic.Strings.Compare(categoryName, "Windows Server", true)) {
                        return WindowsServer_Details(resourceName, groupConfiguration, windowsServer);
                    }

                    if (Gallerel.Libraries.Common.Generic.Strings.Compare(categoryName, "Ping", true)) {
                        // A new empty item list is made for each call and handed to the handler,
                        // which fills it.
                        var collection = new Collection { Items = [] };

                        return Ping_Details(resourceName, categoryName, applicationName, collection);
                    }

                    // Three certificate categories share one handler. categoryName is passed on
                    // unchanged, so the handler still sees which of the three matched.
                    if (Gallerel.Libraries.Common.Generic.Strings.Compare(categoryName, "X509 Certificate - Local Machine", true)
                        || Gallerel.Libraries.Common.Generic.Strings.Compare(categoryName, "X509 Certificate - Current User", true)
                        || Gallerel.Libraries.Common.Generic.Strings.Compare(categoryName, "X509 Certificate - Store", true)) {
                        var collection = new Collection { Items = [] };

                        // page is forwarded only here. No other category in this method receives
                        // it.
                        return Certificate_Details(resourceName, categoryName, applicationName, collection, groupConfiguration, windowsServer, page);
                    }

                    if (Gallerel.Libraries.Common.Generic.Strings.Compare(categoryName, "PowerShell", true)) {
                        var collection = new Collection { Items = [] };

                        return PowerShell_Details(resourceName, categoryName, applicationName, collection, groupConfiguration, windowsServer);
                    }

                    if (Gallerel.Libraries.Common.Generic.Strings.Compare(categoryName, "IIS", true)) {
                        // The "Details" argument is the mode. Edit calls the same method with
                        // "Edit".
                        return IIS_DetailsListEdit(resourceName, categoryName, applicationName, "Details");
                    }

                    if (Gallerel.Libraries.Common.Generic.Strings.Compare(categoryName, "IIS - Application Pool", true)) {
                        return IISApplicationPool_Details(resourceName, categoryName, applicationName);
                    }

                    if (Gallerel.Libraries.Common.Generic.Strings.Compare(categoryName, "Disk", true)) {
                        return Disk_Details(resourceName, categoryName, applicationName);
                    }

                    if (Gallerel.Libraries.Common.Generic.Strings.Compare(categoryName, "Memory", true)) {
                        return Memory_Details(resourceName, categoryName, applicationName);
                    }

                    if (Gallerel.Libraries.Common.Generic.Strings.Compare(categoryName, "CPU", true)) {
                        return CPU_Details(resourceName, categoryName, applicationName);
                    }
                }

                // Reached only when no branch matched. The null exception argument marks this as a
                // plain mismatch rather than a failure.
                return CreateSafeErrorResponse($"The category '{categoryName}' does not match any implemented detail categories.", null, resourceName);
            }
            catch (Exception ex) {
                // Catches exceptions from the group lookup and from any handler, so callers get an
                // error response instead of an exception.
                return CreateSafeErrorResponse($"Cannot view details for '{resourceName}'.", ex, resourceName);
            }
        }

        /// <summary>
        /// Works like Details but does no group lookup up front; each handler receives only the
        /// names. "CPU - Core" shares the CPU handler, and the three certificate categories share
        /// one handler. Unmatched categories and exceptions both end in error responses.
        /// </summary>
        public ApiCollection Edit(string resourceName, string categoryName, string applicationName) {
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            try {
                if (Gallerel.Libraries.Common.Generic.Strings.Compare(categoryName, "Windows Scheduled Task", true)) {
                    // true selects edit mode on the method that Details calls with false.
                    return WindowsScheduledTask_EditDetails(resourceName, categoryName, applicationName, true);
                }

                if (Gallerel.Libraries.Common.Generic.Strings.Compare(categoryName, "Windows Service", true)) {
                    return WindowsService_EditDetails(resourceName, categoryName, applicationName, true);
                }

                if (Gallerel.Libraries.Common.Generic.Strings.Compare(categoryName, "Disk", true)) {
                    var collection = new Collection { Items = [] };

                    return Disk_EditDetails(resourceName, categoryName, applicationName, collection);
                }

                if (Gallerel.Libraries.Common.Generic.Strings.Compare(categoryName, "Windows Server", true)) {
                    // Receives the full applicationName, while Details resolves the group from
                    // only the part before the first backslash.
                    return WindowsServer_Edit(resourceName, applicationName);
                }

                if (Gallerel.Libraries.Common.Generic.Strings.Compare(categoryName, "Ping", true)) {
                    var collection = new Collection { Items = [] };

                    return Ping_EditDetails(resourceName, categoryName, applicationName, collection);
                }

                if (Gallerel.Libraries.Common.Generic.Strings.Compare(categoryName, "Network", true)) {
                    var collection = new Collection { Items = [] };

                    return Network_EditThreshold(resourceName, categoryName, applicationName, collection);
                }

                if (Gallerel.Libraries.Common.Generic.Strings.Compare(categoryName, "Memory", true)) {
                    return Memory_EditThreshold(resourceName, categoryName, applicationName);
                }

                if (Gallerel.Libraries.Common.Generic.Strings.Compare(categoryName, "CPU", true)
                    || Gallerel.Libraries.Common.Generic.Strings.Compare(categoryName, "CPU - Core", true)) {
                    return CPU_EditThreshold(resourceName, applicationName);
                }

                if (Gallerel.Libraries.Common.Generic.Strings.Compare(categoryName, "X509 Certificate - Local Machine", true)
                    || Gallerel.Libraries.Common.Generic.Strings.Compare(categoryName, "X509 Certificate - Current User", true)
                    || Gallerel.Libraries.Common.Generic.Strings.Compare(categoryName, "X509 Certificate - Store", true)) {
                    var collection = new Collection { Items = [] };
                    return Certificate_Edit(resourceName, categoryName, applicationName, collection);
                }

                if (Gallerel.Libraries.Common.Generic.Strings.Compare(categoryName, "IIS", true)) {
                    return IIS_DetailsListEdit(resourceName, categoryName, applicationName, "Edit");
                }

                // Reached only when no edit category matched. The null exception argument
                // separates this from the catch below.
                return CreateSafeErrorResponse($"The category '{categoryName}' does not match any edit action categories.", null, resourceName);
            }
            catch (Exception ex) {
                return CreateSafeErrorResponse($"Cannot edit resource '{resourceName}'.", ex, resourceName);
            }
        }

        /// <summary>
        /// Loads a fresh settings model, edits it in place and validates the whole model before
        /// anything is written. For Windows Server it copies four fields from the posted JSON: the
        /// description onto the server entry, and the restart duration and both uptime time spans
        /// onto the group. Lookup and validation failures return error responses directly; every
        /// other path ends in one execute response.
        /// </summary>
        public ApiCollection SaveDescription(string resourceName, string categoryName, string applicationName, string data) {
            var executedActionMessage = new ExecutedActionMessage();

            try {
                // Runs inside the try, unlike in Details and Edit, so a failure here becomes a
                // failed action message rather than an error response.
                StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

                // Edits go to this loaded copy rather than to _settings, so a failed validation
                // leaves the running configuration unchanged.
                var settings = LoadSettings();

                if (Gallerel.Libraries.Common.Generic.Strings.Compare(categoryName, "Windows Server", true)) {
                    // Resolved from the just-loaded model, so the objects edited below belong to
                    // the settings that are validated and written.
                    var (groupConfiguration, windowsServer) = GetGroupAndServerFromApplicationNameFromModel(applicationName, settings);
                    // The posted data is parsed as a whole GroupConfiguration, but only the four
                    // fields assigned below are taken from it.
                    var groupConfiguration1 = JsonConvert.DeserializeObject<GroupConfiguration>(data);

                    if(groupConfiguration != null) {
                        windowsServer.Description = groupConfiguration1.Description;
                        groupConfiguration.RestartDuration = groupConfiguration1.RestartDuration;

                        groupConfiguration.UptimeErrorTimeSpan = groupConfiguration1.UptimeErrorTimeSpan;
                        groupConfiguration.UptimeWarningTimeSpan = groupConfiguration1.UptimeWarningTimeSpan;

                        // Validation covers the entire model, so an invalid setting anywhere also
                        // blocks this save. The errors are joined with ", ": errors A and B give
                        // "A, B".
                        if (!settings.IsValidConfiguration(out var errors)) {
                            return CreateSafeErrorResponse($"Cannot save Windows Server configuration for resource '{resourceName}'. Validation errors: {string.Concat(errors.Select(query => query.ToString()).Aggregate((a, b) => $"{a}, {b}"))}", null, resourceName);
                        }
                        else {
                            // The file is written first. Then _settings is updated from the model
                            // and the source manager is reloaded, so the running service uses the
                            // values just written.
                            Gallerel.Libraries.Service.ServiceApiBase.WriteToSettingsFileJson(settings);
                            Core.UpdateServiceSettingsFromModel(ref _settings, settings);
                            _sourceManager.Reload();
                            executedActionMessage.StatusOk = true;
                            executedActionMessage.Message = $"Successfully saved Windows Server configuration for resource: {resourceName}";
                        }
                    }
                    else {
                        return CreateSafeErrorResponse($"The Application name '{applicationName}' does not match with any one of the currently configured Applications", null, resourceName);
                    }                    
                }
                else if (Gallerel.Libraries.Common.Generic.Strings.Compare(categoryName, "PowerShell", true)) {
                    // The PowerShell handler receives the loaded settings and the raw JSON string.
                    PowerShell_SaveDescription(resourceName, categoryName, applicationName, settings, data);
                }
                else {
                    executedActionMessage.Message = $"Operation not implemented. Cannot find SaveDescription method for Category '{categoryName}'.";
                    executedActionMessage.StatusOk = false;
                }
            }
            catch (Exception ex) {
                // The exception message is appended after a CR LF line break.
                executedActionMessage.Message = $"Cannot save Windows Server settings for Resource '{resourceName}'.\r\n{ex.Message}";
                executedActionMessage.StatusOk = false;
            }

            // The Windows Server success, the not-implemented message and caught exceptions all
            // end in this single response.
            return CreateExecuteResponse(executedActionMessage);
        }

        /// <summary>
        /// Resolves the group and server from the full applicationName and hands both to the
        /// helper. The seconds in the reply come from the group's RestartDuration.
        /// </summary>
        public ApiCollection RestartServer(string resourceName, string categoryName, string applicationName) {
            var executedActionMessage = new ExecutedActionMessage();

            try {
                var (groupConfiguration, windowsServer) = GetGroupAndServerFromApplicationName(applicationName);

                Gallerel.MonitoringAgent.WindowsServer.Helpers.WindowsServerHelper.RestartServer(groupConfiguration, windowsServer);

                executedActionMessage.StatusOk = true;
                executedActionMessage.Message = $"The selected Windows Server will be restarted in {groupConfiguration.RestartDuration} seconds.";

                return CreateExecuteResponse(executedActionMessage);
            }
            catch (ManagementException ex) {
                return CreateSafeErrorResponse($"An error occurred while trying to execute the WMI method on Resource:'{resourceName}'", ex, resourceName);
            }
            catch (Exception ex) {
                return CreateSafeErrorResponse($"An error occurred while trying to restart server. Resource:'{resourceName}'", ex, resourceName);
            }
        }

        #region WindowsServer Actions

        /// <summary>
        /// Builds the same detail items as WindowsServer_Details but renders them with the
        /// "Server_Edit" template. Its own try/catch gives an edit-specific error message.
        /// </summary>
        private ApiCollection WindowsServer_Edit(string resourceName, string applicationName) {
            try {
                var (groupConfiguration, windowsServer) = GetGroupAndServerFromApplicationName(applicationName);

                var items = Gallerel.MonitoringAgent.WindowsServer.Helpers.WindowsServerHelper.WindowsServerDetails(groupConfiguration, windowsServer);

                return CreateDetailsResponse(items, "Server_Edit");
            }
            catch (Exception ex) {
                return CreateSafeErrorResponse($"Cannot edit monitoring for Windows Server '{resourceName}'.", ex, resourceName);
            }
        }

        /// <summary>
        /// Takes the group and server already resolved by Details. The "Server_Details" template
        /// name selects the read-only view.
        /// </summary>
        private ApiCollection WindowsServer_Details(string resourceName, GroupConfiguration group, WindowsServerEntry windowsServer) {
            try {
                var items = Gallerel.MonitoringAgent.WindowsServer.Helpers.WindowsServerHelper.WindowsServerDetails(group, windowsServer);

                return CreateDetailsResponse(items, "Server_Details");
            }
            catch (Exception ex) {
                return CreateSafeErrorResponse($"Cannot retrieve details for Windows Server '{resourceName}'.", ex, resourceName);
            }
        }

        #endregion

        #region Certificate utility methods

        private static void GetCertificateUserDetails(string applicationName, out string user, out string server) {
            server = applicationName;
            user = "N/A";
            if (!string.IsNullOrWhiteSpace(applicationName)) {
                if (applicationName.Contains("\\")) {
                    var regex = new System.Text.RegularExpressions.Regex(@"([^\\]+$)");
                    var match = regex.Match(applicationName);
                    user = match.Value;
                }

                // Anchored at the start, so a name that begins with a backslash matches nothing
                // and gives an empty server string.
                var regex1 = new System.Text.RegularExpressions.Regex(@"^[^\\]+");
                var match1 = regex1.Match(applicationName);
                server = match1.Value;
            }
        }

        /// <summary>
        /// A status that is already Error is returned as is. Otherwise the days left are compared
        /// with strict less-than. With error 7 and warning 30: 5 days gives Error, 20 gives Warning
        /// and 30 keeps the incoming status. A status is never lowered, so an incoming Warning with
        /// 40 days stays Warning.
        /// </summary>
        private static ResourceStatusCode CertificateThresholdEvaluation(ResourceStatusCode expireStatus, int errorTimeSpan, int warningTimeSpan, int daysLeftToExpire) {
            if (expireStatus != ResourceStatusCode.Error) {
                if (daysLeftToExpire < errorTimeSpan) {
                    expireStatus = ResourceStatusCode.Error;
                }
                else if (daysLeftToExpire < warningTimeSpan) {
                    expireStatus = ResourceStatusCode.Warning;
                }
            }

            return expireStatus;
        }

        private static void StoreCertificateResource(string applicationName, string resourceName, Collection collection, GroupConfiguration group, int page) {
            // The server is matched by case-sensitive Equals against the part of applicationName
            // before the first backslash. If nothing matches, windowsServer is null and the filter
            // returns an empty list, so the page still renders with zero certificates.
            var windowsServer = group.Servers.FirstOrDefault(s => s.Name.Equals(applicationName.Split('\\')[0]));
            var allExpiredCertificates = GetFilteredExpiredCertificates(group, resourceName, windowsServer, out var headerName);

            // Sort by ValidTo desc
            allExpiredCertificates.Sort((a, b) => b.ValidTo.CompareTo(a.ValidTo));

            // Build view model for pagination
            var viewModel = BuildCertificateViewModel(allExpiredCertificates, page, 25);

            // Build template data
            var data = BuildCertificateViewData(group, windowsServer, resourceName, viewModel, allExpiredCertificates, headerName, applicationName);

            // Return template
            collection.Template = GetTemplates(["_CommonScripts", "Certificate_View_Expired"]);
            // The caller's collection is filled in place; nothing is returned.
            collection.Items.Add(new Item { Data = data });
        }

        /// <summary>
        /// Filters certificates based on resource name and store location.
        /// </summary>
        private static List<Certificate> GetFilteredExpiredCertificates(
            GroupConfiguration group,
            string resourceName,
            WindowsServerEntry windowsServer,
            out string headerName) {
            // This default header is kept for the local-machine case and for every empty result.
            headerName = "Local Machine Store";

            var expiredCertificates = new List<Certificate>();
            // The ?. makes this null when no server was found, and the check below turns that into
            // an empty list.
            var allExpiredCertificates = windowsServer?.CertificatesUsages.ExpiredCertificates;

            if (allExpiredCertificates == null || allExpiredCertificates.Count == 0) {
                return expiredCertificates;
            }

            // Handle LocalMachine store
            if (group.CertificateUsage.StoreLocationLocalMachine &&
                Gallerel.Libraries.Common.Generic.Strings.Compare(resourceName, ConstantsForCertificates.GetUserFriendlyStoreLocationNameFromEnumValue(System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine), true)) {
                return FilterCertificatesByStoreLocation(allExpiredCertificates, System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine);
            }

            // Handle Account store
            if (resourceName.Contains("\\")) {
                // A count of 2 keeps any further backslashes in the account part: "SRV01\dom\svc"
                // gives machine "SRV01" and account "dom\svc".
                var split = resourceName.Split(new[] { '\\' }, 2);
                var machineName = split[0];
                var accountName = split[1];
                headerName = $"Current User Store ({accountName})";

                // Rejoining the two parts yields the same text as resourceName. It is compared
                // with each certificate's Application.Name.
                var applicationName = $@"{machineName}\{accountName}";
                return FilterCertificatesByAccount(allExpiredCertificates, applicationName);
            }

            return expiredCertificates;
        }

        /// <summary>
        /// Keeps CurrentUser certificates whose store folder equals StoreName.My and whose
        /// Application name matches, ignoring case. Entries with no Application are skipped instead
        /// of being dereferenced. Input order is preserved, and the caller sorts afterwards.
        /// </summary>
        private static List<Certificate> FilterCertificatesByAccount(List<Certificate> certificates, string applicationName) {
            var expiredCertificates = new List<Certificate>();

            for (var i = 0; i < certificates.Count; i++) {
                var certificate = certificates[i];

                if (certificate.CertificateStoreLocation == System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser &&
                    System.Security.Cryptography.X509Certificates.StoreName.My.Equals(certificate.CertificateStoreFolder) &&
                    certificate.Application != null &&
                    Gallerel.Libraries.Common.Generic.Strings.Compare(certificate.Application.Name, applicationName, true)) {
                    expiredCertificates.Add(certificate);
                }
            }

            return expiredCertificates;
        }

        /// <summary>
        /// A plain filter on store location that keeps the input order. The caller sorts the result
        /// by ValidTo.
        /// </summary>
        private static List<Certificate> FilterCertificatesByStoreLocation(List<Certificate> certificates, System.Security.Cryptography.X509Certificates.StoreLocation storeLocation) {
            var expiredCertificates = new List<Certificate>();

            for (var i = 0; i < certificates.Count; i++) {
                if (certificates[i].CertificateStoreLocation == storeLocation) {
                    expiredCertificates.Add(certificates[i]);
                }
            }

            return expiredCertificates;
        }

        /// <summary>
        /// Builds pagination view model for certificates.
        /// </summary>
        private static CertificateStoreDetailsViewModel BuildCertificateViewModel(
            List<Certificate> expiredCertificates,
            int page,
            int numberOfItems) {
            // Pages are 1-based, so page 1 maps to items 0..24 with 25 items per page. Example: 60
            // certificates, page 3 gives from = 50 and to = min(75, 60) = 60, so 10 items. A page
            // past the end makes from exceed to, which yields an empty page.
            var total = expiredCertificates.Count;
            var from = numberOfItems * (page - 1);
            var to = Math.Min((from + numberOfItems), total);

            // Math.Max keeps the capacity from going negative on a page past the end, where to -
            // from is below zero; a negative capacity would throw. In that case the loop below
            // does not run.
            var certificatesForPage = new List<Certificate>(Math.Max(0, to - from));
            for (var i = from; i < to; i++) {
                certificatesForPage.Add(expiredCertificates[i]);
            }

            var viewModel = new CertificateStoreDetailsViewModel {
                ExpiredCertificates = certificatesForPage,
                Pagination = new Gallerel.Libraries.Models.Generic.Mustache.ViewModels.PaginationViewModel(total, page, numberOfItems)
            };

            // Generate page links
            Gallerel.Libraries.Common.Mustache.PageViewModelExtensions.GeneratePages(viewModel.Pagination);

            return viewModel;
        }

        /// <summary>
        /// Builds the data object for the template.
        /// </summary>
        private static object BuildCertificateViewData(
            GroupConfiguration group,
            WindowsServerEntry windowsServer,
            string resourceName,
            CertificateStoreDetailsViewModel viewModel,
            List<Certificate> expiredCertificates,
            string headerName,
            string applicationName) {
            // Repeats the local-machine name test from resourceName alone, without the group flag
            // that the filter also checks.
            var isLocalMachine = Gallerel.Libraries.Common.Generic.Strings.Compare(resourceName, ConstantsForCertificates.GetUserFriendlyStoreLocationNameFromEnumValue(System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine), true);

            var displayName = "N/A";
            // For account resources the text after the first backslash is shown: "SRV01\svc" shows
            // "svc". Contains already guarantees two parts, so the length check is only a guard.
            if (!isLocalMachine && resourceName.Contains("\\")) {
                var parts = resourceName.Split(new[] { '\\' }, 2);
                if (parts.Length == 2) {
                    displayName = parts[1];
                }
            }

            // An anonymous object whose property names are what the template reads, so renaming
            // one changes the template's input. ResourceName and ServiceName both carry
            // resourceName. ResourceCategory is fixed to the store category whichever certificate
            // category was requested. Server fields become empty strings when no server was found.
            return new {

                ResourceName = resourceName,
                group.Name,
                group.Description,
                ResourceCategory = "X509 Certificate - Store",
                WindowsServerDescription = windowsServer?.Description ?? string.Empty,
                WindowsServerAddress = windowsServer?.Address ?? string.Empty,
                WindowsServerName = windowsServer?.Name ?? string.Empty,
                ServiceName = resourceName,
                ApplicationName = applicationName,
                IsStoreLocationLocalMachine = isLocalMachine,
                ViewModel = viewModel,
                NumberOfExpiredCertificates = expiredCertificates.Count,
                HeaderName = headerName,
                CurrentUserDisplayName = displayName,
                ExpirationDateRangeInDaysForExpiredCertificates = group.CertificateUsage.CertificateExpirationDateRange

            };
        }

        /// <summary>
        /// Looks up a per-certificate entry by issuer and subject parsed from resourceName,
        /// ignoring case; the first match wins. If one is found, Settings is replaced and isGlobal
        /// is cleared. If none is found, both ref arguments keep the caller's values.
        /// </summary>
        private void GetSpecificCertificate_Edit(string resourceName, bool isNotVirtual, CertificateUsage certificateUsage, ref object Settings, ref bool isGlobal) {
            Gallerel.MonitoringAgent.WindowsServer.Helpers.CertificateHelper.GetCertificateNamesDetailsFromResourceName(resourceName, out var storeName, out var issuedBy, out var issuedTo);
            var specificCertificate = certificateUsage.SpecificCertificate.FirstOrDefault(c => Gallerel.Libraries.Common.Generic.Strings.Compare(c.IssuedBy, issuedBy, true) && Gallerel.Libraries.Common.Generic.Strings.Compare(c.IssuedTo, issuedTo, true));
            if (specificCertificate != null) {
                // Purpose flags come from this helper, which sees both the group's usage settings
                // and the entry. All other fields are read straight from specificCertificate.
                var purposeSettings = BuildCertificatePurposeEditSettings(certificateUsage, specificCertificate);

                isGlobal = false;

                // UseResourceName2 carries the caller's isNotVirtual value unchanged. The IsGlobal
                // property mirrors the isGlobal flag just cleared.
                Settings = new {
                    specificCertificate.WarningTimeSpan,
                    specificCertificate.ErrorTimeSpan,
                    specificCertificate.Description,
                    IsGlobal = false, // status for differences from global setting for each field
                    UseResourceName2 = isNotVirtual,

                    // Private Key Health Properties
                    specificCertificate.SkipPrivateKeyHealthCheck,
                    specificCertificate.SkipMissingPrivateKeyAlert,
                    specificCertificate.SkipExportableKeyAlert,
                    specificCertificate.SkipWeakKeyLengthAlert,
                    specificCertificate.PrivateKeyHealthNotes,

                    // Weak Cryptography Properties
                    specificCertificate.SkipWeakCryptographyCheck,
                    specificCertificate.SkipSHA1Alert,
                    specificCertificate.SkipMD5Alert,
                    specificCertificate.SkipWeakRSAAlert,
                    specificCertificate.SkipWeakECCAlert,
                    specificCertificate.WeakCryptographyNotes,            // Chain Validation Properties
                    specificCertificate.SkipChainValidation,
                    specificCertificate.SkipUntrustedRootCheck,
                    specificCertificate.SkipPartialChainCheck,
                    specificCertificate.SkipRevocationCheck,
                    specificCertificate.SkipExpiredIntermediateAlert,
                    specificCertificate.AllowSelfSignedCertificates,
                    specificCertificate.RevocationModeIsNoCheck,
                    specificCertificate.RevocationModeIsOnline,
                    specificCertificate.RevocationModeIsOffline,
                    specificCertificate.RevocationFlagIsEndCertificateOnly,
                    specificCertificate.RevocationFlagIsEntireChain,
                    specificCertificate.RevocationFlagIsExcludeRoot,
                    specificCertificate.ChainValidationNotes,

                    // Certificate Purpose Validation Properties
                    purposeSettings.SkipPurposeValidation,
                    purposeSettings.SkipKeyUsageCheck,
                    purposeSettings.SkipAnyPurposeEKUCheck,
                    purposeSettings.SkipServerAuthRequirement,
                    purposeSettings.SkipCodeSigningRequirement,
                    purposeSettings.SkipEKUValidationForCACertificates,
                    specificCertificate.PurposeValidationNotes,

                    // IIS Binding Validation Properties
                    specificCertificate.SkipIISBindingValidation,
                    specificCertificate.SkipIISHostnameMismatchAlert,
                    specificCertificate.SkipMissingBoundCertificateAlert,
                    specificCertificate.SkipExpiredBoundCertificateAlert,
                    specificCertificate.IISBindingNotes,

                    // Duplicate Certificate Detection Properties
                    specificCertificate.SkipDuplicateCheck,
                    specificCertificate.DuplicateDetectionNotes,

                    // Revocation Diagnostics Properties
                    specificCertificate.SkipRevocationDiagnostics,
                    specificCertificate.SkipExpiredCRLAlert,
                    specificCertificate.SkipOCSPFailureAlert,
                    specificCertificate.SkipOCSPTimeoutAlert,
                    specificCertificate.RevocationDiagnosticsNotes

                };
            }
        }

        /// <summary>
        /// Spans longer than 10 days are floored with argument 0, and the rest with argument 1.
        /// Exactly 10 days takes the second branch, because the test is strictly greater.
        /// </summary>
        private static TimeSpan FixPrintTime(TimeSpan ts) {
            if (ts.TotalDays > 10) {
                ts = Gallerel.Libraries.Common.Generic.TimeSpans.Floor(ts, 0);
            }
            else {
                ts = Gallerel.Libraries.Common.Generic.TimeSpans.Floor(ts, 1);
            }

            return ts;
        }

        /// <summary>
        /// Both the impersonation flag and the store location come from the category. The server's
        /// certificates are filtered by both and then matched on store name, issuer and subject
        /// parsed from resourceName. Returns null when the filter leaves nothing, and otherwise
        /// whatever FindMatchingCertificate returns.
        /// </summary>
        private static Certificate GetCertificateFromCertificatesLists(string resourceName, string categoryName, string applicationName, GroupConfiguration group, WindowsServerEntry windowsServer) {
            // Determine impersonation needs
            var isImpersonated = DetermineCertificateImpersonation(categoryName, applicationName, group);
            var storeLocation = DetermineCertificateStoreLocation(categoryName);

            // Get certificates from appropriate store(s)
            var certificates = FilterCertificatesByStoreAndImpersonation(windowsServer, storeLocation, isImpersonated);

            // Early exit if no certificates found
            if (certificates.Count == 0) {
                // Returning here skips parsing the resource name when no certificate could match.
                return null;
            }

            // Find matching certificate
            Gallerel.MonitoringAgent.WindowsServer.Helpers.CertificateHelper.GetCertificateNamesDetailsFromResourceName(resourceName, out var storeName, out var issuedBy, out var issuedTo);
            return FindMatchingCertificate(certificates, storeName, issuedBy, issuedTo);
        }

        /// <summary>
        /// Only the Current User category can be impersonated. The account is the second backslash
        /// segment of applicationName ("A\B\C" gives "B"). Impersonation is needed when it differs,
        /// ignoring case, from the group's CurrentUserDisplayName. With display name "svc",
        /// "SRV01\svc" gives false and "SRV01\other" gives true.
        /// </summary>
        private static bool DetermineCertificateImpersonation(string categoryName, string applicationName, GroupConfiguration group) {
            if (!Gallerel.Libraries.Common.Generic.Strings.Compare(categoryName, "X509 Certificate - Current User", true)) {
                return false;
            }

            var user = applicationName.Split('\\')[1];
            return !Gallerel.Libraries.Common.Generic.Strings.Compare(group.CertificateUsage.CurrentUserDisplayName, user, true);
        }

        #endregion

        #endregion
    }
}
