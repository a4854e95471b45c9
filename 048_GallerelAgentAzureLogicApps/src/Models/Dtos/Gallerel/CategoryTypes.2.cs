/*
 * Defines the fixed set of six categories the agent reports, each a CategoryDto with a numeric id
 * and a display name, and hands them out through GetCategories.
 */
namespace Gallerel.Agent.AzureLogicApps.Models.Dtos.Gallerel
{
    using global::Gallerel.Contracts.Agent.Source;

    public static class CategoryTypes
    {
        /// <summary>
        /// Builds a new list on each call, so callers can add or remove items without affecting
        /// later calls, though the CategoryDto objects in it are the shared static instances. The
        /// list puts Failed Triggers (id 4) before Failed Runs (id 3), so its order is not by
        /// CategoryId.
        /// </summary>
        public static IEnumerable<CategoryDto> GetCategories()
        {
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

        public static CategoryDto LOGCONFIGURATION = new CategoryDto()
        {
            CategoryId = 1,
            Name = "Log Configuration",
            Description = "",
        };

        public static CategoryDto LOGICAPP = new CategoryDto()
        {
            CategoryId = 2,
            Name = "Logic App",
            Description = "",
        };

        public static readonly CategoryDto LOGICAPPFAILEDRUNS = new CategoryDto()
        {
            CategoryId = 3,
            Name = "Failed Runs",
            Description = "",
        };

        public static readonly CategoryDto LOGICAPPFAILEDTRIGGERS = new CategoryDto()
        {
            CategoryId = 4,
            Name = "Failed Triggers",
            Description = "",
        };

        public static readonly CategoryDto AZURESUBSCRIPTION = new CategoryDto()
        {
            CategoryId = 5,
            Name = "Azure Subscription",
            Description = "",
        };

        public static readonly CategoryDto AZURERESOURCEGROUP = new CategoryDto()
        {
            CategoryId = 6,
            Name = "Resource Group",
            Description = "",
        };
    }
}
