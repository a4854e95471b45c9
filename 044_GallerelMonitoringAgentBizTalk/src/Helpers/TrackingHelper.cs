/*
 * Offers one-call lookups of BizTalk send ports, receive ports, orchestrations and pipelines. Each
 * lookup builds a SqlConnector from the given settings and returns the list that its matching
 * query produces. Every call creates its own connector, and all calls except GetPipelines also
 * create a new empty application dictionary, so no connector state carries over between calls.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.MonitoringAgent.BizTalk.Connectors;
using Gallerel.MonitoringAgent.BizTalk.Models;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers;

public static class TrackingHelper
{
    public static List<BizTalkSendPort> GetSendPorts(bool isTwoWay, IServiceSettings settings)
    {
        var applications = new Dictionary<int, Libraries.Contracts.DataContracts.Application>();
        SqlConnector sqlConnector = new SqlConnector(ref settings, ref applications);

        return sqlConnector.SelectSendPorts(isTwoWay, true);
    }

    public static List<BizTalkReceivePort> GetReceivePorts(bool isTwoWay, IServiceSettings settings)
    {
        var applications = new Dictionary<int, Libraries.Contracts.DataContracts.Application>();
        SqlConnector sqlConnector = new SqlConnector(ref settings, ref applications);

        return sqlConnector.SelectReceivePorts(isTwoWay, true);
    }

    public static List<BizTalkOrchestration> GetOrchestrations(IServiceSettings settings)
    {
        var applications = new Dictionary<int, Libraries.Contracts.DataContracts.Application>();
        SqlConnector sqlConnector = new SqlConnector(ref settings, ref applications);

        return sqlConnector.SelectAllOrchestrationsWithTracking();
    }

    public static List<BizTalkPipeline> GetPipelines(IServiceSettings settings, Dictionary<int, Libraries.Contracts.DataContracts.Application> applications = null)
    {
        // When no dictionary is supplied, a new empty one is used; otherwise the caller's instance
        // goes to the connector, so the connector works on that same object.
        if (applications == null)
        {
            applications = new Dictionary<int, Libraries.Contracts.DataContracts.Application>();
        }
        SqlConnector sqlConnector = new SqlConnector(ref settings, ref applications);

        return sqlConnector.SelectPipelines(true);
    }
}
