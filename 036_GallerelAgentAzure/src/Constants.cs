/*
 * Holds the fixed values the agent reports with: paired numeric IDs and display names for each
 * monitored category, and the message texts for problems found in each resource type. Many
 * messages are composite format strings whose numbered placeholders must be filled by
 * string.Format, while others are fixed sentences or fragments meant to be joined to another
 * message.
 */
namespace Gallerel.Agent.Azure;

/// <summary>
/// Every member is a const, so its value is copied into each compiled caller at build time, and
/// changing it only takes effect in assemblies that are rebuilt.
/// </summary>
public static class Constants
{
    #region Category String names and Id numbers

    /// <summary>
    /// Begins with ". " so it can be appended to a message that has no closing period: "Failed"
    /// plus this text gives "Failed. Please investigate the diagnostics files for more details". It
    /// carries no trailing period itself.
    /// </summary>
    public const string FURTHER_DETAILS_MSG = ". Please investigate the diagnostics files for more details";

    /// <summary>
    /// One ID per category, numbered consecutively from 100 to 117. Each ID is paired with the
    /// CategoryNames entry of the same member name, so a new category needs an entry in both
    /// classes and an ID no other category uses.
    /// </summary>
    public static class CategoryIds
    {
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
        public const int AzureEventGrid = 117;
    }

    /// <summary>
    /// Display texts paired with CategoryIds by member name, for example StorageQueue is 101 and
    /// "Storage - Queue".
    /// </summary>
    public static class CategoryNames
    {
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

    #endregion

    /// <summary>
    /// A placeholder such as {0} or {1} must receive at least that many arguments in string.Format,
    /// or the call throws FormatException. A literal brace in any of these texts would have to be
    /// doubled.
    /// </summary>
    public static class ErrorMessages
    {
        // WebJobs
        public const string ERROR_WEBJOB_HAS_NEVER_RUN = "Web Job has never run";
        public const string ERROR_WEBJOB_NOT_IN_EXPECTED_TIME_FRAME = "Web Job has NO runs within the expected lookback period";
        /// <summary>
        /// The trailing line break makes any text appended after this message start on a new line.
        /// </summary>
        public const string ERROR_WEBJOB_NOT_IN_EXPECTED_DURATION = "Web Job took too long to complete within the monitoring lookback period.\r\n";
        /// <summary>
        /// These two are status values rather than sentences, meant to fill WEBJOB_STATUS_IS.
        /// </summary>
        public const string WEBJOB_STATUS_FAILED = "Failed";
        public const string WEBJOB_STATUS_STOPPED = "Stopped";
        /// <summary>
        /// string.Format with WEBJOB_STATUS_STOPPED gives "Web Job status is Stopped".
        /// </summary>
        public const string WEBJOB_STATUS_IS = "Web Job status is {0}";
        public const string WEBJOB_NO_WEBSITES = "This specifically monitored Web Job was not found in the list of Web Jobs to monitor. NOTE: No Web Sites exist with Web Jobs using the current configuration. Please review the configuration or the access rights.";
        public const string WEBJOB_MISSING_RESOURCE_GROUP = "This specifically Monitored Web Job is missing the Resource Group Name. Please set it in the Remote Configuration. This field was not available in previous versions of this agent.";
        public const string WEBJOB_RESOURCE_GROUP_UNAVAILABLE = "This specifically monitored Web Job was not found in the list of Web Jobs to monitor. Resource Group does not exist or is not accessible.";
        public const string WEBJOB_NOT_FOUND_IN_RESOURCE_GROUP = "This specifically monitored Web Job was not found in the list of Web Jobs to monitor in this Resource Group";


        // Function App
        public const string FUNCTIONAPP_NOT_RUNNING = "The site is not in the running state. Current state is: {0}";
        public const string FUNCTIONAPP_MONITORING_DISABLED = "Azure function monitoring is disabled in this subscription configuration";
        public const string FUNCTIONAPP_CONFIG_ACCESS_ERROR = "There is a problem to get the configuration for this web site, please review access rights";
        public const string FUNCTIONAPP_NO_APPINSIGHTS = "The site does not seem to have Application Insights enabled. Azure function monitoring is currently limited";
        /// <summary>
        /// Takes one argument, the error text that is reported, placed at the end of the sentence.
        /// FUNCTIONAPP_NOT_RUNNING above likewise takes the current state as its only argument.
        /// </summary>
        public const string FUNCTIONAPP_RUNTIME_UNREACHABLE = "The site is running but its Azure Functions runtime is unreachable, so no function can serve a request. This is usually caused by an invalid host.json, bad application settings or a broken extension bundle. Reported error: {0}";
        public const string FUNCTIONAPP_NO_FUNCTIONS = "The site is running but no functions were found. Either nothing is deployed, or the Azure Functions runtime failed to start";

