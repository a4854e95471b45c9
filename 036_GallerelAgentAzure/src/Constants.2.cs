/*
 * Holds compile-time numbers and texts for Azure monitoring. CategoryIds and CategoryNames pair
 * each resource kind with a number from 100 to 117 and a display label under the same member name.
 * ErrorMessages holds status and log texts. Those containing {0} or {1} are composite format
 * strings. The rest are used as they stand or joined to other constants, and several begin or end
 * with a CRLF or a leading space so that joins read correctly. Every member is const, so its value
 * is copied into each compiled caller, and another assembly sees a change only after it is
 * rebuilt.
 */
namespace Gallerel.Agent.Azure;

/// <summary>
/// Constants for Azure Agent monitoring categories and messages.
/// </summary>
public static class Constants
{
    /// <summary>
    /// Starts with a period and a space and has no closing period, so it is meant to follow a
    /// message that lacks its own final period: "Failed" joined with this gives "Failed. Please
    /// investigate the diagnostics files for more details".
    /// </summary>
    public const string FURTHER_DETAILS_MSG = ". Please investigate the diagnostics files for more details";

    /// <summary>
    /// Category IDs for different Azure resource types.
    /// </summary>
    public static class CategoryIds
    {
        /// <summary>
        /// IDs run from 100 to 117 without gaps, one per CategoryNames member of the same name.
        /// They do not overlap the 1 to 33 used by ResourceCategoryIds. Keeping the pairing means
        /// adding a new category to both classes under one name.
        /// </summary>
        public const int AiDiagnostics = 100;
        public const int StorageQueue = 101;
        public const int StorageBlobContainer = 102;
        public const int StorageFileShare = 103;
        public const int AzureFunctions = 104;
        public const int AzureFunctionApp = 105;
        public const int AzureDataFactory = 106;
        public const int AzureDataFactoryPipeline = 107;
        public const int AzureAppRegistration = 108;
        public const int AzureKeyVault = 109;
        public const int AzureApiManagement = 110;
        public const int AzureContainerApp = 111;
        public const int AzureContainerAppEnvironment = 112;
        public const int AzureCertificate = 113;
        public const int AppServicesWebJobContinuous = 114;
        public const int AppServicesWebJobTriggered = 115;
        public const int AzureEventHub = 116;
        /// <summary>
        /// This is the highest ID in use, so the next free value in the sequence is 118.
        /// </summary>
        public const int AzureEventGrid = 117;
    }

    /// <summary>
    /// Category names for different Azure resource types.
    /// </summary>
    public static class CategoryNames
    {
        /// <summary>
        /// These are display labels, each matching the CategoryIds member of the same name. The
        /// Storage and App Services labels put " - " between the family and the kind, as in
        /// "Storage - Queue".
        /// </summary>
        public const string AiDiagnostics = "AI Diagnostics";
        public const string StorageQueue = "Storage - Queue";
        public const string StorageBlobContainer = "Storage - Blob Container";
        public const string StorageFileShare = "Storage - File Share";
        public const string AzureFunctions = "Azure Functions";
        public const string AzureFunctionApp = "Azure Function App";
        public const string AzureDataFactory = "Azure Data Factory";
        public const string AzureDataFactoryPipeline = "Azure Data Factory Pipeline";
        public const string AzureAppRegistration = "Azure App Registration";
        public const string AzureKeyVault = "Azure Key Vault";
        public const string AzureApiManagement = "Azure API Management";
        public const string AzureContainerApp = "Azure Container App";
        public const string AzureContainerAppEnvironment = "Azure Container App Environment";
        public const string AzureCertificate = "Azure Certificate";
        public const string AppServicesWebJobContinuous = "App Services - WebJob Continuous";
        public const string AppServicesWebJobTriggered = "App Services - WebJob Triggered";
        public const string AzureEventHub = "Azure Event Hub";
        public const string AzureEventGrid = "Azure Event Grid";
    }

    /// <summary>
    /// Error messages for monitoring operations that are reused across services.
    /// </summary>
    public static class ErrorMessages
    {
        // Web Job error messages
        public const string ERROR_WEBJOB_HAS_NEVER_RUN = "Web Job has never run";
        public const string ERROR_WEBJOB_NOT_IN_EXPECTED_TIME_FRAME = "Web Job has NO runs within the expected lookback period";
        /// <summary>
        /// Ends with a CRLF, so any text appended to this message starts on its own line.
        /// </summary>
        public const string ERROR_WEBJOB_NOT_IN_EXPECTED_DURATION = "Web Job took too long to complete within the monitoring lookback period.\r\n";

