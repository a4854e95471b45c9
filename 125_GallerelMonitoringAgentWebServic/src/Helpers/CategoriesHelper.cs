/*
 * Builds a new list of the two category records on each call, so callers never share instances.
 * The Name strings repeat the WebServicesCategoryName constants as literals, so a rename must
 * change both places.
 */
using System.Collections.Generic;
using Gallerel.MonitoringAgent.WebServices.Models;
using Gallerel.Libraries.Contracts.DataContracts;

namespace Gallerel.MonitoringAgent.WebServices.Helpers
{
    public static class CategoriesHelper
    {
        internal static List<Category> CreateCategories()
        {
            return new List<Category>()
            {
                new Category() {CategoryId = WebServicesCategories.WebService, Name = "Web Service", Description = ""},
                new Category() {CategoryId = WebServicesCategories.Certificate, Name = "Web Service - Certificate", Description = ""}
            };
        }
    }


}
