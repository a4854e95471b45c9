/*
 * Extends the BizTalkGroup model with display fields, including three preformatted strings for the
 * modification time; every added property has an internal setter, so only this assembly can fill
 * them.
 */
using Gallerel.MonitoringAgent.BizTalk.Models;

namespace Gallerel.MonitoringAgent.BizTalk.ViewModels
{
    public class GroupViewModel : BizTalkGroup
    {
        public string CategoryName { get; internal set; }

        public string DateModifiedFormatted { get; internal set; }
        public string DateModifiedIso { get; internal set; }
        public string DateModifiedUTC { get; internal set; }

        public string Description { get; internal set; }

        public string ResourceName { get; internal set; }

        public string ViewModelFullName { get; internal set; }
    }
}