        // Web Job status messages
        public const string WEBJOB_STATUS_FAILED = "Failed";
        public const string WEBJOB_STATUS_STOPPED = "Stopped";
        /// <summary>
        /// {0} takes a status word. For example, formatting with WEBJOB_STATUS_STOPPED gives "Web
        /// Job status is Stopped".
        /// </summary>
        public const string WEBJOB_STATUS_IS = "Web Job status is {0}";

        // Web Job availability messages
        public const string WEBJOB_NO_WEBSITES = "This specifically monitored Web Job was not found in the list of Web Jobs to monitor. NOTE: No Web Sites exist with Web Jobs using the current configuration. Please review the configuration or the access rights.";
        public const string WEBJOB_MISSING_RESOURCE_GROUP = "This specifically Monitored Web Job is missing the Resource Group Name. Please set it in the Remote Configuration. This field was not available in previous versions of this agent.";
        public const string WEBJOB_RESOURCE_GROUP_UNAVAILABLE = "This specifically monitored Web Job was not found in the list of Web Jobs to monitor. Resource Group does not exist or is not accessible.";
        /// <summary>
        /// Shares its opening sentence with WEBJOB_NO_WEBSITES and
        /// WEBJOB_RESOURCE_GROUP_UNAVAILABLE. Here the resource group was readable but did not
        /// contain the job, while the unavailable variant covers a group that is missing or not
        /// accessible.
        /// </summary>
        public const string WEBJOB_NOT_FOUND_IN_RESOURCE_GROUP = "This specifically monitored Web Job was not found in the list of Web Jobs to monitor in this Resource Group";

        // Function App error messages
        public const string FUNCTIONAPP_NOT_RUNNING = "The site is not in the running state. Current state is: {0}";
        public const string FUNCTIONAPP_MONITORING_DISABLED = "Azure function monitoring is disabled in this subscription configuration";
        public const string FUNCTIONAPP_CONFIG_ACCESS_ERROR = "There is a problem to get the configuration for this web site, please review access rights";
        public const string FUNCTIONAPP_NO_APPINSIGHTS = "The site does not seem to have Application Insights enabled. Azure function monitoring is currently limited";
        /// <summary>
        /// {0} receives the reported runtime error, which lands at the very end of the message
        /// after the listed likely causes.
        /// </summary>
        public const string FUNCTIONAPP_RUNTIME_UNREACHABLE = "The site is running but its Azure Functions runtime is unreachable, so no function can serve a request. This is usually caused by an invalid host.json, bad application settings or a broken extension bundle. Reported error: {0}";
        /// <summary>
        /// Takes no arguments, unlike FUNCTIONAPP_RUNTIME_UNREACHABLE. It covers a running site
        /// where zero functions were found.
        /// </summary>
        public const string FUNCTIONAPP_NO_FUNCTIONS = "The site is running but no functions were found. Either nothing is deployed, or the Azure Functions runtime failed to start";

        // Certificate error messages
        public const string CERTIFICATE_HAS_EXPIRED = "The Certificate has expired";
        /// <summary>
        /// {0} is the day threshold. For example, 30 gives "The Certificate expires in less than 30
        /// days".
        /// </summary>
        public const string CERTIFICATE_EXPIRES_IN_LESS_THAN_DAYS = "The Certificate expires in less than {0} days";

