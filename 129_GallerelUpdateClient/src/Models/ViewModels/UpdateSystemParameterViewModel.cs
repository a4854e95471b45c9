/*
 * Data for editing one system parameter of a customer environment, with the API state and message
 * of the last call.
 */
using Gallerel.Libraries.Models.Update.Gallerel.Config;

namespace Gallerel.UpdateClient.Models.ViewModels
{
	public class UpdateSystemParameterViewModel
	{
		public string CustomerName { get; set; }

		public string Environment { get; set; }

		public SystemParameter SystemParameter { get; set; }

		public ApiMessage ApiMessage { get; set; }

		public ApiState ApiState { get; set; }
	}
}
