/*
 * Sets up the Logic Apps source manager by passing the settings by reference and the partial
 * managers to the generic base, along with a Source that has no extensions and generated
 * categories.
 */
using Gallerel.Agent.AzureLogicApps.Helpers;
using Gallerel.Agent.AzureLogicApps.Models;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic;
using System.Collections.Generic;

namespace Gallerel.Agent.AzureLogicApps.Managers
{
    public class SourceManager : SourceManagerBase<ExtendedServiceSettings>
    {
        public SourceManager(ref ExtendedServiceSettings settings, List<IPartialManager> partialManagers) : base(ref settings, new Source
        {
            Extensions = SourceExtensions.None,
            Categories = CategoriesHelper.CreateCategories()
        }, partialManagers)
        {
        }
    }
}
