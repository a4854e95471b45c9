/*
 * Flattens an API Management API into display fields and flags whether the API has its own
 * configuration entry among the services passed in.
 */
using Gallerel.Agent.Azure.Models.ApiManagement;
using Gallerel.Libraries.Azure.Models.ApiManagementServices;
using Gallerel.Libraries.Common.Generic;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Agent.Azure.Models.ViewModels
{
    public class MgmServiceAPIViewModel : BaseViewModel
    {
        public MgmServiceAPIViewModel(API api, List<APIMService> hasSpecificConfiguration)
        {
            // DisplayName starts as the API name and is overwritten by the display name from
            // Properties when Properties exist. An API without properties still shows its name,
            // and every other field keeps its default.
            DisplayName = api.Name;
            APIName = api.Name;

            if (api.Properties != null)
            {
                ServiceUrl = api.Properties.ServiceUrl;
                Path = api.Properties.Path;
                IsOnline = api.Properties.IsOnline;
                IsCurrent = api.Properties.IsCurrent;
                DisplayName = api.Properties.DisplayName;
                Description = api.Properties.Description;
                ApiVersion = api.Properties.ApiVersion;
                SubscriptionRequired = api.Properties.SubscriptionRequired;
            }

            // Compares APIName with each entry's Name using Strings.Compare with its third
            // argument true. A null list makes Any throw, so callers must pass an empty list when
            // nothing is configured.
            HasSpecificConfiguration = hasSpecificConfiguration.Any(i => Strings.Compare(APIName, i.Name, true));
        }

        public string APIName { get; set; }
        public string ServiceUrl { get; set; }
        public string Path { get; set; }
        public bool IsOnline { get; set; }
        public bool IsCurrent { get; set; }

        public string Description { get; set; }
        public string ApiVersion { get; set; }
        public bool SubscriptionRequired { get; set; }

        public bool HasSpecificConfiguration { get; set; }
    }
}
