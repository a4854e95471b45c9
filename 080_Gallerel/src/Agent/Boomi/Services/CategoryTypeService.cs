/*
 * Defines the fixed set of Boomi monitoring categories this agent reports under and exposes them
 * through the category service interface. Each category is a public instance field holding a
 * CategoryDto with an id, a name and a description. GetCategories gathers all nine fields into a
 * list. Because the fields are public and not readonly, a caller that replaces one changes what
 * later calls return on that instance.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.Boomi.Services
{
    public class CategoryTypeService : ICategoryTypeService
    {
        /// <summary>
        /// Ids 1 through 7 run consecutively, and the last two entries jump to 98 and 100, so a new
        /// category needs an id not already used here to keep ids distinct.
        /// </summary>
        public CategoryDto Atom = new()
        {
            CategoryId = 1,
            Name = "Atom",
            Description = "Boomi single-tenant runtime engine"
        };

        public CategoryDto Process = new()
        {
            CategoryId = 2,
            Name = "Process",
            Description = "Boomi integration process"
        };

        public CategoryDto ProcessFailedExecution = new()
        {
            CategoryId = 3,
            Name = "Process - Failed Execution",
            Description = "Failed Boomi process executions"
        };

        public CategoryDto Account = new()
        {
            CategoryId = 4,
            Name = "Account",
            Description = "Boomi account information including licensing and support"
        };

        public CategoryDto Environment = new()
        {
            CategoryId = 5,
            Name = "Environment",
            Description = "Boomi deployment environment"
        };

        public CategoryDto Molecule = new()
        {
            CategoryId = 6,
            Name = "Molecule",
            Description = "Boomi clustered runtime engine with high availability"
        };

        public CategoryDto DeployedCertificate = new()
        {
            CategoryId = 7,
            Name = "Deployed Certificate",
            Description = "SSL/TLS certificates deployed in Boomi environments"
        };

        // Category Flood
        public CategoryDto Flood = new()
        {
            CategoryId = 98,
            Name = "Flood",
            Description = ""
        };

        // Category AI Diagnostics (category_id = 100)
        public CategoryDto AiDiagnostics = new()
        {
            CategoryId = 100,
            Name = "Ai Diagnostics",
            Description = "AI-based diagnostics and log analysis"
        };

        /// <summary>
        /// Builds a new list on every call, in id order 1–7, 98, 100. Callers can add to or remove
        /// from the returned list without touching the fields, but the DTOs inside are the same
        /// instances the fields hold.
        /// </summary>
        public IEnumerable<CategoryDto> GetCategories()
        {
            // Return the categories
            var categoriesList = new List<CategoryDto>
                {
                    Atom,
                    Process,
                    ProcessFailedExecution,
                    Account,
                    Environment,
                    Molecule,
                    DeployedCertificate,
                    Flood,
                    AiDiagnostics
                };

            return categoriesList;
        }
    }
}
