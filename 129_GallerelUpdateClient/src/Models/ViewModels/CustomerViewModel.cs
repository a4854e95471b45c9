/*
 * Carries a customer name and a new name to a view, with an API message and state for reporting
 * the result.
 */
using Gallerel.Libraries.Models.Update;

namespace Gallerel.UpdateClient.Models.ViewModels
{
    public class CustomerViewModel
    {
        public string CustomerName { get; set; }
        public string NewCustomerName { get; set; }

        public ApiMessage ApiMessage { get; set; }
        public ApiState ApiState { get; set; }
    }
}