        // App Registration error messages
        public const string APPREGISTRATION_DEFAULT_LOGTEXT = "This App Registration has no client secrets, no federations, no API scopes, no Certificates";
        /// <summary>
        /// Starts with a space and the word "or", so it is appended to
        /// APPREGISTRATION_DEFAULT_LOGTEXT. The joined result ends "...no Certificates or no
        /// configured API permissions".
        /// </summary>
        public const string APPREGISTRATION_MISSING_API_PERMISSION = " or no configured API permissions";
        public const string APPREGISTRATION_CREDENTIALS_EXPIRED = "One or more App Registration credentials have expired";
        public const string APPREGISTRATION_CREDENTIALS_EXPIRE_WARNING = "One or more App Registration credentials expire in less than {0} days.";
        /// <summary>
        /// The text is identical to APPREGISTRATION_CREDENTIALS_EXPIRE_WARNING. Only the constant
        /// name separates the two, and {0} takes the day threshold in both.
        /// </summary>
        public const string APPREGISTRATION_CREDENTIALS_EXPIRE_ERROR = "One or more App Registration credentials expire in less than {0} days.";
        public const string APPREGISTRATION_NO_SECRETS_HAS_FEDERATED = "This App Registration has no client secrets, but has federated identity credentials";
        public const string APPREGISTRATION_NO_SECRETS_NO_FEDERATED_SCOPES_ENABLED = "This App Registration has no client secrets, is not federated and at least one API permission scope is enabled";
        public const string APPREGISTRATION_NO_SECRETS_NO_FEDERATED_SCOPES_DISABLED = "This App Registration has no client secrets, is not federated and all API permission scopes are disabled";
        /// <summary>
        /// {0} is a certificate count. The certificate constants that follow start with a CRLF, so
        /// formatting this with 2 and appending APPREGISTRATION_CERTIFICATE_EXPIRED gives "This App
        /// Registration has 2 certificates", then "One or more certificates has expired" on a new
        /// line.
        /// </summary>
        public const string APPREGISTRATION_HAS_CERTIFICATES = "This App Registration has {0} certificates";
        public const string APPREGISTRATION_CERTIFICATE_EXPIRED = "\r\nOne or more certificates has expired";
        /// <summary>
        /// Starts with a CRLF and ends with a trailing space. {0} is the error threshold in days,
        /// shown in single quotes.
        /// </summary>
        public const string APPREGISTRATION_CERTIFICATE_EXPIRE_ERROR = "\r\nOne or more certificates are about to expire according to the Error Monitoring threshold '{0}' days ";
        /// <summary>
        /// Same layout as APPREGISTRATION_CERTIFICATE_EXPIRE_ERROR, with the warning threshold
        /// filling {0}.
        /// </summary>
        public const string APPREGISTRATION_CERTIFICATE_EXPIRE_WARNING = "\r\nOne or more certificates are about to expire according to the Warning Monitoring threshold '{0}' days ";
        public const string APPREGISTRATION_INSUFFICIENT_PRIVILEGES = "The App Registration in use has insufficient privileges to read information about App Registrations. Please contact the System Administrator to resolve this issue";

        // Key Vault error messages
        public const string KEYVAULT_KEYS_EXPIRED = "One or more Key Vault Keys have expired.";
        public const string KEYVAULT_SECRETS_EXPIRED = "One or more Key Vault Secrets have expired.";
        public const string KEYVAULT_KEYS_EXPIRE_IN_LESS_THAN_ERROR_DAYS = "One or more Key Vault Keys expire in less than {0} days.";
        public const string KEYVAULT_SECRETS_EXPIRE_IN_LESS_THAN_ERROR_DAYS = "One or more Key Vault Secrets expire in less than {0} days.";
        /// <summary>
        /// The text is identical to KEYVAULT_KEYS_EXPIRE_IN_LESS_THAN_ERROR_DAYS, and the secrets
        /// warning text likewise matches the secrets error text. Only the constant names tell
        /// warning from error, and each pair takes the day threshold as {0}.
        /// </summary>
        public const string KEYVAULT_KEYS_EXPIRE_IN_LESS_THAN_WARNING_DAYS = "One or more Key Vault Keys expire in less than {0} days.";
        public const string KEYVAULT_SECRETS_EXPIRE_IN_LESS_THAN_WARNING_DAYS = "One or more Key Vault Secrets expire in less than {0} days.";

        // API Management error messages
        public const string APIM_CERTIFICATE_HAS_EXPIRED = "Certificate has expired";
        /// <summary>
        /// {0} takes the current error threshold, appended after the colon.
        /// </summary>
        public const string APIM_CERTIFICATE_ABOUT_TO_EXPIRE = "Certificate is about to expire according to current error threshold: {0}";
        /// <summary>
        /// {0} takes the network status value, followed by a trailing space.
        /// </summary>
        public const string APIM_NETWORK_STATUS_NOT_OPERATIONAL = "The curent status is not operational. Status: {0} ";
        public const string APIM_NETWORK_STATUS_LOST_CONNECTIVITY = "The service seems to have lost network connectivity to the resource inside the Virtual Network";

