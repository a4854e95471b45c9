/*
 * A single service entry that adds no members to APIMBaseObject.
 */
using Gallerel.Libraries.Azure.Models;
using Gallerel.Libraries.Azure.Models.Exchange;


namespace Gallerel.Agent.Azure.Models.ApiManagement
{
	public class APIMService : APIMBaseObject
	{
	}
}
