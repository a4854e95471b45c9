/*
 * Builds the certificate edit and details screens of the monitoring agent's service API as
 * Collection+JSON responses, and holds shared constants and state for the agent. Certificate_Edit
 * takes the group name from the application name, looks up the group, server and matching
 * certificate, and fills one item with the group's certificate settings and the resolved
 * purpose-validation switches. Certificate_Details sends store categories to a paged store
 * listing. Otherwise it finds the single certificate and, in BuildCertificateDetailsResponse,
 * works out an alert status from evaluation, expiration and weak chain cryptography before adding
 * the private key, override, global and chain error sections. Both entry points catch every
 * exception and return an error response.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Design;
using System.Data;
using System.Diagnostics.Eventing.Reader;
using System.Dynamic;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel.Web;
using System.Timers;
using System.Web;
using log4net;
using LazyCache;
using log4net.Repository.Hierarchy;
using Microsoft.Win32.TaskScheduler;
using Gallerel.Libraries.Agents;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Network;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Contracts.ServiceContracts.MonitorAgent;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Service;
using Gallerel.MonitoringAgent.WindowsServer.Contracts;
using Gallerel.MonitoringAgent.WindowsServer.Helpers;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.Metrics;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;
using Gallerel.MonitoringAgent.WindowsServer.WorkerItems;
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.WindowsServer;

/// <summary>
/// Service API for the monitoring agent
/// </summary>
public partial class ServiceApi : MonitoringAgentServiceApiBase,
    IActionsWindowsServer,
    IActionsWindowsServices,
    IActionsWindowsScheduledTasks,
    IActionsEventLog,
    IActionsNetwork,
    IActionsPowerShell,
    IMonitorAgentService_Metrics_DynamicValues,
    IActionsCpu,
    IActionsMemory,
    IActionsDisk,
    IActionsPing,
    IActionsCertificate,
    IActionsIis,
    IActionsDiagnostics
{
    /// <summary>
    /// Timestamp pattern for samples: 24-hour clock to the second, with no fractional seconds and
    /// no UTC offset. It is internal so other parts of the agent can format and parse samples the
    /// same way.
    /// </summary>
    internal const string SampleTimestampFormat = "yyyy-MM-dd HH:mm:ss";
    /// <summary>
    /// Action name and chart presets (chart metric type, line chart with its icon, a past-hour
    /// range, a 10-second refresh and a 200px height) used as defaults for metric graphs.
    /// </summary>
    private const string MetricsGraphActionName = "Metrics_Graph";
    private const string MetricTypeChart = "chart";
    private const string ChartTypeLineIcon = "fa-heart-pulse";
    private const string ChartTypeLine = "line";
    private const string DefaultTimeRange = "past hour";
    private const int DefaultRefreshIntervalSeconds = 10;
    private const string DefaultChartHeight = "200px";
    /// <summary>
    /// Cache key for the configuration entry. It is readonly, so it is fixed once the instance is
    /// built.
    /// </summary>
    private readonly string _configurationCacheKey;
    /// <summary>
    /// Reference to the source manager, held for the whole lifetime of the instance.
    /// </summary>
    private readonly SourceManager
        _sourceManager; // Used to retrieve values to Monitors based on Entries/Nodes

    /// <summary>
    /// Coordinator worker item for the Windows Server work. Unlike the readonly fields it can be
    /// replaced after construction.
    /// </summary>
    private WindowsServerCoordinatorWorkerItem _windowsServerCoordinator;

    /// <summary>
    /// Current extended settings. The field is not readonly, so the settings can be swapped at run
    /// time.
    /// </summary>
    private ExtendedServiceSettings _settings;

    /// <summary>
    /// Cache
    /// </summary>
    internal readonly IAppCache _cache;

    /// <summary>
    /// Metrics manager, created and replaced outside the code shown here.
    /// </summary>
    private MetricsManager _metricsManager;

    /// <summary>
    /// Marked volatile so that a thread reading the flag sees the latest value written by any other
    /// thread without taking a lock.
    /// </summary>
    private volatile bool _metricsInitialized;

    /// <summary>
    /// Gets the certificate edit.
    /// </summary>
    /// <param name="resourceName">Name of the resource.</param>
    /// <param name="categoryName">Category Name.</param>
    /// <param name="applicationName">Application Name.</param>
    /// <param name="collection">The collection.</param>
    /// <returns></returns>
    private ApiCollection Certificate_Edit(string resourceName, string categoryName, string applicationName,
        Collection collection)
    {
        // Every failure below, including a null applicationName in the Split call, ends in the
        // catch and becomes an error response rather than an exception.
        try
        {
            // The group name is the text before the first backslash. For example "WebFarm\web01"
            // gives "WebFarm", and a name with no backslash is used whole.
            string configurationGroupName = applicationName.Split(new[] {'\\'})[0];
            var (group, windowsServer) = GetGroupAndServerFromApplicationName(configurationGroupName);

            // When no group matches, the method skips to the error response that quotes the full
            // application name.
            if (group != null)
            {
                string certificateStoreLocation = string.Empty;
                string certificateStoreName = string.Empty;
                bool sourceIsCertificateStore = true;
                string sourceName = string.Empty;

                // The certificate may be missing. The store and location names then stay empty
                // instead of failing.
                var matchedCertificate = GetCertificateFromCertificatesLists(resourceName, categoryName,
                    applicationName,
                    group, windowsServer);

                if (matchedCertificate != null)
                {
                    certificateStoreName =
                        ConstantsForCertificates.GetUserFriendlyStoreNameFromEnumValue(matchedCertificate
                            .CertificateStoreFolder);

                    certificateStoreLocation =
                        ConstantsForCertificates.GetUserFriendlyStoreLocationNameFromEnumValue(matchedCertificate
                            .CertificateStoreLocation);
                }

                // Store entries describe a whole store, not one certificate, so they are labelled
                // with a fixed source name and never marked as missing. Any other category uses
                // the resource name as its source.
                if (Strings.Compare(categoryName, "X509 Certificate - Store", true))
                {
                    sourceIsCertificateStore = false;
                    sourceName = "Global Certificate Configuration";
                }
                else
                {
                    sourceName = resourceName;
                }

                // Only a single-certificate entry whose certificate was not found counts as
                // missing. For example, a store category with no match gives false, while a
                // specific resource with no match gives true.
                var isMissingResource = matchedCertificate == null && sourceIsCertificateStore;
                // Starts as true and may be changed by GetSpecificCertificate_Edit, which receives
                // it by ref. The final value goes into the item, separately from the fixed true
                // inside data.
                bool validateCertificatePurpose = true;
                string certificateMissingMessage = string.Empty;

                if (isMissingResource)
                {
                    certificateMissingMessage =
                        "This certificate is currently unavailable. It may have been deleted, expired and removed, or the certificate stores are no longer being monitored. You can remove this specific configuration to stop monitoring it, or check your certificate store settings.";
                }

                // Group-level purpose switches with no per-certificate override. They feed the
                // purpose* fields of the payload below.
                var purposeSettings =
                    BuildCertificatePurposeEditSettings(group.CertificateUsage);

                // Anonymous payload of the group's settings for the edit form. It is typed as
                // object so that GetSpecificCertificate_Edit can replace it by ref.
                object data = new
                {
                    errorTimeSpan = group.CertificateUsage.ErrorTimeSpan,
                    warningTimeSpan = group.CertificateUsage.WarningTimeSpan,
                    expireText = group.CertificateUsage.Description,
                    validateCertificatePurpose = true,
                    sourceIsCertificateStore = sourceIsCertificateStore,

                    // Private Key Health Monitoring
                    monitorPrivateKeyHealth = !group.CertificateUsage.MonitorPrivateKeyHealth,
                    alertOnMissingPrivateKey = !group.CertificateUsage.AlertOnMissingPrivateKey,
                    alertOnExportablePrivateKey = !group.CertificateUsage.AlertOnExportablePrivateKey,
                    alertOnWeakKeyLength = false,
                    // Weak Key/Algorithm Detection
                    detectWeakCryptography = !group.CertificateUsage.DetectWeakCryptography,
                    alertOnSHA1 = !group.CertificateUsage.AlertOnSHA1,
                    alertOnMD5 = !group.CertificateUsage.AlertOnMD5,
                    alertOnWeakRSA = !group.CertificateUsage.AlertOnWeakRSA,
                    alertOnWeakECC = false,

                    // Certificate Chain Validation
                    enhancedChainValidation = !group.CertificateUsage.EnhancedChainValidation,
                    alertOnUntrustedRoot = !group.CertificateUsage.AlertOnUntrustedRoot,
                    alertOnPartialChain = !group.CertificateUsage.AlertOnPartialChain,
                    alertOnRevocationFailure = !group.CertificateUsage.AlertOnRevocationFailure,
                    alertOnExpiredIntermediate = !group.CertificateUsage.AlertOnExpiredIntermediate,
                    allowSelfSignedCertificates = group.CertificateUsage.AllowSelfSignedCertificates,
                    revocationModeOffline = group.CertificateUsage.RevocationMode == X509RevocationMode.NoCheck,
                    revocationModeOnline = group.CertificateUsage.RevocationMode == X509RevocationMode.Online,
                    revocationModeOfflineCRL = group.CertificateUsage.RevocationMode == X509RevocationMode.Offline,
                    revocationFlagEndCertificateOnly =
                        group.CertificateUsage.RevocationFlag == X509RevocationFlag.EndCertificateOnly,
                    revocationFlagEntireChain =
                        group.CertificateUsage.RevocationFlag == X509RevocationFlag.EntireChain,
                    revocationFlagExcludeRoot = group.CertificateUsage.RevocationFlag == X509RevocationFlag.ExcludeRoot,

                    // Certificate Purpose and Usage Validation
                    purposeSkipValidation = purposeSettings.SkipPurposeValidation,
                    purposeSkipKeyUsageCheck = purposeSettings.SkipKeyUsageCheck,
                    purposeSkipAnyPurposeEKUCheck = purposeSettings.SkipAnyPurposeEKUCheck,
                    purposeSkipServerAuthRequirement = purposeSettings.SkipServerAuthRequirement,
                    purposeSkipCodeSigningRequirement = purposeSettings.SkipCodeSigningRequirement,
                    purposeSkipEKUValidationForCACertificates = purposeSettings.SkipEKUValidationForCACertificates,

                    // IIS Certificate Binding Validation
                    monitorIISCertificateBindings = !group.CertificateUsage.MonitorIISCertificateBindings,
                    alertOnHostnameMismatch = !group.CertificateUsage.AlertOnHostnameMismatch,
                    alertOnMissingBoundCertificate = !group.CertificateUsage.AlertOnMissingBoundCertificate,
                    alertOnExpiredBoundCertificate = !group.CertificateUsage.AlertOnExpiredBoundCertificate,

                    detectDuplicateCertificates = !group.CertificateUsage.DetectDuplicateCertificates,

                    // Advanced Certificate Revocation Checking
                    enhancedRevocationChecking = !group.CertificateUsage.EnhancedRevocationChecking,
                    alertOnExpiredCRL = !group.CertificateUsage.AlertOnExpiredCRL,
                    alertOnOCSPFailure = !group.CertificateUsage.AlertOnOCSPFailure,
                    isReadOnly = false
                };

                // Per-certificate settings are applied only when the group lists specific
                // certificates and the entry is a single certificate. Store entries always show
                // the group values.
                if (group.CertificateUsage.SpecificCertificate != null &&
                    group.CertificateUsage.SpecificCertificate.Count > 0 && sourceIsCertificateStore)
                {
                    GetSpecificCertificate_Edit(resourceName, sourceIsCertificateStore,
                        group.CertificateUsage,
                        ref data, ref validateCertificatePurpose);
                }

                // Gets the display user name and the computer name from the application name, for
                // the form header.
                GetCertificateUserDetails(applicationName, out var displayUserName, out var computerName);

                // One item carries the settings payload, identifying fields and flags.
                // isAggregateGroup is true when the group covers more than one server.
                collection.Items.Add(new Item
                {
                    Data = new
                    {
                        data,
                        configurationGroupName = group.Name,
                        configurationGroupDescription = group.Description,
                        isAggregateGroup = group.Servers.Count > 1,
                        sourceName,
                        resourceName,
                        resourceAddress = windowsServer.Address,
                        resourceDescription = windowsServer.Description,
                        sourceIsCertificateStore,
                        certificateStoreName,
                        certificateStoreLocation,
                        displayUserName,
                        computerName,
                        resourceCategory = categoryName,
                        validateCertificatePurpose,
                        isMissingResource,
                        certificateMissingMessage
                    }
                });

                // The common scripts template is listed before the edit template, so shared
                // scripts are in place for the form.
                collection.Template = GetTemplates(new List<string>
                {
                    "_CommonScripts",
                    "Certificate_Edit"
                });

                return Response_Ok_WithEtag(collection);
            }

            return CreateSafeErrorResponse("The Application: '" + applicationName +
                                           "' does not match with any one of the Applications in current configuration.",
                null, resourceName);
        }
        catch (Exception ex)
        {
            return CreateSafeErrorResponse($"Cannot edit resource: '{resourceName}'", ex, resourceName);
        }
    }

    /// <summary>
    /// Merges group purpose settings with optional per-certificate overrides into the skip switches
    /// the edit form shows. Turning off ValidateCertificatePurpose forces every check to skipped.
    /// For example, with ValidateCertificatePurpose true and AlertOnMissingKeyUsage false, only
    /// SkipKeyUsageCheck becomes true.
    /// </summary>
    private static CertificatePurposeEditSettings BuildCertificatePurposeEditSettings(
        CertificateUsage certificateUsage, SpecificCertificate specificCertificate = null)
    {
        if (certificateUsage == null)
        {
            throw new ArgumentNullException(nameof(certificateUsage));
        }

        // The master switch is inverted once here and then combined with OR into each check, so
        // disabling validation skips them all.
        bool skipPurposeValidation = !certificateUsage.ValidateCertificatePurpose;
        var settings = new CertificatePurposeEditSettings
        {
            SkipPurposeValidation = skipPurposeValidation,
            SkipKeyUsageCheck = skipPurposeValidation || !certificateUsage.AlertOnMissingKeyUsage,
            SkipAnyPurposeEKUCheck = skipPurposeValidation || !certificateUsage.AlertOnAnyPurposeEKU,
            SkipServerAuthRequirement = skipPurposeValidation || !certificateUsage.RequireServerAuthForWebCertificates,
            SkipCodeSigningRequirement = skipPurposeValidation || !certificateUsage.RequireCodeSigningForExecutables,
            SkipEKUValidationForCACertificates = !skipPurposeValidation && certificateUsage.SkipEKUValidationForCACertificates
        };

        // Overrides are applied before normalisation, so an override that turns
        // SkipPurposeValidation on still forces every check off afterwards.
        if (specificCertificate != null)
        {
            ApplySpecificCertificatePurposeOverrides(settings, specificCertificate);
        }

        // Must run last. For example, a group with validation on and an override with
        // SkipPurposeValidation = true ends with all four checks skipped and the CA exemption
        // false.
        NormalizeSkippedPurposeValidation(settings);
        return settings;
    }

    /// <summary>
    /// Each nullable override replaces the value already computed only when it has a value. A null
    /// keeps the group-derived value.
    /// </summary>
    private static void ApplySpecificCertificatePurposeOverrides(
        CertificatePurposeEditSettings settings,
        SpecificCertificate specificCertificate)
    {
        settings.SkipPurposeValidation = specificCertificate.SkipPurposeValidation ?? settings.SkipPurposeValidation;
        settings.SkipKeyUsageCheck = specificCertificate.SkipKeyUsageCheck ?? settings.SkipKeyUsageCheck;
        settings.SkipAnyPurposeEKUCheck = specificCertificate.SkipAnyPurposeEKUCheck ?? settings.SkipAnyPurposeEKUCheck;
        settings.SkipServerAuthRequirement = specificCertificate.SkipServerAuthRequirement ?? settings.SkipServerAuthRequirement;
        settings.SkipCodeSigningRequirement = specificCertificate.SkipCodeSigningRequirement ?? settings.SkipCodeSigningRequirement;
        settings.SkipEKUValidationForCACertificates =
            specificCertificate.SkipEKUValidationForCACertificates ?? settings.SkipEKUValidationForCACertificates;
    }

    /// <summary>
    /// Keeps the settings consistent: once purpose validation is skipped, every individual check is
    /// reported as skipped and the CA exemption as off. When validation is not skipped, it leaves
    /// the settings unchanged.
    /// </summary>
    private static void NormalizeSkippedPurposeValidation(CertificatePurposeEditSettings settings)
    {
        if (!settings.SkipPurposeValidation)
        {
            return;
        }

        settings.SkipKeyUsageCheck = true;
        settings.SkipAnyPurposeEKUCheck = true;
        settings.SkipServerAuthRequirement = true;
        settings.SkipCodeSigningRequirement = true;
        settings.SkipEKUValidationForCACertificates = false;
    }

    /// <summary>
    /// Gets the certificate details.
    /// </summary>
    /// <param name="resourceName">Name of the resource.</param>
    /// <param name="categoryName">Category Name.</param>
    /// <param name="applicationName">Application name.</param>
    /// <param name="collection">The collection.</param>
    /// <param name="group">The group.</param>
    /// <param name="windowsServer">The server.</param>
    /// <param name="page">The zero-based page of the certificate stores listing.</param>
    private ApiCollection Certificate_Details(string resourceName, string categoryName, string applicationName,
        Collection collection, GroupConfiguration group, WindowsServerEntry windowsServer, int page)
    {
        // Errors from either branch are caught and returned as an error response naming the
        // resource.
        try
        {
            // Store categories list the store's certificates page by page, using the zero-based
            // page. No single-certificate lookup is done for them.
            if (Strings.Compare(categoryName, "X509 Certificate - Store", true))
            {
                StoreCertificateResource(applicationName, resourceName, collection, group, page);
                return Response_Ok_WithEtag(collection);
            }

            var matchedCertificate = GetCertificateFromCertificatesLists(resourceName, categoryName,
                applicationName,
                group, windowsServer);

            if (matchedCertificate != null)
            {
                return BuildCertificateDetailsResponse(resourceName, categoryName, applicationName, collection, group,
                    windowsServer, matchedCertificate);
            }

            // A certificate that is configured but not found gets its own not-found response
            // instead of an exception.
            return HandleCertificateNotFound(resourceName, windowsServer);
        }
        catch (Exception ex)
        {
            return CreateSafeErrorResponse($"Cannot provide details for certificate resource: '{resourceName}'.", ex,
                resourceName);
        }
    }

    /// <summary>
    /// Builds the details item for a found certificate. The order matters: the chain view fills the
    /// certificates list and chain status, the alert status uses both, the icon follows the final
    /// status, and the private key section reads the alert's final text.
    /// </summary>
    private ApiCollection BuildCertificateDetailsResponse(string resourceName, string categoryName,
        string applicationName,
        Collection collection, GroupConfiguration group, WindowsServerEntry windowsServer,
        Certificate matchedCertificate)
    {
        var certificateAlert = new CertificateAlert();
        var certificates = new List<CertificateChainElement>();

        // Gives the error and warning thresholds, remarks and any per-certificate override entry
        // that applies to this certificate.
        GetTimeSpansForMatchedCertificate(group, matchedCertificate, out var errorTimeSpan, out var warningTimeSpan,
            out var resourceRemarks, out var specificCertificate);

        // Start values for the chain view. status and statusInformation are filled in by
        // CreateCertificateChainView through ref.
        bool chainStatus = true;
        var status = X509ChainStatusFlags.NoError;
        var statusInformation = string.Empty;

        CreateCertificateChainView(ref status, ref statusInformation, matchedCertificate, certificates, ref chainStatus);

        BuildCertificateAlertStatus(matchedCertificate, group, certificates, status, statusInformation, errorTimeSpan,
            warningTimeSpan, certificateAlert);

        GetCertificateUserDetails(applicationName, out var displayUserName, out var computerName);

        // Called only after BuildCertificateAlertStatus has set the final ExpireStatus, so the
        // icon matches it.
        certificateAlert.SetIcon();

        // Must follow the status step, because BuildPrivateKeyInfo chooses its alert from the
        // alert's ExpireStatus and LogText.
        var privateKeyInfo = BuildPrivateKeyInfo(group, matchedCertificate, certificateAlert);
        var overrideSettings = BuildOverrideSettings(specificCertificate);
        var globalSettings = BuildGlobalSettings(group, specificCertificate);
        List<object> chainErrorsList = BuildChainErrorsList(matchedCertificate);

        // Location name for display, taken from the certificate's store location enum.
        var certificateStoreLocation =
            ConstantsForCertificates.GetUserFriendlyStoreLocationNameFromEnumValue(
                matchedCertificate.CertificateStoreLocation);

        var data = BuildCertificateDetailsData(group, windowsServer,
            matchedCertificate, resourceName, categoryName, resourceRemarks, certificateStoreLocation,
            displayUserName, computerName, certificateAlert, certificates,
            privateKeyInfo, globalSettings, overrideSettings, chainErrorsList);

        // The common scripts template is listed first, then the details template.
        collection.Template = GetTemplates(new List<string>
        {
            "_CommonScripts",
            "Certificate_Details"
        });

        collection.Items.Add(new Item
        {
            Data = data
        });

        return Response_Ok_WithEtag(collection);
    }

    /// <summary>
    /// Combines three checks into the alert. The full evaluation runs first, then the expiration
    /// thresholds are applied to the alert, and then weak algorithms are collected from the chain.
    /// The final status and text are chosen in ApplyCertificateStatusAndMessages.
    /// </summary>
    private static void BuildCertificateAlertStatus(Certificate matchedCertificate, GroupConfiguration group,
        List<CertificateChainElement> certificates, X509ChainStatusFlags status, string statusInformation,
        int errorTimeSpan, int warningTimeSpan, CertificateAlert certificateAlert)
    {

        ResourceStatusCode evaluationStatus = CertificateHelper.EvaluateCertificate(
            matchedCertificate,
            group.CertificateUsage,
            out string evaluationLogText);

        // Runs before ApplyCertificateStatusAndMessages, which reads any status and text this step
        // leaves on the alert. A Warning evaluation then cannot overwrite an Error that is already
        // there, and the default success text is only used when no text is present.
        EvaluateCertificateExpiration(matchedCertificate, status, statusInformation, errorTimeSpan, warningTimeSpan,
            certificateAlert);

        var chainCryptoIssues = CollectChainCryptographyIssues(group, certificates);

        ApplyCertificateStatusAndMessages(evaluationStatus, evaluationLogText, chainCryptoIssues, group, errorTimeSpan, warningTimeSpan, certificateAlert);
    }

    /// <summary>
    /// Lists chain elements with weak signature algorithms, one string each, such as "'Name' (Root
    /// CA) uses MD5". The list is empty when weak-crypto detection is off or CertificateUsage is
    /// null.
    /// </summary>
    private static List<string> CollectChainCryptographyIssues(GroupConfiguration group,
        List<CertificateChainElement> certificates)
    {
        var chainCryptoIssues = new List<string>();
        if (group.CertificateUsage?.DetectWeakCryptography == true)
        {
            foreach (var chainElement in certificates)
            {
                if (chainElement.IsWeakSignatureAlgorithm)
                {
                    var elementTypeLabel = GetChainElementTypeLabel(chainElement);
                    chainCryptoIssues.Add($"'{chainElement.Name}' ({elementTypeLabel}) uses {chainElement.HashAlgorithm}");
                }
            }
        }

        return chainCryptoIssues;
    }

    /// <summary>
    /// Labels a chain element from substrings of its type, case-sensitively. "root" is checked
    /// before "chain", so a type that contains both is labelled Root CA. Anything else is a plain
    /// Certificate.
    /// </summary>
    private static string GetChainElementTypeLabel(CertificateChainElement chainElement)
    {
        if (chainElement.Type.Contains("root"))
        {
            return "Root CA";
        }

        if (chainElement.Type.Contains("chain"))
        {
            return "Intermediate CA";
        }

        return "Certificate";
    }

    /// <summary>
    /// Precedence: a non-OK evaluation wins. Otherwise weak chain crypto gives a Warning. Otherwise
    /// an empty text gets the default success message. A text left by the expiration step is kept
    /// as it is.
    /// </summary>
    private static void ApplyCertificateStatusAndMessages(ResourceStatusCode evaluationStatus,
        string evaluationLogText, List<string> chainCryptoIssues, GroupConfiguration group,
        int errorTimeSpan, int warningTimeSpan, CertificateAlert certificateAlert)
    {
        if (evaluationStatus != ResourceStatusCode.OK)
        {
            ApplyEvaluationStatus(evaluationStatus, evaluationLogText, chainCryptoIssues, certificateAlert);
            return;
        }

        // Reached only when the evaluation is OK. For example, two weak elements give status
        // Warning and the text "Certificate chain has weak cryptography: a, b".
        if (chainCryptoIssues.Count > 0)
        {
            certificateAlert.ExpireStatus = ResourceStatusCode.Warning;
            certificateAlert.LogText = "Certificate chain has weak cryptography: " + string.Join(", ", chainCryptoIssues);
            return;
        }

        if (string.IsNullOrWhiteSpace(certificateAlert.LogText))
        {
            SetDefaultSuccessMessage(group, errorTimeSpan, warningTimeSpan, certificateAlert);
        }
    }

    /// <summary>
    /// Error always replaces the alert's status and text. Warning replaces them only when the alert
    /// is not already Error. Any other non-OK code leaves the alert unchanged.
    /// </summary>
    private static void ApplyEvaluationStatus(ResourceStatusCode evaluationStatus, string evaluationLogText,
        List<string> chainCryptoIssues, CertificateAlert certificateAlert)
    {
        if (evaluationStatus == ResourceStatusCode.Error ||
            (evaluationStatus == ResourceStatusCode.Warning && certificateAlert.ExpireStatus != ResourceStatusCode.Error))
        {
            certificateAlert.ExpireStatus = evaluationStatus;
            certificateAlert.LogText = evaluationLogText;
            // Chain findings are appended unless the evaluation text already contains the
            // lower-case word "chain", which avoids reporting chain problems twice.
            if (chainCryptoIssues.Count > 0 && !evaluationLogText.Contains("chain"))
            {
                certificateAlert.LogText += ". Certificate chain: " + string.Join(", ", chainCryptoIssues);
            }
        }
    }

    /// <summary>
    /// Builds the OK message, adding a chain-validation note when enhanced chain validation is on.
    /// The result of ThresholdEvaluationLogText, given the two thresholds, then becomes the final
    /// text.
    /// </summary>
    private static void SetDefaultSuccessMessage(GroupConfiguration group, int errorTimeSpan, int warningTimeSpan,
        CertificateAlert certificateAlert)
    {
        certificateAlert.LogText = "Certificate is OK";
        if (group.CertificateUsage?.EnhancedChainValidation ?? false)
        {
            certificateAlert.LogText += ". Certificate chain validation passed - no issues detected";
        }

        certificateAlert.LogText = certificateAlert.ThresholdEvaluationLogText(errorTimeSpan, warningTimeSpan);
    }

    /// <summary>
    /// Returns null when private key health monitoring is off or CertificateUsage is null, so the
    /// view can hide the section. Otherwise it returns display values for the key.
    /// </summary>
    private static object BuildPrivateKeyInfo(GroupConfiguration group,
        Certificate matchedCertificate,
        CertificateAlert certificateAlert)
    {
        if (group.CertificateUsage?.MonitorPrivateKeyHealth != true)
        {
            return null;
        }

        // Only an Error status uses the danger styling. Every other status, OK included, uses the
        // warning styling.
        var privateKeyAlertClass = certificateAlert.ExpireStatus == ResourceStatusCode.Error
            ? "alert-danger"
            : "alert-warning";
        var privateKeyIcon = certificateAlert.ExpireStatus == ResourceStatusCode.Error
            ? "far fa-times-circle"
            : "far fa-exclamation-triangle";

        // A private key alert is shown only when the alert text mentions "private key" or
        // "exportable", ignoring case. The alert then repeats the whole alert text.
        bool hasPrivateKeyAlert = !string.IsNullOrWhiteSpace(certificateAlert.LogText) &&
                                  (certificateAlert.LogText.IndexOf("private key",
                                       StringComparison.OrdinalIgnoreCase) >= 0 ||
                                   certificateAlert.LogText.IndexOf("exportable",
                                       StringComparison.OrdinalIgnoreCase) >= 0);

        // Certificates outside the Personal (My) store often have no private key, so the
        // missing-key warning below is shown only for those.
        bool isPersonalStore = matchedCertificate.CertificateStoreFolder == StoreName.My;

        return new
        {
            hasPrivateKey = matchedCertificate.HasPrivateKey ? "Yes" : "No",
            hasPrivateKeyFlag = matchedCertificate.HasPrivateKey,
            isPrivateKeyAccessible = matchedCertificate.IsPrivateKeyAccessible ? "Yes" : "No",
            isPrivateKeyExportable = matchedCertificate.IsPrivateKeyExportable ? "Yes" : "No",
            isPrivateKeyExportableClass =
                matchedCertificate.IsPrivateKeyExportable ? "text-warning" : "text-success",
            privateKeyStorageLocation =
                matchedCertificate.PrivateKeyStorageLocation ?? "Not Available",
            privateKeyLength = matchedCertificate.PrivateKeyLength,
            privateKeyAlgorithm =
                matchedCertificate.PrivateKeyAlgorithm ?? "N/A",
            isPersonalStore = isPersonalStore,
            storeDisplayName =
                ConstantsForCertificates.GetUserFriendlyStoreNameFromEnumValue(
                    matchedCertificate.CertificateStoreFolder),
            showMissingKeyWarning = !isPersonalStore && !matchedCertificate.HasPrivateKey,
            alert = hasPrivateKeyAlert
                ? new
                {
                    iconClass = privateKeyAlertClass,
                    icon = privateKeyIcon,
                    message = certificateAlert.LogText
                }
                : null
        };
    }

    /// <summary>
    /// With no per-certificate entry it returns just hasOverrides = false. Otherwise it copies
    /// every override, unset ones included, and sets hasOverrides to true.
    /// </summary>
    private static object BuildOverrideSettings(SpecificCertificate specificCertificate)
    {
        if (specificCertificate == null)
        {
            return new {hasOverrides = false};
        }

        return new
        {
            overrideSkipPrivateKeyHealthCheck = specificCertificate.SkipPrivateKeyHealthCheck,
            overrideSkipMissingPrivateKeyAlert = specificCertificate.SkipMissingPrivateKeyAlert,
            overrideSkipExportableKeyAlert = specificCertificate.SkipExportableKeyAlert,
            overrideSkipWeakKeyLengthAlert = specificCertificate.SkipWeakKeyLengthAlert,
            overridePrivateKeyHealthNotes = specificCertificate.PrivateKeyHealthNotes,
            overrideSkipWeakCryptographyCheck = specificCertificate.SkipWeakCryptographyCheck,
            overrideSkipSHA1Alert = specificCertificate.SkipSHA1Alert,
            overrideSkipMD5Alert = specificCertificate.SkipMD5Alert,
            overrideSkipWeakRSAAlert = specificCertificate.SkipWeakRSAAlert,
            overrideSkipWeakECCAlert = specificCertificate.SkipWeakECCAlert,
            overrideWeakCryptographyNotes = specificCertificate.WeakCryptographyNotes,
            overrideSkipChainValidation = specificCertificate.SkipChainValidation,
            overrideSkipUntrustedRootCheck = specificCertificate.SkipUntrustedRootCheck,
            overrideSkipPartialChainCheck = specificCertificate.SkipPartialChainCheck,
            overrideSkipRevocationCheck = specificCertificate.SkipRevocationCheck,
            overrideSkipExpiredIntermediateAlert = specificCertificate.SkipExpiredIntermediateAlert,
            overrideAllowSelfSignedCertificates = specificCertificate.AllowSelfSignedCertificates,
            overrideRevocationMode = specificCertificate.RevocationMode,
            overrideRevocationFlag = specificCertificate.RevocationFlag,
            overrideChainValidationNotes = specificCertificate.ChainValidationNotes,
            overrideSkipPurposeValidation = specificCertificate.SkipPurposeValidation,
            overrideSkipKeyUsageCheck = specificCertificate.SkipKeyUsageCheck,
            overrideSkipAnyPurposeEKUCheck = specificCertificate.SkipAnyPurposeEKUCheck,
            overrideSkipServerAuthRequirement = specificCertificate.SkipServerAuthRequirement,
            overrideSkipCodeSigningRequirement = specificCertificate.SkipCodeSigningRequirement,
            overrideSkipEKUValidationForCACertificates = specificCertificate.SkipEKUValidationForCACertificates,
            overridePurposeValidationNotes = specificCertificate.PurposeValidationNotes,
            overrideSkipIISBindingValidation = specificCertificate.SkipIISBindingValidation,
            overrideSkipIISHostnameMismatchAlert = specificCertificate.SkipIISHostnameMismatchAlert,
            overrideSkipMissingBoundCertificateAlert = specificCertificate.SkipMissingBoundCertificateAlert,
            overrideSkipExpiredBoundCertificateAlert = specificCertificate.SkipExpiredBoundCertificateAlert,
            overrideIISBindingNotes = specificCertificate.IISBindingNotes,
            overrideSkipDuplicateCheck = specificCertificate.SkipDuplicateCheck,
            overrideDuplicateDetectionNotes = specificCertificate.DuplicateDetectionNotes,
            overrideSkipRevocationDiagnostics = specificCertificate.SkipRevocationDiagnostics,
            overrideSkipExpiredCRLAlert = specificCertificate.SkipExpiredCRLAlert,
            overrideSkipOCSPFailureAlert = specificCertificate.SkipOCSPFailureAlert,
            overrideSkipOCSPTimeoutAlert = specificCertificate.SkipOCSPTimeoutAlert,
            overrideRevocationDiagnosticsNotes = specificCertificate.RevocationDiagnosticsNotes,
            hasOverrides = true
        };
    }

    /// <summary>
    /// Returns the group-wide certificate settings for comparison with the overrides, or null when
    /// the group has no CertificateUsage.
    /// </summary>
    private static object BuildGlobalSettings(GroupConfiguration group,
        SpecificCertificate specificCertificate)
    {
        if (group.CertificateUsage == null)
        {
            return null;
        }

        return new
        {
            monitorPrivateKeyHealth = group.CertificateUsage.MonitorPrivateKeyHealth,
            alertOnMissingPrivateKey = group.CertificateUsage.AlertOnMissingPrivateKey,
            alertOnExportablePrivateKey = group.CertificateUsage.AlertOnExportablePrivateKey,
            minimumPrivateKeyLength = group.CertificateUsage.MinimumPrivateKeyLength,
            detectWeakCryptography = group.CertificateUsage.DetectWeakCryptography,
            alertOnMD5 = group.CertificateUsage.AlertOnMD5,
            alertOnSHA1 = group.CertificateUsage.AlertOnSHA1,
            alertOnWeakRSA = group.CertificateUsage.AlertOnWeakRSA,
            minimumRSAKeySize = group.CertificateUsage.MinimumRSAKeySize,
            minimumECCKeySize = group.CertificateUsage.MinimumECCKeySize,
            enhancedChainValidation = group.CertificateUsage.EnhancedChainValidation,
            alertOnUntrustedRoot = group.CertificateUsage.AlertOnUntrustedRoot,
            alertOnPartialChain = group.CertificateUsage.AlertOnPartialChain,
            alertOnExpiredIntermediate = group.CertificateUsage.AlertOnExpiredIntermediate,
            alertOnRevocationFailure = group.CertificateUsage.AlertOnRevocationFailure,
            allowSelfSignedCertificates = group.CertificateUsage.AllowSelfSignedCertificates,
            revocationMode = group.CertificateUsage.RevocationMode.ToString(),
            revocationFlag = group.CertificateUsage.RevocationFlag.ToString(),
            validateCertificatePurpose = group.CertificateUsage.ValidateCertificatePurpose,
            alertOnMissingKeyUsage = group.CertificateUsage.AlertOnMissingKeyUsage,
            alertOnAnyPurposeEKU = group.CertificateUsage.AlertOnAnyPurposeEKU,
            requireServerAuthForWebCertificates = group.CertificateUsage.RequireServerAuthForWebCertificates,
            requireCodeSigningForExecutables = group.CertificateUsage.RequireCodeSigningForExecutables,
            skipEKUValidationForCACertificates = group.CertificateUsage.SkipEKUValidationForCACertificates,
            monitorIISCertificateBindings = group.CertificateUsage.MonitorIISCertificateBindings,
            alertOnMissingBoundCertificate = group.CertificateUsage.AlertOnMissingBoundCertificate,
            alertOnExpiredBoundCertificate = group.CertificateUsage.AlertOnExpiredBoundCertificate,
            alertOnHostnameMismatch = group.CertificateUsage.AlertOnHostnameMismatch,
            detectDuplicateCertificates = group.CertificateUsage.DetectDuplicateCertificates,
            maxAllowedDuplicates = group.CertificateUsage.MaxAllowedDuplicates,
            alertOnDuplicatesWithPrivateKey = group.CertificateUsage.AlertOnDuplicatesWithPrivateKey,
            alertOnDuplicatesAcrossStores = group.CertificateUsage.AlertOnDuplicatesAcrossStores,
            enhancedRevocationChecking = group.CertificateUsage.EnhancedRevocationChecking,
            alertOnExpiredCRL = group.CertificateUsage.AlertOnExpiredCRL,
            alertOnOCSPFailure = group.CertificateUsage.AlertOnOCSPFailure,
            ocspTimeoutThresholdMs = group.CertificateUsage.OCSPTimeoutThresholdMs,
            errorTimeSpan = group.CertificateUsage.ErrorTimeSpan,
            warningTimeSpan = group.CertificateUsage.WarningTimeSpan,
            expireText = group.CertificateUsage.Description,
            hasSpecificOverrides = specificCertificate != null
        };
    }

    /// <summary>
    /// Converts the certificate's chain errors into view objects, filling in text for missing
    /// fields. Severity defaults to "Warning".
    /// </summary>
    private static List<object> BuildChainErrorsList(Certificate matchedCertificate)
    {
        List<object> chainErrorsList = matchedCertificate.ChainErrors?.Select(ce => new
        {
            errorType = ce.ErrorType ?? "Unknown",
            errorMessage = ce.ErrorMessage ?? "No details available",
            affectedCertificate = ce.AffectedCertificate ?? "Unknown",
            severity = ce.Severity ?? "Warning",
            recommendation = ce.Recommendation ?? "No recommendation available",
            severityClass = ce.SeverityClass,
            severityIcon = ce.SeverityIcon
        }).Cast<object>().ToList();
        // A null ChainErrors gives an empty list, so the view always receives a list.
        chainErrorsList ??= new List<object>();

        return chainErrorsList;
    }
}