        // Storage error messages
        public const string STORAGE_ACCOUNT_CONFIG_PROBLEMS = "There are one or more problems with this storage configuration. Sync your view and check the monitoring configuration";
        /// <summary>
        /// {0} takes the problem message, shown in single quotes. STORAGE_ACCOUNT_CONFIG_PROBLEMS
        /// is the variant without a message and points to syncing the view instead.
        /// </summary>
        public const string STORAGE_ACCOUNT_CONFIG_PROBLEMS_WITH_MESSAGE = "There are one or more problems with this storage configuration. Message: '{0}'";
        /// <summary>
        /// Has two placeholders, {0} for the file share and {1} for the directory. Calling
        /// string.Format with fewer than two arguments throws FormatException.
        /// </summary>
        public const string STORAGE_FILESHARE_PROBLEM = "There is a problem with the file share '{0}' or directory '{1}'. Make sure to validate the configuration and review the assigned access rights. The diagnostics file may contain additional information about the problem.";
        /// <summary>
        /// Uses the same argument order as STORAGE_FILESHARE_PROBLEM: share first, then folder.
        /// </summary>
        public const string STORAGE_FILESHARE_NOT_AVAILABLE = "File share '{0}' and/or folder '{1}' does not exists or is not available. Check configuration and user rights assignment";
        public const string STORAGE_FILESHARE_ERROR_THRESHOLD = "Found file(s) that have been in the specified folder for longer than the error threshold time span";
        public const string STORAGE_FILESHARE_WARNING_THRESHOLD = "Found file(s) that have been in the specified folder for longer than the warning threshold time span Warning";

        // Blob Container error messages
        public const string STORAGE_BLOB_PROBLEM = "Failed to get blobs for '{0}' container. Please investigate the diagnostics files for more details";
        /// <summary>
        /// {0} takes the failure detail. STORAGE_BLOB_EVALUATION_GENERAL_ERROR is the fixed form
        /// used without one.
        /// </summary>
        public const string STORAGE_BLOB_EVALUATION_EXCEPTION = "Failed to evaluate Blob storage, {0}";
        public const string STORAGE_BLOB_EVALUATION_GENERAL_ERROR = "Failed to evaluate Blob storage, please investigate the diagnostics files for more details";
        public const string STORAGE_BLOB_ERROR_THRESHOLD = "Found blob(s) that have been in the specified blob container for longer than the error threshold time span";
        public const string STORAGE_BLOB_WARNING_THRESHOLD = "Found blob(s) that have been in the specified blob container for longer than the warning threshold time span";

        // Queue storage error messages
        public const string STORAGE_QUEUE_ERROR_DEPTH = "Too many messages detected. The Queue depth is above the error threshold of '{0}' messages";
        public const string STORAGE_QUEUE_WARNING_DEPTH = "Too many messages detected. The Queue depth is above the warning threshold of '{0}' messages";
        /// <summary>
        /// {0} is the age threshold. If a TimeSpan is passed, its default format applies, so one
        /// hour shows as '01:00:00'.
        /// </summary>
        public const string STORAGE_QUEUE_ERROR_AGE = "First message on the Queue is older than the error threshold of '{0}'";
        public const string STORAGE_QUEUE_WARNING_AGE = "First message on the Queue is older than the warning threshold of '{0}'";
        public const string STORAGE_QUEUE_NOT_FOUND = "This specifically monitored Storage Queue was not found in the list of Storage Queues to monitor";

        // Data Factory error messages
        public const string DATAFACTORY_FAILED = "Data Factory Failed. Provisioning state is '{0}'";
        /// <summary>
        /// {0} is the provisioning state. DATAFACTORY_FAILED wraps the same value in a "Data
        /// Factory Failed." lead-in.
        /// </summary>
        public const string DATAFACTORY_PROVISIONING_STATE = "Data Factory provisioning state is '{0}'";
        public const string DATAFACTORY_INVALID_PROPERTIES = "Invalid Data Factory properties or Provisioning State. For more details please investigate the Diagnostics files";
        public const string DATAFACTORY_NO_PIPELINES = "Bad Configuration - Not operational. There are no Pipelines configured for this Data Factory";

