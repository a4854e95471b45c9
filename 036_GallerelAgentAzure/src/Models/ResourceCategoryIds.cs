namespace Gallerel.Agent.Azure.Models;

/// <summary>
/// Resource Category IDs used for categorizing Azure resources in monitoring.
/// </summary>
public static class ResourceCategoryIds
{
    // Storage resources
    public const int STORAGE = 1;
    /// <summary>
    /// Storage (1) comes first, but the Web Job IDs 2 and 3 sit before the other storage IDs 4 to
    /// 6. The grouping of the comments does not follow numeric order.
    /// </summary>
    public const int WEBJOBTRIGGERED = 2;
    public const int WEBJOBCONTINUOUS = 3;
    public const int STORAGEFILESHARE = 4;
    public const int STORAGEBLOB = 5;
    public const int STORAGEQUEUE = 6;

    // Azure Subscription resources
    public const int SUBSCRIPTION = 7;
    /// <summary>
    /// These IDs run from 1 to 33 with no gaps. New entries should take 34 upward, so existing
    /// values are never reused or shifted.
    /// </summary>
    public const int RESOURCEGROUP = 8;

    // Function resources
    public const int FUNCTION = 9;
    /// <summary>
    /// A failed execution has its own category, separate from FUNCTION.
    /// </summary>
    public const int FUNCTIONFAILEDEXECUTION = 10;

    // Web Site resources
    public const int WEBSITEWEBAPP = 11;
    public const int WEBSITEFUNCTIONAPP = 12;

    // Event Grid resources
    public const int EVENTGRIDTOPIC = 13;
    public const int EVENTGRIDTOPICSUBSCRIPTION = 14;

    // Event Hub resources
    public const int EVENTHUB = 15;
    public const int EVENTHUBNAMESPACE = 16;

    // Application Insights resources
    public const int APPLICATIONINSIGHT = 17;

    // API Management Service resources
    public const int APIMANAGEMENTSERVICE = 18;
    public const int APIMANAGEMENTSERVICEAPI = 19;
    public const int APIMANAGEMENTSERVICELOGGER = 20;
    public const int APIMANAGEMENTSERVICECERTIFICATE = 21;

    // Certificate resources
    public const int CERTIFICATE = 22;

    // Data Factory resources
    public const int DATAFACTORY = 23;
    public const int DATAFACTORYPIPELINE = 24;
    /// <summary>
    /// A failed run has its own category, separate from DATAFACTORYPIPELINE.
    /// </summary>
    public const int DATAFACTORYPIPELINEFAILEDRUNS = 25;

    // API Management Service resources
    public const int APIMANAGEMENTNETWORKSTATUS = 26;
    
    // App Registration resources
    public const int APPREGISTRATION = 27;
    
    // Key Vault resources
    public const int KEYVAULT = 28;
    
    // Container App resources
    public const int CONTAINERAPP = 29;
    public const int CONTAINERAPPSENVIRONMENT = 30;
    
    // Cosmos DB resources
    public const int COSMOSDB = 31;
    /// <summary>
    /// Every constant here must have a same-named partner in ResourceCategoryNames. The two classes
    /// are paired only by member name.
    /// </summary>
    public const int COSMOSDBCONTAINER = 32;
    public const int COSMOSDBSCRIPT = 33;
}

/// <summary>
/// Resource Category Names used for display and configuration purposes.
/// </summary>
public static class ResourceCategoryNames
{
    // Web Job resources
    public const string WEBJOBTRIGGERED = "Web Job - Triggered";
    /// <summary>
    /// The display strings are independent of CategoryNames in Constants. "Web Job - Triggered"
    /// here differs from "App Services - WebJob Triggered" there.
    /// </summary>
    public const string WEBJOBCONTINUOUS = "Web Job - Continuous";

    // Storage resources
    public const string STORAGE = "Storage Account";
    /// <summary>
    /// These storage texts match the Constants.CategoryNames values exactly, so a rename in only
    /// one place will break equality checks between them.
    /// </summary>
    public const string STORAGEFILESHARE = "Storage - File Share";
    public const string STORAGEBLOB = "Storage - Blob Container";
    public const string STORAGEQUEUE = "Storage - Queue";

    // Function resources
    public const string FUNCTION = "Function";
    public const string FUNCTIONFAILEDEXECUTION = "Function - Failed Execution";

    // Web Site resources
    public const string WEBSITEWEBAPP = "Web Site - Web App";
    public const string WEBSITEFUNCTIONAPP = "Web Site - Function App";

    // Azure Subscription resources
    public const string SUBSCRIPTION = "Azure Subscription";
    public const string RESOURCEGROUP = "Resource Group";

    // Event Grid resources
    public const string EVENTGRIDTOPIC = "Event Grid Topic";
    public const string EVENTGRIDTOPICSUBSCRIPTION = "Event Grid Topic Subscription";

    // Event Hub resources
    public const string EVENTHUB = "Event Hub";
    /// <summary>
    /// The family prefix is the text before " - ". "Event Hub - Namespace" therefore falls in the
    /// "Event Hub" family.
    /// </summary>
    public const string EVENTHUBNAMESPACE = "Event Hub - Namespace";

    // Application Insights resources
    public const string APPLICATIONINSIGHT = "Application Insights";

    // API Management
    public const string APIMANAGEMENTSERVICE = "API Management Service";
    public const string APIMANAGEMENTSERVICEAPI = "API Management Service - API";
    public const string APIMANAGEMENTSERVICELOGGER = "API Management Service - Logger";
    public const string APIMANAGEMENTSERVICECERTIFICATE = "API Management Service - Certificate";

    // Certificate resources
    public const string CERTIFICATE = "Certificate";

    // Azure Active Directory resources
    public const string APPREGISTRATION = "App Registration";

    // Azure Key Vault resources
    public const string KEYVAULT = "Key Vault";

    // Data Factory resources
    public const string DATAFACTORY = "Data Factory";
    public const string DATAFACTORYPIPELINE = "Data Factory Pipeline";
    public const string DATAFACTORYPIPELINEFAILEDRUNS = "Data Factory Pipeline - Failed Run";

    // Container App
    public const string CONTAINERAPP = "Container App";
    public const string CONTAINERAPPSENVIRONMENT = "Container App - Environment";
    
    // API Management Service resources
    public const string APIMANAGEMENTNETWORKSTATUS = "API Management Service - Network Status";

    // Cosmos DB resources
    public const string COSMOSDB = "Cosmos DB";
    public const string COSMOSDBCONTAINER = "Cosmos DB - Container";
    public const string COSMOSDBSCRIPT = "Cosmos DB - Script";
}
