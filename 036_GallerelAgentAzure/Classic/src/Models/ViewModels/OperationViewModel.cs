/*
 * Holds the operations list, the pagination and the linked products for one API page, and derives
 * whether any products exist and the gateway host name. The constructor fills every collection so
 * views can iterate without null checks.
 */
using Gallerel.Libraries.Azure.Models.ApiManagementServices;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using System.Collections.Generic;

namespace Gallerel.Agent.Azure.Models.ViewModels
{
    public class OperationViewModel : BaseViewModel
    {
        public OperationViewModel()
        {
            Operations = new List<OperationView>();
            Pagination = new PaginationViewModel();
            ApiProducts = new List<ProductContract>();
        }

        public List<OperationView> Operations { get; set; }
        public string ApiName { get; set; }
        public string APIServiceManagementName { get; set; }
        public List<ProductContract> ApiProducts { get; set; }

        /// <summary>
        /// Returns false both when ApiProducts was set to null and when it is empty.
        /// </summary>
        public bool ApiProductExists
        {
            get
            {
                bool haveAny = false;

                if (this.ApiProducts != null)
                {
                    return this.ApiProducts.Count != 0 ;
                }

                return haveAny;
            }
        }

        /// <summary>
        /// Lowercases the service name before appending the gateway host suffix. A null or empty
        /// name gives an empty string rather than a bare suffix.
        /// </summary>
        public string ApiBaseUrl
        {
            get
            {
                if (!string.IsNullOrEmpty(APIServiceManagementName))
                {
                    return APIServiceManagementName.ToLower() + ".azure-api.net";
                }
                else
                {
                    return string.Empty;
                }
            }
        }
    }
}