        // Function error messages
        public const string FUNCTION_DISABLED = "Disabled";
        public const string FUNCTION_NO_LONGER_EXISTS = "This specific monitored Function does no longer exist in the current set of available/accessible/deployed Azure Functions";
        public const string FUNCTION_NO_PROBLEMS = "There are no problems within the monitoring lookback period";
        public const string FUNCTION_FAILED_EXECUTIONS = "One or more failed executions exist within the monitoring lookback period";
        public const string FUNCTION_TOO_MANY_EXECUTIONS = "Too many executions exist within the monitoring lookback period";
        public const string FUNCTION_TOO_FEW_EXECUTIONS = "Too few executions exist within the monitoring lookback period";
        public const string FUNCTION_EXECUTION_TOO_LONG = "One or more executions took too long time to execute within the monitoring lookback period";
        /// <summary>
        /// {0} is the hosting Function App's current state, filled the same way as in
        /// FUNCTIONAPP_NOT_RUNNING.
        /// </summary>
        public const string FUNCTION_APP_NOT_USABLE = "This function cannot serve requests because the Function App hosting it is not operational. Current state is: {0}";

        // Web Job hosting error messages
        public const string WEBJOB_APP_NOT_USABLE = "This Web Job cannot run because the Web App hosting it is not operational. Current state is: {0}";

        // Container App error messages
        public const string CONTAINERAPP_RUNNING_STATUS_UNKNOWN = "The running status of this Container App could not be determined";

        // Configuration error messages
        public const string WEBJOB_TIMESPAN_CONFIG_INVALID = "Check the configuration of the Warning/Error Time Span for Subscription: '{0}'";
        /// <summary>
        /// {0} is the subscription, shown in single quotes. This variant points to the per-job time
        /// span settings, while WEBJOB_TIMESPAN_CONFIG_INVALID points to the subscription-wide
        /// ones.
        /// </summary>
        public const string WEBJOB_TIMESPAN_SPECIFIC_CONFIG_INVALID = "Check the specific Web Jobs configuration of the Warning/Error Time Span for Subscription: '{0}'";

        // Data Factory Pipeline error messages
        public const string DATAFACTORY_PIPELINE_NO_ACTIVITIES = "Incomplete/not operational; The {0} pipeline should have at least one Activity";
        public const string DATAFACTORY_PIPELINE_TOO_MANY_RUNS = "There are too many runs within the monitoring lookback period";
        public const string DATAFACTORY_PIPELINE_TOO_FEW_RUNS = "There are too few runs within the monitoring lookback period";
        /// <summary>
        /// Has the same sentence as DATAFACTORY_PIPELINE_DURATION_WARNING but ends with a CRLF, so
        /// text appended to the error starts on a new line.
        /// </summary>
        public const string DATAFACTORY_PIPELINE_DURATION_ERROR = "One or more runs took longer than expected to complete within the monitoring lookback period\r\n";
        public const string DATAFACTORY_PIPELINE_DURATION_WARNING = "One or more runs took longer than expected to complete within the monitoring lookback period";
        /// <summary>
        /// Unlike most pairs here, the severity is written into the text itself: this one starts
        /// "Error:" and its counterpart starts "Warning:".
        /// </summary>
        public const string DATAFACTORY_PIPELINE_INPROGRESS_ERROR = "Error: The allowed runtime threshold has been surpassed for one or more pipeline runs";
        public const string DATAFACTORY_PIPELINE_INPROGRESS_WARNING = "Warning: The allowed runtime threshold has been surpassed for one or more pipeline runs";
        public const string DATAFACTORY_PIPELINE_FAILED_RUNS = "There is one or more failed pipeline runs within the monitoring lookback period";

        // Event Hub error messages
        public const string EVENTHUB_RESOURCEID_MISSING = "Configuration error: the Resource ID is missing or has an invalid configuration. Please contact the System Administrator to update this configuration";
        /// <summary>
        /// Needs two arguments, both shown in single quotes: {0} is the Event Hub name and {1} is
        /// the resource group.
        /// </summary>
        public const string EVENTHUB_NOT_EXISTS = "Target Event Hub: '{0}' from Resource ID does not exist. Ensure the configuration is valid and the Resource Group: '{1}' with the target Event Hub entity is included in the Monitoring";
        /// <summary>
        /// Takes no placeholder.
        /// </summary>
        public const string EVENTHUB_DISABLED = "Event Hub is Disabled";
    }
}
