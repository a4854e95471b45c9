/*
 * Defines the fixed set of Boomi monitoring categories and returns them together as a list. Each
 * category is a CategoryType with a numeric id, a name and a description.
 */
using Gallerel.Libraries.Contracts.MonitoringAgent.Pull;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi
{
    /// <summary>
    /// The category types.
    /// </summary>
    public static class CategoryTypes
    {
        /// <summary>
        /// The boomi atom.
        /// </summary>
        public static Category BOOMIATOM = new CategoryType(1, "Atom", "A single-tenant, single-node runtime engine.");

        /// <summary>
        /// The process.
        /// </summary>
        public static Category BOOMIPROCESS = new CategoryType(2, "Process", "An integration process.");

        /// <summary>
        /// The failed execution.
        /// </summary>
        public static Category BOOMIPROCESSFAILEDEXECUTION = new CategoryType(3, "Process - Failed Execution", "");

        /// <summary>
        /// Ids run from 1 to 7 in declaration order, one per category.
        /// </summary>
        public static Category BOOMI_Account = new CategoryType(4, "Account", "");

        public static Category BOOMI_ENVIRONMENT = new CategoryType(5, "Environment", "");

        public static Category BOOMIATOM_MOLECULE = new CategoryType(6, "Molecule", "Molecule is a single-tenant, clustered Atom that allows for multiple Atom processes to run concurrently");

        public static Category BOOMI_DEPLOYED_CERTIFICATE = new CategoryType(7, "Deployed Certificate", "SSL/TLS certificates deployed in Boomi environments");

        /// <summary>
        /// Builds a new list on each call, so callers can add or remove entries without affecting
        /// other callers' lists. The Category objects in it are the shared static instances,
        /// though. The fields are public and not read-only, so reassigning one changes what every
        /// later call returns.
        /// </summary>
        public static List<Category> GetCategories()
        {
            return new List<Category>()
            {
                BOOMIATOM,
                BOOMIPROCESS,
                BOOMIPROCESSFAILEDEXECUTION,
                BOOMI_Account,
                BOOMI_ENVIRONMENT,
                BOOMIATOM_MOLECULE,
                BOOMI_DEPLOYED_CERTIFICATE,
            };
        }
    }
}
