namespace Gallerel.MonitoringAgent.BizTalk.Models
{
    using System.Collections.Generic;

    /// <summary>
    /// Send port group view; the Action flags are filled by the caller and are not worked out here.
    /// </summary>
    public class BizTalkSendPortGroup
    {
        // Calculated Properties
        public bool ActionEnlistEnabled { get; set; }

        public bool ActionStartEnabled { get; set; }

        public bool ActionStopEnabled { get; set; }

        public bool ActionUnenlistEnabled { get; set; }

        /// <summary>
        ///     Name of Applications the send port group belongs to
        /// </summary>
        public string ApplicationName { get; set; }

        public string CategoryName { get; set; }

        public string Description { get; set; }

        public int Index { get; set; }

        public string Name { get; set; }

        public int PortStatus { get; set; }

        /// <summary>
        /// Not created in this class, so it is null until it is assigned.
        /// </summary>
        public List<BizTalkSendPort> SendPorts { get; set; }

        /// <summary>
        ///     Running, NotConnected, Stopped, stopping, starting, Unenlisted
        /// </summary>
        public string Status { get; set; }

        public string StatusIcon { get; set; }
    }
}
