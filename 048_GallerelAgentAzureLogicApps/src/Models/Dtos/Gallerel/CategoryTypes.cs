/*
 * Defines the fixed log categories with ids 1 through 6, and GetCategories returns all six in a
 * new list on every call.
 */
using Gallerel.Contracts.Agent.Source;

namespace Gallerel.Agent.AzureLogicApps.Models.Dtos.Gallerel;

public static class CategoryTypes
{
    /// <summary>
    /// Gets the categories.
    /// </summary>
    public static IEnumerable<CategoryDto> GetCategories()
    {
            // The list follows this written order, not id order: Failed Triggers, id 4, comes
            // before Failed Runs, id 3. Static fields are initialized before first use, so no
            // entry is null.
            return new List<CategoryDto>()
            {
                LOGCONFIGURATION,
                LOGICAPP,
                LOGICAPPFAILEDTRIGGERS,
                LOGICAPPFAILEDRUNS,
                AZURESUBSCRIPTION,
                AZURERESOURCEGROUP,
            };
    }

    /// <summary>
    /// Each entry pairs a numeric CategoryId with a display name, and every Description is empty.
    /// </summary>
    public static CategoryDto LOGCONFIGURATION = new()
    {
        CategoryId = 1,
        Name = "Log Configuration",
        Description = ""
    };

    public static CategoryDto LOGICAPP = new()
    {
        CategoryId = 2,
        Name = "Logic App",
        Description = ""
    };

    public static readonly CategoryDto LOGICAPPFAILEDRUNS = new()
    {
        CategoryId = 3,
        Name = "Failed Runs",
        Description = ""
    };
    public static readonly CategoryDto LOGICAPPFAILEDTRIGGERS = new()
    {
        CategoryId = 4,
        Name = "Failed Triggers",
        Description = ""
    };
    public static readonly CategoryDto AZURESUBSCRIPTION = new()
    {
        CategoryId = 5,
        Name = "Azure Subscription",
        Description = ""
    };
    public static readonly CategoryDto AZURERESOURCEGROUP = new()
    {
        CategoryId = 6,
        Name = "Resource Group",
        Description = ""
    };
}