        // Certificate
        public const string CERTIFICATE_HAS_EXPIRED = "The Certificate has expired";
        /// <summary>
        /// Takes the day threshold, so 30 gives "The Certificate expires in less than 30 days".
        /// </summary>
        public const string CERTIFICATE_EXPIRES_IN_LESS_THAN_DAYS = "The Certificate expires in less than {0} days";

        // SQL Managed Instance
        public const string SQLMANAGEDINSTANCE_STORAGE_ABOVE_ERROR_LIMIT = "Storage used is {0} % ({1} of {2}), at or above the error limit of {3} %";
        /// <summary>
        /// The error and warning storage texts share one layout: used percent, used amount, total
        /// amount, then the limit percent. With 85, "850 GB", "1 TB" and 80 this reads "Storage
        /// used is 85 % (850 GB of 1 TB), at or above the warning limit of 80 %".
        /// </summary>
        public const string SQLMANAGEDINSTANCE_STORAGE_ABOVE_WARNING_LIMIT = "Storage used is {0} % ({1} of {2}), at or above the warning limit of {3} %";
        public const string SQLMANAGEDINSTANCE_STOPPED = "The instance is stopped";
        public const string SQLMANAGEDINSTANCE_STARTING = "The instance is starting, it may take a few minutes";
        public const string SQLMANAGEDINSTANCE_STOPPING = "The instance is stopping, it may take a few minutes";
        public const string SQLMANAGEDINSTANCE_STORAGE_UNKNOWN = "Storage usage could not be read from Azure Monitor";
        public const string SQLMANAGEDINSTANCE_NOT_FOUND = "The SQL Managed Instance was not found";
        /// <summary>
        /// Takes the instance state as its only argument.
        /// </summary>
        public const string SQLMANAGEDINSTANCE_NOT_READY = "The instance is {0}";
        public const string SQLMANAGEDINSTANCE_PROVISIONING_FAILED = "The last provisioning or update of the instance failed";
        /// <summary>
        /// Takes the database name in quotes followed by its state.
        /// </summary>
        public const string SQLMANAGEDINSTANCE_DATABASE_NOT_ONLINE = "Database '{0}' is {1}";
        /// <summary>
        /// Four arguments: the days of growth history, the growth per day, the days left until
        /// full, and the limit in days. The warning text below uses the same order.
        /// </summary>
        public const string SQLMANAGEDINSTANCE_FULL_WITHIN_ERROR_LIMIT = "At the growth of the last {0} days ({1} per day) the storage is full in {2} days, within the error limit of {3} days";
        public const string SQLMANAGEDINSTANCE_FULL_WITHIN_WARNING_LIMIT = "At the growth of the last {0} days ({1} per day) the storage is full in {2} days, within the warning limit of {3} days";
        /// <summary>
        /// Three arguments: the average percent, the window in minutes and the limit percent. The
        /// worker-thread texts below use the same order.
        /// </summary>
        public const string SQLMANAGEDINSTANCE_CPU_ABOVE_ERROR_LIMIT = "Average CPU is {0} % over the last {1} minutes, at or above the error limit of {2} %";
        public const string SQLMANAGEDINSTANCE_CPU_ABOVE_WARNING_LIMIT = "Average CPU is {0} % over the last {1} minutes, at or above the warning limit of {2} %";
        public const string SQLMANAGEDINSTANCE_WORKERS_ABOVE_ERROR_LIMIT = "Worker threads in use are {0} % on average over the last {1} minutes, at or above the error limit of {2} %";
        public const string SQLMANAGEDINSTANCE_WORKERS_ABOVE_WARNING_LIMIT = "Worker threads in use are {0} % on average over the last {1} minutes, at or above the warning limit of {2} %";
        /// <summary>
        /// Takes the health state followed by its description.
        /// </summary>
        public const string SQLMANAGEDINSTANCE_RESOURCE_HEALTH = "Azure Resource Health reports the instance as {0}: {1}";

