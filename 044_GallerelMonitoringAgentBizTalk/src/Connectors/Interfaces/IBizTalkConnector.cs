/*
 * Declares the calls the agent uses to read BizTalk configuration and state: resource lists,
 * single send ports and receive locations, host instance audits, services, group details and
 * assemblies. It also declares an assembly filter check and a void Audit call that takes the
 * resource, category, application, operation and user identity. Every member is a plain
 * synchronous call that returns a list, a single model, a bool or nothing.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Models.Database;

namespace Gallerel.MonitoringAgent.BizTalk.Connectors.Interfaces
{
    public interface IBizTalkConnector
    {
        List<Resource> GetApplicationResources();
        List<Resource> GetSendPortResources();
        List<Resource> GetReceiveLocationResources();
        List<Resource> SelectAllSendPortGroups();
        BizTalkReceiveLocation SelectReceiveLocation(string name);
        Audit GetHostInstanceLastAudit(string name, string applicationName);
        /// <summary>
        /// includeGUID defaults to false here and on SelectSendPorts, so a call that passes only
        /// isTwoWay behaves as if it had passed false.
        /// </summary>
        List<BizTalkReceivePort> SelectReceivePorts(bool isTwoWay, bool includeGUID = false);
        List<BizTalkSendPort> SelectSendPorts(bool isTwoWay, bool includeGUID = false);
        BizTalkSendPort SelectSendPort(string name);
        List<Resource> GetOrchestrationResources();
        List<BizTalkService> GetServices();
        BizTalkGroup GetExtendedGroupInformation();
        BizTalkGroup GetGroupInformation();
        /// <summary>
        /// The caller supplies both the SQL text and the server list, so this member does not fix
        /// which query runs or where it runs.
        /// </summary>
        List<BizTalkAssembly> GetAssembliesFromBizTalkDB(string sqlQuery, List<Server> servers);
        bool IsAssemblyFiltered(string name);
        void Audit(string resourceName, string categoryName, string applicationName, string operation, string userIdentity);
    }
}
