using System;
namespace Gallerel.Agent.AzureLogicApps.PlaywrightTests
{
    public static class Values
    {
        // Gallerel webclient URL
        // Add the URL to the Gallerel web client in here: http://localhost/Gallerel/Gallerel.WebClient. 
        // Make sure to check example in "Certificate based access against LogApi (Client Certificate with 
        // self signed URL or enforced client certificate).
        public static readonly string BaseUrl = "http://localhost:8050/Gallerel/Dev/WebClient/";

        // Gallerel Api URL
        public static readonly string GallerelApiUrl = "http://localhost:8050/Gallerel/Dev/Api/"; //Your pipeline can search it. But if you have other ways. Feel free to do so..

        // LogApi Url, without any URL posamble http:// or https https:// is required
        public static readonly string LogApiUrl = "http://localhost:8050/Gallerel/Dev/logapi";

        // Gallerel Id of the instance, after installation, set the id like the agent id, chek in Settings.json.
        public static readonly int LogAgentId = 105;

        // For the Gallerel DIAGNOSTICS API test
        // Add the path to your settingsfile - where the agent is installed in the test environment
        public static readonly string SettingsFilePath = @"C:\Program Files\Gallerel\Agent - Azure Logic Apps\Settings.json";

        // Add the path to your diagnosticsfile - where the agent is installed in the test environment
        public static readonly string DiagnosticsFilePath = @"C:\Program Files\Gallerel\Agent - Azure Logic Apps\DiagnosticsFiles\diagnostic.log.json";

        // Windows username, to access the diagnostics URL, login
        public static readonly String Username = @"DEV\Administrator";

        // Password
        public static readonly String Password = "<password>";

        // Resourcegroup name where the LogicApps lives
        public static readonly String ResourceGroupName = System.Environment.GetEnvironmentVariable("DEPLOYAZURERESOURCES_RECOURCEGROUPNAME");

        // Name of the Azure subscription
        public static readonly String SubscriptionName = System.Environment.GetEnvironmentVariable("DEPLOYAZURERESOURCES_SUBSCRIPTIONNAME");

        // Azure subscription id where the LogicApps lives
        public static readonly String SubscriptionId = System.Environment.GetEnvironmentVariable("DEPLOYAZURERESOURCES_SUBSCRIPTIONID");

        // Name of the Event Hub namespace name: ${projectName}-{environmentShortName}-${acronym}-ehn
        public static readonly String EventhubNamespaceName = System.Environment.GetEnvironmentVariable("DEPLOYAZURERESOURCES_EVENTHUBNAMESPACENAME");

        // Name of the Event Hub name: ${projectName}-{environmentShortName}-${acronym}-eh
        public static readonly String EventhubName = System.Environment.GetEnvironmentVariable("DEPLOYAZURERESOURCES_EVENTHUBNAME");

        // Name of the Standard LogicApps : ${projectName}-{environmentShortName}-${acronym}-lap
        public static readonly String StandardLogicAppName = System.Environment.GetEnvironmentVariable("DEPLOYAZURERESOURCES_STANDARDLOGICAPPSNAME");

        // TenantId used by the service principal
        public static readonly String TenantId = System.Environment.GetEnvironmentVariable("DEPLOYAZURERESOURCES_TENANTID");

        // The ClientId used as username to the service principal
        public static readonly String ClientId = System.Environment.GetEnvironmentVariable("DEPLOYAZURERESOURCES_CLIENTID");

        // Secret / Password for the service principal
        public static readonly String ClientSecret = System.Environment.GetEnvironmentVariable("DEPLOYAZURERESOURCES_CLIENTSECRET");

        // Connection String for the Event hub namespace
        // i.e. "SharedAccessKey=<yourAccessKey>"
        public static readonly String EventhubConnectionstring = System.Environment.GetEnvironmentVariable("DEPLOYAZURERESOURCES_EVENTHUBNAMESPACECONNECTIONSTRING");

        // Connection String for the Storage Account
        // i.e. "SharedAccessKey=<yourAccessKey>"
        public static readonly String StorageConnectionstring = System.Environment.GetEnvironmentVariable("DEPLOYAZURERESOURCES_STORAGEACCOUNTCONNECTIONSTRING");

        // Name of the storage container in the storage account
        public static readonly String StorageContainerName = System.Environment.GetEnvironmentVariable("DEPLOYAZURERESOURCES_STORAGECONTAINERNAME");


        // To trigger an instance where the stateful workflow afterwards Will fail, complete for you test
        public static readonly String StatefulFailedConsumtionWorkflowUrl = System.Environment.GetEnvironmentVariable("DEPLOYAZURERESOURCES_FAILINGCONSUMTIONWORKFLOWURL");

        // To trigger an instance where the stateful workflow afterwards Will fail, complete for you test
        public static readonly String StatefulFailedStandardWorkflowUrl = System.Environment.GetEnvironmentVariable("DEPLOYAZURERESOURCES_STATEFULFAILINGURL");

        // To trigger an instance where the consumption stateful workflow afterwards Will be successul, complete for you test
        public static readonly String StatefulSuccessfulConsumptionWorkflowUrl = System.Environment.GetEnvironmentVariable("DEPLOYAZURERESOURCES_SUCCESSFULCONSUMPTIONWORKFLOWURL");

        // To trigger an instance where the standard stateful workflow afterwards Will be successul, complete for you test
        public static readonly String StatefulSuccessfulStandardWorkflowUrl = System.Environment.GetEnvironmentVariable("DEPLOYAZURERESOURCES_STATEFULSUCCESSFULURL");

        // To trigger an instance where the stateless workflow Will fail, complete for you test
        public static readonly String StatelessFailedStandardWorkflowUrl = System.Environment.GetEnvironmentVariable("DEPLOYAZURERESOURCES_STATELESSFAILINGURL");

        // To trigger an instance where the stateless workflow Will be successul, complete for you test
        public static readonly String StatelessSuccessfulStandardWorkflowUrl = System.Environment.GetEnvironmentVariable("DEPLOYAZURERESOURCES_STATELESSSUCCESSFULURL");

        // To trigger a workflowinstance You have to set test data in your LogicApps that will trigger a monitoringview instance
        public static readonly String StatefulTriggerWorkflowUrl = System.Environment.GetEnvironmentVariable("DEPLOYAZURERESOURCES_TRIGGERTESTWORKFLOWURL");
    }
}
