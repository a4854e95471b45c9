/*
 * Holds shared compile-time constants for the Windows server monitoring agent: regex patterns,
 * setting keys, UI labels and descriptions, HTTP verbs, formats, diagnostics paging limits, WMI
 * namespaces, severities and hash algorithm names. Because these are const fields, their values
 * are copied into calling code when it is compiled. They are also usable as attribute arguments,
 * which the service contracts rely on for HttpMethodPost.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models
{
    /// <summary>
    /// ResourceNameMatchingRegex splits a name of the form "[x] - Issued By: y / Issued To: z".
    /// Group 1 is the bracketed text, group 2 the issuer, which is captured lazily up to an
    /// optional space and the slash, and group 3 the rest. For example, "[My] - Issued By: CA /
    /// Issued To: host" yields "My", "CA" and "host".
    /// </summary>
    public static class Constants
    {
        // ReSharper disable once InconsistentNaming
        public const string ResourceNameMatchingRegex =
            @"^\[(.*?)\]\s-\sIssued\sBy\:\s?(.*?)\s?\/\sIssued\sTo\:\s?(.*)?";

        /// <summary>
        /// Shown with its label to explain the warning threshold, which is a number of days before
        /// expiry.
        /// </summary>
        public const string WarningTimeSpanDescription =
            "This indicates the allowed time span in days before a certificate expires. Once the specified value is breached, a Warning alert is triggered";

        /// <summary>
        /// Same wording as the warning description, except that a breach raises an Error alert.
        /// </summary>
        public const string ErrorTimeSpanDescription =
            "This indicates the allowed time span in days before a certificate expires. Once the specified value is breached, an Error alert is triggered";

        /// <summary>
        /// Prefix text for an error evaluation message; it ends with a colon so that a value can
        /// follow.
        /// </summary>
        public const string CertificateErrorEvaluation = "The certificate's expiration date exceeds the Error time span threshold:";

        /// <summary>
        /// Prefix text for a warning evaluation message, built the same way as the error prefix.
        /// </summary>
        public const string CertificateWarningEvaluation =
            "The certificate's expiration date exceeds the Warning time span threshold:";

        public const string TimeoutErrorMessage = "Task did not complete within the allotted time. One or more resources are taking too long to respond";

        public const string InfoMSG_CurrentUserCertificatesforRemoteservers =
            "User Certificates for Remote servers are not supported yet. For further details please contact Gallerel support.";



        /// <summary>
        /// Matches "Sync Host_" or "CDPUserSvc_" followed by hex digits. Group 1 is the base name
        /// and group 2 the suffix: "CDPUserSvc_3a4f" gives "CDPUserSvc" and "3a4f". The pattern is
        /// unanchored and allows zero digits, so it also matches inside longer names and a bare
        /// trailing underscore.
        /// </summary>
        public const string WindowsServicesCommonFIlterRegex = @"(Sync\sHost|CDPUserSvc)_([0-9a-fA-F]*)";

        /// <summary>
        /// A verbatim string holding two backslashes; as a regex it matches one literal backslash.
        /// </summary>
        public const string BackslashPattern = @"\\";
        /// <summary>
        /// A task folder path that begins and ends with a backslash.
        /// </summary>
        public const string MicrosoftWindowsTaskPath = @"\Microsoft\Windows\";
        public const string Enabled = "Enabled";
        public const string Address = "Address";
        public const string UseAuthentication = "UseAuthentication";
        public const string Password = "Password";
        public const string Description = "Description";
        /// <summary>
        /// Setting keys in Parent.Property form, each naming a nested Enabled or option flag.
        /// </summary>
        public const string CpuUsageLimitOverallEnabled = "CpuUsageLimitOverall.Enabled";
        public const string CpuUsageLimitCoresEnabled = "CpuUsageLimitCores.Enabled";
        public const string CertificateUsageStoreLocationLocalMachine = "CertificateUsage.StoreLocationLocalMachine";

        public const string CertificateUsageEnhancedRevocationChecking = "CertificateUsage.EnhancedRevocationChecking";
        public const string CertificateUsageMonitorPrivateKeyHealth = "CertificateUsage.MonitorPrivateKeyHealth";
        public const string CertificateUsageDetectWeakCryptography = "CertificateUsage.DetectWeakCryptography";
        public const string CertificateUsageEnhancedChainValidation = "CertificateUsage.EnhancedChainValidation";
        public const string CertificateUsageValidateCertificatePurpose = "CertificateUsage.ValidateCertificatePurpose";
        public const string CertificateUsageMonitorIISCertificateBindings = "CertificateUsage.MonitorIISCertificateBindings";
        public const string CertificateUsageDetectDuplicateCertificates = "CertificateUsage.DetectDuplicateCertificates";
        public const string UserFriendlyShortDescription = "User-friendly short description for this configuration";
        public const string WarningTimeSpanLabel = "Warning Time Span";
        public const string ErrorTimeSpanLabel = "Error Time Span";
        /// <summary>
        /// The example 7.12:30:59 reads as 7 days, 12 hours, 30 minutes and 59 seconds, which is
        /// the d.hh:mm:ss layout of TimeSpan.
        /// </summary>
        public const string ScheduledTaskDurationDescription = "The longest allowed timespan since last run (days.hours:minutes:seconds e.g 7.12:30:59)";
        public const string DurationRequired = "Duration is required";
        /// <summary>
        /// Same text as WindowsServerCategoryName.Diagnostics, so both names stand for the "Health
        /// Check" category.
        /// </summary>
        public const string CategoryDiagnostics = "Health Check";
        public const string ScheduledTasks = "Scheduled Tasks";

        /// <summary>
        /// Resource name for Diagnostics virtual resource.
        /// </summary>
        public const string DiagnosticsVirtualResourceName = "Diagnostics";

        /// <summary>
        /// Description for Diagnostics virtual resource.
        /// </summary>
        public const string DiagnosticsVirtualResourceDescription = "Monitoring Agent diagnostics";

        /// <summary>
        /// Application Id for Diagnostics virtual resource (reserved, won't exist in database).
        /// </summary>
        public const int DiagnosticsVirtualApplicationId = 0;

        // Action names for UI
        public const string ActionExecute = "Execute";
        /// <summary>
        /// Action labels displayed in the UI; they are plain text, not identifiers.
        /// </summary>
        public const string ActionEditThresholds = "Edit thresholds";
        public const string ActionDetails = "Details";
        public const string ActionEdit = "Edit";
        public const string ActionStart = "Start";
        public const string ActionStop = "Stop";
        public const string ActionRecycle = "Recycle";
        public const string ActionList = "List";
        public const string ActionListApplications = "List Applications";
        public const string ActionIISPerformanceCounters = "IIS Performance Counters";
        public const string ActionViewDiagnostics = "View Diagnostics";

        // HTTP methods
        public const string HttpMethodGet = "GET";
        /// <summary>
        /// The contracts' WebInvoke attributes use this value, which works only because it is a
        /// const.
        /// </summary>
        public const string HttpMethodPost = "POST";

        // Formatting
        public const string TooltipFormatDateTime = "YYYY-MM-DD HH:mm:ss";
        /// <summary>
        /// A .NET custom format with lowercase yyyy and dd and a 24-hour HH. The tooltip pattern
        /// above uses uppercase YYYY and DD, which .NET would treat as literal text, so the two
        /// patterns cannot be swapped.
        /// </summary>
        public const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";

        // Template resource names
        public const string TemplateCommonScripts = "_CommonScripts";

        // Constants for Diagnostics
        public const int DiagnosticsDefaultPageSize = 100;
        /// <summary>
        /// Upper bound for a diagnostics page, five times the default of 100.
        /// </summary>
        public const int DiagnosticsMaxPageSize = 500;
        /// <summary>
        /// Cap on diagnostics entries held for a client, equal to four maximum pages of 500.
        /// </summary>
        public const int DiagnosticsMaxClientEntries = 2000;

        // Service states
        public const string ServiceStateRunning = "Running";
        /// <summary>
        /// Same text as UnknownValue below.
        /// </summary>
        public const string ServiceStateUnknown = "Unknown";

        // WMI Namespaces and Queries
        public const string WmiRootCimV2 = @"root\CimV2";
        /// <summary>
        /// WMI namespaces: root\CimV2 for general system classes and root\WebAdministration for
        /// IIS.
        /// </summary>
        public const string WmiRootWebAdministration = @"root\WebAdministration";

        // Error messages
        public const string ServerAddressCannotBeNullOrEmpty = "Server address cannot be null or empty.";

        // Certificate related constants
        public const string UnknownValue = "Unknown";
        /// <summary>
        /// UnknownValue above holds the same "Unknown" text as ServiceStateUnknown.
        /// </summary>
        public const string CertificateRetrievalFailedTitle = "Certificate Retrieval Failed";

        // Severity levels
        public const string SeverityCritical = "Critical";
        /// <summary>
        /// Only Critical and Warning are defined here.
        /// </summary>
        public const string SeverityWarning = "Warning";

        // Hash algorithm names
        public const string HashAlgorithmSha256 = "SHA256";
        /// <summary>
        /// Algorithm names written in upper case without hyphens, for example SHA256 rather than
        /// SHA-256.
        /// </summary>
        public const string HashAlgorithmSha384 = "SHA384";
        public const string HashAlgorithmSha512 = "SHA512";
        public const string HashAlgorithmSha1 = "SHA1";
        public const string HashAlgorithmMd5 = "MD5";
        public const string HashAlgorithmMd2 = "MD2";
    }
}
