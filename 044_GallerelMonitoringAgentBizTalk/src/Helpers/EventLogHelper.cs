/*
 * Reads the Application event log on the server of the host running a receive location's handler,
 * and gathers the messages of entries whose source matches "BizTalk Server", in reverse log order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.BizTalk.ExplorerOM;
using Gallerel.Libraries.Common.Generic;
using Gallerel.MonitoringAgent.BizTalk.Models;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    /// <summary>
    /// Event Log Helper.
    /// </summary>
    public static class EventLogHelper
    {
        internal static void GetLogs(ReceiveLocation rl, List<BizTalkServiceHost> hosts)
        {
            // Single throws unless exactly one host in the list matches the handler's host name.
            BizTalkServiceHost eventLog = hosts.Single(h => h.Host.Compare(rl.ReceiveHandler.Host.Name));
            using EventLog appLog = new EventLog("Application", eventLog.Server);
            var entries = from EventLogEntry e in appLog.Entries
                          where e.Source.Compare("BizTalk Server")
                          select e;
            // The query is lazy, so the log is read again for both the message list and the count.
            var selected = entries.Reverse();

            var x = selected.Select(eventLogEntry => eventLogEntry.Message).ToList();

            var y = selected.Count();

            var foo = rl.ReceiveHandler.Host.Name;
        }
    }
}
