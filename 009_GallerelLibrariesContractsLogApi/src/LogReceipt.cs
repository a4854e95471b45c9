using System.Runtime.Serialization;

namespace Gallerel.Libraries.Contracts.LogApi.Data
{
    /// <summary>
    /// A <see cref="LogReceipt"/> contains information about the <see cref="Event"/> posted to LogAPI.
    /// </summary>
    [DataContract(Namespace = "http://schemas.vendor.example/LogApi/2012/1")]
    public class LogReceipt
    {
        /// <summary>
        /// Assigned unique identity for this event.
        /// </summary>
        [DataMember]
        public string EventId { get; set; }

        /// <summary>
        /// Log Status
        /// </summary>
        [DataMember]
        public LogStatus LogStatus { get; set; }

        /// <summary>
        /// Error message if any error occurred when posting the <see cref="Event"/>.
        /// </summary>
        [DataMember]
        public string ErrorMessage { get; set; }
    }
}
