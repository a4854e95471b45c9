/*
 * Holds compile-time text and numbers shared across the agent: category names for monitored items,
 * settings keys, labels, log texts, action captions, format strings, paging limits and
 * server-query values. Nothing here runs. Callers compare or display these values, so editing a
 * string changes what matches, what is shown and, for keys, which stored setting is found. Because
 * these are const, the values are copied into every compiled caller, so a change needs every using
 * assembly rebuilt.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models
{
    public static class WindowsServerCategoryName
    {
        #region Categories
        public const string WindowsService = "Windows Service";
        public const string SystemCertificate = "X509 Certificate";
        public const string Disk = "Disk";
        public const string Memory = "Memory";
        public const string Cpu = "CPU";
        public const string CpuCore = "CPU - Core";
        public const string Network = "Network";
        public const string WindowsScheduledTask = "Windows Scheduled Task";
        public const string WindowsServer = "Windows Server";
        public const string EventLog = "Event Log";
        public const string Ping = "Ping";
        public const string IIS = "IIS";
        public const string IISApplicationPool = "IIS - Application Pool";
        public const string IISWebSite = "IIS - Web Site";
        public const string IISFtpSite = "IIS - FTP Site";
        public const string IISBinding = "IIS - Binding";
        /// <summary>
        /// This resolves to "Health Check" through Constants.CategoryDiagnostics. Editing that
        /// constant renames this category too, while DiagnosticsVirtualResourceName stays
        /// "Diagnostics".
        /// </summary>
        public const string Diagnostics = Constants.CategoryDiagnostics;
        /// <summary>
        /// The three certificate variants all begin with the SystemCertificate text "X509
        /// Certificate", so a prefix test on that text matches all four.
        /// </summary>
        public const string LocalMachinCertificate = "X509 Certificate - Local Machine";
        public const string CurrentCertificate = "X509 Certificate - Current User";
        public const string VirtualCertificate = "X509 Certificate - Store";
        public const string PowerShell = "PowerShell";
        #endregion
    }

    public static class Constants
    {
        #region Regex
        /// <summary>
        /// Splits a certificate resource name into three groups: the text inside the leading
        /// brackets, the issuer after "Issued By:" and the subject after "Issued To:". For "[My] -
        /// Issued By: CA One / Issued To: host.local", group 1 is "My" and group 2 is "CA One",
        /// because the lazy match stops before " / Issued To:". Group 3 is "host.local". The last
        /// group is optional, so a name ending at "Issued To:" still matches, with group 3 empty.
        /// </summary>
        public const string ResourceNameMatchingRegex = @"^\[(.*?)\]\s-\sIssued\sBy\:\s?(.*?)\s?\/\sIssued\sTo\:\s?(.*)?";
        #endregion

        #region Certificate
        /// <summary>
        /// Both thresholds count the days left before a certificate expires. The two texts differ
        /// only in which alert fires, Warning or Error.
        /// </summary>
        public const string WarningTimeSpanDescription = "This indicates the allowed time span in days before a certificate expires. Once the specified value is breached, a Warning alert is triggered";
        public const string ErrorTimeSpanDescription = "This indicates the allowed time span in days before a certificate expires. Once the specified value is breached, an Error alert is triggered";
        public const string CertificateErrorEvaluation = "The certificate's expiration date exceeds the Error time span threshold:";
        public const string CertificateWarningEvaluation = "The certificate's expiration date exceeds the Warning time span threshold:";
        #endregion

        #region General
        public const string TimeoutErrorMessage = "Task did not complete within the allotted time. One or more resources are taking too long to respond";
        public const string InfoMSG_CurrentUserCertificatesforRemoteservers = "User Certificates for Remote servers are not supported yet. For further details please contact Gallerel support.";
        /// <summary>
        /// Matches per-instance service names such as "CDPUserSvc_3a4b1", with the base name in
        /// group 1 and the hex suffix in group 2. The pattern is not anchored and the suffix may be
        /// empty, so "CDPUserSvc_" matches, as does any longer name containing either form. "Sync
        /// Host" needs one whitespace character between the two words.
        /// </summary>
        public const string WindowsServicesCommonFIlterRegex = @"(Sync\sHost|CDPUserSvc)_([0-9a-fA-F]*)";
        #endregion

        #region Scheduled tasks
        /// <summary>
        /// A verbatim string of two backslashes. As a regex pattern it matches one literal
        /// backslash, but as plain text it is two characters, so it only works as a pattern.
        /// </summary>
        public const string BackslashPattern = @"\\";
        /// <summary>
        /// A Task Scheduler folder path with leading and trailing backslashes, so a prefix
        /// comparison also covers every subfolder below it.
        /// </summary>
        public const string MicrosoftWindowsTaskPath = @"\Microsoft\Windows\";
        #endregion

        #region Global Constants
        public const string Enabled = "Enabled";
        public const string Address = "Address";
        public const string UseAuthentication = "UseAuthentication";
        public const string Password = "Password";
        public const string Description = "Description";
        /// <summary>
        /// The dotted values name a nested setting as Parent.Child text, so their spelling must
        /// match the keys exactly when settings are looked up.
        /// </summary>
        public const string CpuUsageLimitOverallEnabled = "CpuUsageLimitOverall.Enabled";
        public const string CpuUsageLimitCoresEnabled = "CpuUsageLimitCores.Enabled";
        public const string CertificateUsageStoreLocationLocalMachine = "CertificateUsage.StoreLocationLocalMachine";
        public const string CertificateUsageEnhancedRevocationChecking = "CertificateUsage.EnhancedRevocationChecking";
        public const string CertificateUsageMonitorPrivateKeyHealth = "CertificateUsage.MonitorPrivateKeyHealth";
        public const string CertificateUsageDetectWeakCryptography = "CertificateUsage.DetectWeakCryptography";
        public const string CertificateUsageEnhancedChainValidation = "CertificateUsage.EnhancedChainValidation";
        public const string CertificateUsageValidateCertificatePurpose = "CertificateUsage.ValidateCertificatePurpose";
        public const string CertificateUsageDetectDuplicateCertificates = "CertificateUsage.DetectDuplicateCertificates";
        public const string IISBindingsMonitorEnabled = "IISOptions.Bindings.Enabled";
        public const string IISBindingsAlertOnMissingBoundCertificate = "IISOptions.Bindings.AlertOnMissingBoundCertificate";
        public const string IISBindingsAlertOnExpiredBoundCertificate = "IISOptions.Bindings.AlertOnExpiredBoundCertificate";
        public const string IISBindingsAlertOnHostnameMismatch = "IISOptions.Bindings.AlertOnHostnameMismatch";
        public const string IISBindingsAlertOnMissingHttpsBinding = "IISOptions.Bindings.AlertOnMissingHttpsBinding";
        public const string UserFriendlyShortDescription = "User-friendly short description for this configuration";
        public const string WarningTimeSpanLabel = "Warning Time Span";
        public const string ErrorTimeSpanLabel = "Error Time Span";
        /// <summary>
        /// The described layout is TimeSpan's standard format: "7.12:30:59" parses to 7 days, 12
        /// hours, 30 minutes and 59 seconds. Without a days part, "12:30:59" is read as hours,
        /// minutes and seconds.
        /// </summary>
        public const string ScheduledTaskDurationDescription = "The longest allowed timespan since last run (days.hours:minutes:seconds e.g 7.12:30:59)";
        public const string DurationRequired = "Duration is required";
        #endregion

        #region Categories

        public const string CategoryDiagnostics = "Health Check";

        public const string ScheduledTasks = "Scheduled Tasks";

        public const string DiagnosticsVirtualResourceName = "Diagnostics";
        public const string DiagnosticsVirtualResourceDescription = "Monitoring Agent diagnostics";
        public const int DiagnosticsVirtualApplicationId = 0;
        #endregion

        #region Actions
        public const string ActionExecute = "Execute";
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
        #endregion

        #region Event Log
        public const string LogTextDiagnosticsInstruction = "Open 'View Diagnostics' for additional information.";
        public const string LogTextVerifyAccessAndConfigurationInstruction = "Verify access permissions and monitoring configuration.";
        public const string LogTextWaitForNextCollectionInstruction = "Wait for the next collection cycle and verify server connectivity.";
        public const string LogTextNetworkInterfaceNotOperational = "Network interface is not operational.";
        #endregion

        #region Uptime
        public const string LogTextUptimeWarningThresholdExceeded = "Windows Server uptime exceeds the warning threshold.";
        public const string LogTextUptimeErrorThresholdExceeded = "Windows Server uptime exceeds the error threshold.";
        #endregion

        #region IIS Bindings
        /// <summary>
        /// There are three binding problem kinds, each paired with a log text below. The healthy
        /// state has a log text but no match-type value.
        /// </summary>
        public const string IISBindingMatchTypeMissing = "Missing";
        public const string IISBindingMatchTypeMismatch = "Mismatch";
        public const string IISBindingMatchTypeMissingHttpsBinding = "MissingHttpsBinding";
        public const string LogTextIISBindingHealthy = "The IIS HTTPS binding is correctly configured with a valid, matching certificate.";
        public const string LogTextIISBindingMissingCertificate = "The IIS HTTPS binding has no valid certificate assigned or the referenced certificate is unavailable in the certificate store. HTTPS will fail for this binding until a valid certificate is assigned.";
        public const string LogTextIISBindingHostnameMismatch = "The certificate assigned to this IIS HTTPS binding does not match the binding hostname. Clients may receive certificate name-mismatch warnings.";
        public const string LogTextIISBindingMissingHttpsBinding = "The IIS web site has no HTTPS binding configured. Traffic to this site cannot use TLS until an HTTPS binding is added.";
        #endregion

        #region Method
        public const string HttpMethodGet = "GET";
        public const string HttpMethodPost = "POST";
        #endregion

        #region Tooltips
        /// <summary>
        /// This is a display hint for users, not a format string. YYYY and DD are not .NET custom
        /// date specifiers and would be printed literally, so DateTimeFormat is the string to pass
        /// to ToString.
        /// </summary>
        public const string TooltipFormatDateTime = @"YYYY-MM-DD HH:mm:ss";
        #endregion

        #region DateTime

        /// <summary>
        /// Lowercase yyyy and dd with HH give a zero-padded, 24-hour timestamp whose text order
        /// sorts the same as time order.
        /// </summary>
        public const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";
        #endregion

        #region Template
        public const string TemplateCommonScripts = "_CommonScripts";
        #endregion

        #region Diagnostics views
        /// <summary>
        /// The 100-entry default sits below the 500 cap, and 2000 client entries equal four pages
        /// at the cap.
        /// </summary>
        public const int DiagnosticsDefaultPageSize = 100;
        public const int DiagnosticsMaxPageSize = 500;
        public const int DiagnosticsMaxClientEntries = 2000;
        #endregion

        #region Server information
        public const string ServiceStateRunning = "Running";
        /// <summary>
        /// ServiceStateUnknown and UnknownValue share the text "Unknown", so a string comparison
        /// cannot tell which constant produced a value.
        /// </summary>
        public const string ServiceStateUnknown = "Unknown";
        /// <summary>
        /// These are WMI namespace paths, and the verbatim strings keep each backslash single.
        /// root\WebAdministration exists only where the IIS WMI provider is installed.
        /// </summary>
        public const string WmiRootCimV2 = @"root\CimV2";
        public const string WmiRootWebAdministration = @"root\WebAdministration";
        public const string ServerAddressCannotBeNullOrEmpty = "Server address cannot be null or empty.";
        public const string UnknownValue = "Unknown";
        public const string NotApplicable = "N/A";
        public const string IISPassThroughAuthentication = "Pass-through authentication";
        public const string IISValueUnavailableViaWmi = "Not exposed via WMI";
        public const string TemplateIISWebSiteDetails = "IIS_WebSite_Details";
        public const string TemplateIISFtpSiteDetails = "IIS_FtpSite_Details";
        public const string CertificateRetrievalFailedTitle = "Certificate Retrieval Failed";
        public const string SeverityCritical = "Critical";
        public const string SeverityWarning = "Warning";
        /// <summary>
        /// Hash algorithm names as plain text. .NET string equality is ordinal and case-sensitive
        /// by default, so "sha256" does not equal HashAlgorithmSha256.
        /// </summary>
        public const string HashAlgorithmSha256 = "SHA256";
        public const string HashAlgorithmSha384 = "SHA384";
        public const string HashAlgorithmSha512 = "SHA512";
        public const string HashAlgorithmSha1 = "SHA1";
        public const string HashAlgorithmMd5 = "MD5";
        public const string HashAlgorithmMd2 = "MD2";
        #endregion
    }
}
