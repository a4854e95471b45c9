/*
 * Extends the BizTalkHost model with display and audit fields. The last-modified details and the
 * audit-enabled flag have internal setters, so only this assembly sets them, while IsDisabled, the
 * status icon and the audit text stay publicly settable.
 */
using Gallerel.MonitoringAgent.BizTalk.Models;

namespace Gallerel.MonitoringAgent.BizTalk.ViewModels
{
    public class HostViewModel : BizTalkHost
    {
        public string CardSplitter { get; set; }

        public bool IsAuditEnabled { get; internal set; }

        public string IsDisabled { get; set; }

        public bool IsSelectedHostInstance { get; set; }

        public string LastModified { get; internal set; }
        public string LastModifiedUTC { get; internal set; }
        public string LastModifiedBy { get; internal set; }

        public string LastOperation { get; internal set; }

        public string StatusIcon { get; set; }

        public string AuditLastModified { get; set; }

        public string AuditLastModifiedBy { get; set; }

        public string AuditLastOperation { get; set; }
    }
}
