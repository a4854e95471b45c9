namespace Gallerel.Libraries.Models.Generic.Base.SQL.AvailabilityGroups
{
    /// <summary>
    /// Model for showing Availability Group Listeners
    /// </summary>
    public class Listener
    {
        /// <summary>
        /// Id of the Listener
        /// </summary>
        public System.Guid ListenerId { get; set; }

        /// <summary>
        /// Name of the Listener
        /// </summary>
        public string DnsName { get; set; }

        /// <summary>
        /// The port of the Listener
        /// </summary>
        public int Port { get; set; }
    }
}