        // AppRegistration
        public const string APPREGISTRATION_DEFAULT_LOGTEXT = "This App Registration has no client secrets, no federations, no API scopes, no Certificates";
        /// <summary>
        /// Starts with " or" so it continues APPREGISTRATION_DEFAULT_LOGTEXT, giving "...no
        /// Certificates or no configured API permissions".
        /// </summary>
        public const string APPREGISTRATION_MISSING_API_PERMISSION = " or no configured API permissions";
        public const string APPREGISTRATION_CREDENTIALS_EXPIRED = "One or more App Registration credentials have expired";
        /// <summary>
        /// Warning and error share identical wording, so the text alone does not show the severity.
        /// Both take the day threshold.
        /// </summary>
        public const string APPREGISTRATION_CREDENTIALS_EXPIRE_WARNING = "One or more App Registration credentials expire in less than {0} days.";
        public const string APPREGISTRATION_CREDENTIALS_EXPIRE_ERROR = "One or more App Registration credentials expire in less than {0} days.";
        public const string APPREGISTRATION_NO_SECRETS_HAS_FEDERATED = "This App Registration has no client secrets, but has federated identity credentials";
        public const string APPREGISTRATION_NO_SECRETS_NO_FEDERATED_SCOPES_ENABLED = "This App Registration has no client secrets, is not federated and at least one API permission scope is enabled";
        public const string APPREGISTRATION_NO_SECRETS_NO_FEDERATED_SCOPES_DISABLED = "This App Registration has no client secrets, is not federated and all API permission scopes are disabled";
        public const string APPREGISTRATION_HAS_CERTIFICATES = "This App Registration has {0} certificates";
        /// <summary>
        /// Each certificate text starts with a line break so it can be appended below another App
        /// Registration message. The error and warning forms take the day threshold in quotes and
        /// end with a space.
        /// </summary>
        public const string APPREGISTRATION_CERTIFICATE_EXPIRED = "\r\nOne or more certificates has expired";
        public const string APPREGISTRATION_CERTIFICATE_EXPIRE_ERROR = "\r\nOne or more certificates are about to expire according to the Error Monitoring threshold '{0}' days ";
        public const string APPREGISTRATION_CERTIFICATE_EXPIRE_WARNING = "\r\nOne or more certificates are about to expire according to the Warning Monitoring threshold '{0}' days ";
        public const string APPREGISTRATION_INSUFFICIENT_PRIVILEGES = "The App Registration in use has insufficient privileges to read information about App Registrations. Please contact the System Administrator to resolve this issue";

        // KeyVault
        public const string KEYVAULT_KEYS_EXPIRED = "One or more Key Vault Keys have expired.";
        /// <summary>
        /// Error and warning Key Vault texts below have identical wording for keys and for secrets.
        /// Each takes only the day threshold.
        /// </summary>
        public const string KEYVAULT_SECRETS_EXPIRED = "One or more Key Vault Secrets have expired.";
        public const string KEYVAULT_KEYS_EXPIRE_IN_LESS_THAN_ERROR_DAYS = "One or more Key Vault Keys expire in less than {0} days.";
        public const string KEYVAULT_SECRETS_EXPIRE_IN_LESS_THAN_ERROR_DAYS = "One or more Key Vault Secrets expire in less than {0} days.";
        public const string KEYVAULT_KEYS_EXPIRE_IN_LESS_THAN_WARNING_DAYS = "One or more Key Vault Keys expire in less than {0} days.";
        public const string KEYVAULT_SECRETS_EXPIRE_IN_LESS_THAN_WARNING_DAYS = "One or more Key Vault Secrets expire in less than {0} days.";

        // API Management
        public const string APIM_CERTIFICATE_HAS_EXPIRED = "Certificate has expired";
        /// <summary>
        /// Takes the error threshold as its only argument.
        /// </summary>
        public const string APIM_CERTIFICATE_ABOUT_TO_EXPIRE = "Certificate is about to expire according to current error threshold: {0}";
        /// <summary>
        /// Takes the network status, and the text ends with a space.
        /// </summary>
        public const string APIM_NETWORK_STATUS_NOT_OPERATIONAL = "The curent status is not operational. Status: {0} ";
        public const string APIM_NETWORK_STATUS_LOST_CONNECTIVITY = "The service seems to have lost network connectivity to the resource inside the Virtual Network";

