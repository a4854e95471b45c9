/*
 * Supplies the fixed category list the Source declares: five Mule 3.x kinds (server, application,
 * connector, endpoint, flow) and four Mule 4.x kinds (application, hybrid server, hybrid flow,
 * CloudHub). Each entry pairs an id constant with the matching name constant.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.Mule.Models;

namespace Gallerel.MonitoringAgent.Mule.Helpers
{
    /// <summary>
    /// The categories of the Source; each name is the categoryName the actions are filtered by.
    /// </summary>
    public static class CategoriesHelper
    {
        /// <summary>
        /// A new list is built on each call, so a caller may change it without affecting later
        /// calls. When adding a category, keep its MuleCategories id and its MuleCategoryName value
        /// in step, because the name is what the actions are filtered by.
        /// </summary>
        internal static List<Category> CreateCategories()
        {
            return new List<Category>
            {
                new Category { CategoryId = MuleCategories.Server, Name = MuleCategoryName.Server, Description = "Mule 3.x runtime" },
                new Category { CategoryId = MuleCategories.Application, Name = MuleCategoryName.Application, Description = "Mule 3.x application" },
                new Category { CategoryId = MuleCategories.Connector, Name = MuleCategoryName.Connector, Description = "Mule 3.x connector" },
                new Category { CategoryId = MuleCategories.EndPoint, Name = MuleCategoryName.EndPoint, Description = "Mule 3.x endpoint" },
                new Category { CategoryId = MuleCategories.Flow, Name = MuleCategoryName.Flow, Description = "Mule 3.x flow" },
                new Category { CategoryId = MuleCategories.Mule_Application, Name = MuleCategoryName.Mule_Application, Description = "Mule 4.x application on CloudHub or a hybrid server" },
                new Category { CategoryId = MuleCategories.Mule_Server, Name = MuleCategoryName.Mule_Server, Description = "Mule 4.x hybrid server" },
                new Category { CategoryId = MuleCategories.Mule_Flow, Name = MuleCategoryName.Mule_Flow, Description = "Mule 4.x hybrid application flow" },
                new Category { CategoryId = MuleCategories.Mule_CloudHub, Name = MuleCategoryName.Mule_CloudHub, Description = "Mule 4.x CloudHub" }
            };
        }
    }
}
