/*
 * Supplies the agent's category list, which Program registers through AddCategoryTypes.
 * GetCategories builds the list from the shared id and name constants of the resource categories.
 * The AI diagnostics entry comes first and one hand-written entry comes last, and every entry
 * except AI diagnostics gets an empty description. Adding a resource kind means adding its id and
 * name to this list.
 */
using Gallerel.Agent.Azure.Models;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.Azure.Services;

/// <summary>
/// The categories of the Azure agent: the ids the processors give their resources
/// (ResourceCategoryIds) under their names (ResourceCategoryNames), which the actions are keyed by.
/// </summary>
public class CategoryTypeService : ICategoryTypeService
{
    /// <summary>
    /// A public, writable instance field rather than a property. Each CategoryTypeService holds its
    /// own DTO, and GetCategories returns that same object on every call, so a change made through
    /// one returned list shows up in later calls.
    /// </summary>
    public CategoryDto AiDiagnostics = new CategoryDto { CategoryId = Constants.CategoryIds.AiDiagnostics, Name = Constants.CategoryNames.AiDiagnostics, Description = "AI-based diagnostics and log analysis" };

    /// <summary>
    /// The collection expression builds a fresh collection on each call, with entries in the order
    /// listed. Apart from AiDiagnostics, every entry is a new CategoryDto, so callers may modify
    /// those entries without affecting later calls.
    /// </summary>
    public IEnumerable<CategoryDto> GetCategories() =>
    [
        AiDiagnostics,
        Category(ResourceCategoryIds.STORAGE, ResourceCategoryNames.STORAGE),
        Category(ResourceCategoryIds.WEBJOBTRIGGERED, ResourceCategoryNames.WEBJOBTRIGGERED),
        Category(ResourceCategoryIds.WEBJOBCONTINUOUS, ResourceCategoryNames.WEBJOBCONTINUOUS),
        Category(ResourceCategoryIds.STORAGEFILESHARE, ResourceCategoryNames.STORAGEFILESHARE),
        Category(ResourceCategoryIds.STORAGEBLOB, ResourceCategoryNames.STORAGEBLOB),
        Category(ResourceCategoryIds.STORAGEQUEUE, ResourceCategoryNames.STORAGEQUEUE),
        Category(ResourceCategoryIds.SUBSCRIPTION, ResourceCategoryNames.SUBSCRIPTION),
        Category(ResourceCategoryIds.RESOURCEGROUP, ResourceCategoryNames.RESOURCEGROUP),
        Category(ResourceCategoryIds.FUNCTION, ResourceCategoryNames.FUNCTION),
        Category(ResourceCategoryIds.FUNCTIONFAILEDEXECUTION, ResourceCategoryNames.FUNCTIONFAILEDEXECUTION),
        Category(ResourceCategoryIds.WEBSITEWEBAPP, ResourceCategoryNames.WEBSITEWEBAPP),
        Category(ResourceCategoryIds.WEBSITEFUNCTIONAPP, ResourceCategoryNames.WEBSITEFUNCTIONAPP),
        Category(ResourceCategoryIds.EVENTGRIDTOPIC, ResourceCategoryNames.EVENTGRIDTOPIC),
        Category(ResourceCategoryIds.EVENTGRIDTOPICSUBSCRIPTION, ResourceCategoryNames.EVENTGRIDTOPICSUBSCRIPTION),
        Category(ResourceCategoryIds.EVENTHUB, ResourceCategoryNames.EVENTHUB),
        Category(ResourceCategoryIds.EVENTHUBNAMESPACE, ResourceCategoryNames.EVENTHUBNAMESPACE),
        Category(ResourceCategoryIds.APPLICATIONINSIGHT, ResourceCategoryNames.APPLICATIONINSIGHT),
        Category(ResourceCategoryIds.APIMANAGEMENTSERVICE, ResourceCategoryNames.APIMANAGEMENTSERVICE),
        Category(ResourceCategoryIds.APIMANAGEMENTSERVICEAPI, ResourceCategoryNames.APIMANAGEMENTSERVICEAPI),
        Category(ResourceCategoryIds.APIMANAGEMENTSERVICELOGGER, ResourceCategoryNames.APIMANAGEMENTSERVICELOGGER),
        Category(ResourceCategoryIds.APIMANAGEMENTSERVICECERTIFICATE, ResourceCategoryNames.APIMANAGEMENTSERVICECERTIFICATE),
        Category(ResourceCategoryIds.CERTIFICATE, ResourceCategoryNames.CERTIFICATE),
        Category(ResourceCategoryIds.DATAFACTORY, ResourceCategoryNames.DATAFACTORY),
        Category(ResourceCategoryIds.DATAFACTORYPIPELINE, ResourceCategoryNames.DATAFACTORYPIPELINE),
        Category(ResourceCategoryIds.DATAFACTORYPIPELINEFAILEDRUNS, ResourceCategoryNames.DATAFACTORYPIPELINEFAILEDRUNS),
        Category(ResourceCategoryIds.APIMANAGEMENTNETWORKSTATUS, ResourceCategoryNames.APIMANAGEMENTNETWORKSTATUS),
        Category(ResourceCategoryIds.APPREGISTRATION, ResourceCategoryNames.APPREGISTRATION),
        Category(ResourceCategoryIds.KEYVAULT, ResourceCategoryNames.KEYVAULT),
        Category(ResourceCategoryIds.CONTAINERAPP, ResourceCategoryNames.CONTAINERAPP),
        Category(ResourceCategoryIds.CONTAINERAPPSENVIRONMENT, ResourceCategoryNames.CONTAINERAPPSENVIRONMENT),
        Category(ResourceCategoryIds.COSMOSDB, ResourceCategoryNames.COSMOSDB),
        Category(ResourceCategoryIds.COSMOSDBCONTAINER, ResourceCategoryNames.COSMOSDBCONTAINER),
        Category(ResourceCategoryIds.COSMOSDBSCRIPT, ResourceCategoryNames.COSMOSDBSCRIPT),
        // The id SqlManagedInstanceMonitorDataProcessor gives its resources, under the generated actions' category name.
        Category(34, "SQL Managed Instance"),
    ];

    /// <summary>
    /// Pairs an id with a name and an empty description. CategoryId takes the int exactly as given,
    /// so nothing here checks for duplicate ids.
    /// </summary>
    private static CategoryDto Category(int id, string name) => new() { CategoryId = id, Name = name, Description = "" };
}
