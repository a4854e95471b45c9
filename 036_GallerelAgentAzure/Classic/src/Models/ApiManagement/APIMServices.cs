/*
 * Extends APIMBaseObject with a list of APIMService entries held as specific configurations.
 */
using Gallerel.Libraries.Azure.Models;
using Gallerel.Libraries.Azure.Models.Exchange;
using System.Collections.Generic;

namespace Gallerel.Agent.Azure.Models.ApiManagement
{
	public class APIMServices : APIMBaseObject
	{
		public List<APIMService> SpecificConfigurations { get; set; }
	}
}
