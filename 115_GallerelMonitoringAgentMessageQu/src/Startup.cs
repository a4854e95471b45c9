/*
 * Maps the application's root route to ServiceApi, with each call creating a new
 * AgentWebServiceHostFactory.
 */
namespace Gallerel.MonitoringAgent.MessageQueue.IISHost
{
    using System.Web.Routing;

    public class Startup
	{
		public static void ApplicationStart()
		{
			RouteTable.Routes.Add(new System.ServiceModel.Activation.ServiceRoute("", new AgentWebServiceHostFactory(), typeof(ServiceApi)));
		}
	}
}
