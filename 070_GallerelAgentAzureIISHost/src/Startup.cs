/*
 * At application start, registers a WCF route on the site root whose hosts come from the agent
 * factory, then logs that startup finished.
 */
using log4net;
using System.ServiceModel.Activation;
using System.Web;
using System.Web.Routing;

namespace Gallerel.Agent.Azure.IISHost
{
    public class Startup
    {
        private static readonly ILog _log = LogManager.GetLogger("Startup");

        public static void ApplicationStart()
        {
            //Register Route for Use by WCF
            RouteTable.Routes.Add(new ServiceRoute("", new AgentWebServiceHostFactory(), typeof(ServiceApi)));
            _log.Info("Application started...");
        }
    }
}