        // Storage
        public const string STORAGE_ACCOUNT_CONFIG_PROBLEMS = "There are one or more problems with this storage configuration. Sync your view and check the monitoring configuration";
        /// <summary>
        /// Wraps the underlying message in quotes as its single argument.
        /// </summary>
        public const string STORAGE_ACCOUNT_CONFIG_PROBLEMS_WITH_MESSAGE = "There are one or more problems with this storage configuration. Message: '{0}'";

        /// <summary>
        /// Both file share texts take the share name first and the directory or folder second.
        /// </summary>
        public const string STORAGE_FILESHARE_PROBLEM = "There is a problem with the file share '{0}' or directory '{1}'. Make sure to validate the configuration and review the assigned access rights. The diagnostics file may contain additional information about the problem.";
        public const string STORAGE_FILESHARE_NOT_AVAILABLE = "File share '{0}' and/or folder '{1}' does not exists or is not available. Check configuration and user rights assignment";
        public const string STORAGE_FILESHARE_ERROR_THRESHOLD = "Found file(s) that have been in the specified folder for longer than the error threshold time span";
        public const string STORAGE_FILESHARE_WARNING_THRESHOLD = "Found file(s) that have been in the specified folder for longer than the warning threshold time span Warning";

        /// <summary>
        /// Takes the container name in quotes. The text that follows takes the exception message
        /// after a comma.
        /// </summary>
        public const string STORAGE_BLOB_PROBLEM = "Failed to get blobs for '{0}' container. Please investigate the diagnostics files for more details";
        public const string STORAGE_BLOB_EVALUATION_EXCEPTION = "Failed to evaluate Blob storage, {0}";
        public const string STORAGE_BLOB_EVALUATION_GENERAL_ERROR = "Failed to evaluate Blob storage, please investigate the diagnostics files for more details";
        public const string STORAGE_BLOB_ERROR_THRESHOLD = "Found blob(s) that have been in the specified blob container for longer than the error threshold time span";
        public const string STORAGE_BLOB_WARNING_THRESHOLD = "Found blob(s) that have been in the specified blob container for longer than the warning threshold time span";

        /// <summary>
        /// The depth texts take a message count in quotes, while the age texts below take the age
        /// threshold in quotes.
        /// </summary>
        public const string STORAGE_QUEUE_ERROR_DEPTH = "Too many messages detected. The Queue depth is above the error threshold of '{0}' messages";
        public const string STORAGE_QUEUE_WARNING_DEPTH = "Too many messages detected. The Queue depth is above the warning threshold of '{0}' messages";
        public const string STORAGE_QUEUE_ERROR_AGE = "First message on the Queue is older than the error threshold of '{0}'";
        public const string STORAGE_QUEUE_WARNING_AGE = "First message on the Queue is older than the warning threshold of '{0}'";
        public const string STORAGE_QUEUE_NOT_FOUND = "This specifically monitored Storage Queue was not found in the list of Storage Queues to monitor";

        // Datafactory
        public const string DATAFACTORY_FAILED = "Data Factory Failed. Provisioning state is '{0}'";
        /// <summary>
        /// Takes the provisioning state in quotes, as does DATAFACTORY_FAILED above.
        /// </summary>
        public const string DATAFACTORY_PROVISIONING_STATE = "Data Factory provisioning state is '{0}'";
        public const string DATAFACTORY_INVALID_PROPERTIES = "Invalid Data Factory properties or Provisioning State. For more details please investigate the Diagnostics files";
        public const string DATAFACTORY_NO_PIPELINES = "Bad Configuration - Not operational. There are no Pipelines configured for this Data Factory";

        // Azure Functions scaling
        public const string FUNCTION_DISABLED = "Disabled";

        //Azure Functions monitoring
        public const string FUNCTION_NO_LONGER_EXISTS = "This specific monitored Function does no longer exist in the current set of available/accessible/deployed Azure Functions";
        public const string FUNCTION_NO_PROBLEMS = "There are no problems within the monitoring lookback period";
        public const string FUNCTION_FAILED_EXECUTIONS = "One or more failed executions exist within the monitoring lookback period";
        public const string FUNCTION_TOO_MANY_EXECUTIONS = "Too many executions exist within the monitoring lookback period";
        public const string FUNCTION_TOO_FEW_EXECUTIONS = "Too few executions exist within the monitoring lookback period";
        public const string FUNCTION_EXECUTION_TOO_LONG = "One or more executions took too long time to execute within the monitoring lookback period";
        /// <summary>
        /// Both "not usable" texts take the hosting app's current state.
        /// </summary>
        public const string FUNCTION_APP_NOT_USABLE = "This function cannot serve requests because the Function App hosting it is not operational. Current state is: {0}";
        public const string WEBJOB_APP_NOT_USABLE = "This Web Job cannot run because the Web App hosting it is not operational. Current state is: {0}";

