/*
 * The list of system parameters shown for one customer environment.
 */
using Gallerel.Libraries.Models.Update.Gallerel.Config;
using System.Collections.Generic;

namespace Gallerel.UpdateClient.Models.ViewModels
{
	public class UpdateSystemParametersViewModel
	{
		public string CustomerName { get; set; }

		public string Environment { get; set; }

		public List<SystemParameter> SystemParameters { get; set; }
	}
}
