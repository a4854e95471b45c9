/*
 * Builds the fixed set of Dynamics CRM monitoring categories, pairing each identifier from
 * Models.DynamicsCRMCategories with a readable name and an empty description.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Contracts.DataContracts;

namespace Gallerel.MonitoringAgent.DynamicsCRM.Helpers
{
    public static class CategoriesHelper
    {
        /// <summary>
        /// Creates a new list of nine categories on every call, so a caller that changes its copy
        /// does not affect later calls; entries keep the order of the initializer below.
        /// </summary>
        internal static List<Category> CreateCategories()
        {
            List<Category> categories;

            categories = new List<Category>()
            {
                new Category() { CategoryId = Models.DynamicsCRMCategories.DynamicsCRMInstance, Name = "Dynamics CRM Instance", Description = "" },
                new Category() { CategoryId = Models.DynamicsCRMCategories.ResourcesInUse, Name = "Resources in use", Description = "" },
                new Category() { CategoryId = Models.DynamicsCRMCategories.Audit, Name = "Audit", Description = "" },
                new Category() { CategoryId = Models.DynamicsCRMCategories.Workflow, Name = "Workflow", Description = "" },
                new Category() { CategoryId = Models.DynamicsCRMCategories.Dialog, Name = "Dialog", Description = "" },
                new Category() { CategoryId = Models.DynamicsCRMCategories.BusinessRule, Name = "Business Rule", Description = "" },
                new Category() { CategoryId = Models.DynamicsCRMCategories.Action, Name = "Action", Description = "" },
                new Category() { CategoryId = Models.DynamicsCRMCategories.BusinessProcessFlow, Name = "Business Process Flow", Description = "" },
                new Category() { CategoryId = Models.DynamicsCRMCategories.ProcessingStep, Name = "Processing step", Description = "" }
            };

            return categories;
        }
    }
}