        // Container Apps
        public const string CONTAINERAPP_RUNNING_STATUS_UNKNOWN = "The running status of this Container App could not be determined";
        /// <summary>
        /// The expiry texts take the domain, the expiry, the thumbprint and, for error and warning,
        /// the limit in days.
        /// </summary>
        public const string CONTAINERAPP_DOMAIN_CERTIFICATE_EXPIRED = "The certificate bound to custom domain '{0}' expired on {1} (thumbprint {2})";
        public const string CONTAINERAPP_DOMAIN_CERTIFICATE_EXPIRES_ERROR = "The certificate bound to custom domain '{0}' expires on {1} (thumbprint {2}), within the Error limit of {3} days";
        public const string CONTAINERAPP_DOMAIN_CERTIFICATE_EXPIRES_WARNING = "The certificate bound to custom domain '{0}' expires on {1} (thumbprint {2}), within the Warning limit of {3} days";
        /// <summary>
        /// Six arguments: the domain, the older thumbprint and its expiry, the Container App name,
        /// then the newer thumbprint and its expiry.
        /// </summary>
        public const string CONTAINERAPP_DOMAIN_CERTIFICATE_OLDER_COPY = "The certificate bound to custom domain '{0}' (thumbprint {1}, expires {2}) is an older copy: Container App '{3}' is bound to a newer copy of the same certificate (thumbprint {4}, expires {5})";

        // WebJob extra
        public const string WEBJOB_TIMESPAN_CONFIG_INVALID = "Check the configuration of the Warning/Error Time Span for Subscription: '{0}'";
        /// <summary>
        /// Takes the subscription name in quotes, as does the general time span text above.
        /// </summary>
        public const string WEBJOB_TIMESPAN_SPECIFIC_CONFIG_INVALID = "Check the specific Web Jobs configuration of the Warning/Error Time Span for Subscription: '{0}'";

        // DataFactory extra
        public const string DATAFACTORY_PIPELINE_NO_ACTIVITIES = "Incomplete/not operational; The {0} pipeline should have at least one Activity";
        /// <summary>
        /// DATAFACTORY_PIPELINE_NO_ACTIVITIES above takes the pipeline name. These run-count texts
        /// take no arguments.
        /// </summary>
        public const string DATAFACTORY_PIPELINE_TOO_MANY_RUNS = "There are too many runs within the monitoring lookback period";
        public const string DATAFACTORY_PIPELINE_TOO_FEW_RUNS = "There are too few runs within the monitoring lookback period";
        /// <summary>
        /// Only the error duration text ends with a line break, so text appended to it starts on a
        /// new line while the warning text joins on the same line.
        /// </summary>
        public const string DATAFACTORY_PIPELINE_DURATION_ERROR = "One or more runs took longer than expected to complete within the monitoring lookback period\r\n";
        public const string DATAFACTORY_PIPELINE_DURATION_WARNING = "One or more runs took longer than expected to complete within the monitoring lookback period";

        /// <summary>
        /// The severity word is part of the text itself, so these two must not be given another
        /// severity prefix.
        /// </summary>
        public const string DATAFACTORY_PIPELINE_INPROGRESS_ERROR = "Error: The allowed runtime threshold has been surpassed for one or more pipeline runs";
        public const string DATAFACTORY_PIPELINE_INPROGRESS_WARNING = "Warning: The allowed runtime threshold has been surpassed for one or more pipeline runs";

        public const string DATAFACTORY_PIPELINE_FAILED_RUNS = "There is one or more failed pipeline runs within the monitoring lookback period";

        // Event hub
        public const string EVENTHUB_RESOURCEID_MISSING = "Configuration error: the Resource ID is missing or has an invalid configuration. Please contact the System Administrator to update this configuration";
        /// <summary>
        /// Takes the Event Hub name and then the resource group name, both in quotes.
        /// </summary>
        public const string EVENTHUB_NOT_EXISTS = "Target Event Hub: '{0}' from Resource ID does not exist. Ensure the configuration is valid and the Resource Group: '{1}' with the target Event Hub entity is included in the Monitoring";
        public const string EVENTHUB_DISABLED = "Event Hub is Disabled";
    }
}
