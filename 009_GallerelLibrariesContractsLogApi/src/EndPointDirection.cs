using System.Runtime.Serialization;

namespace Gallerel.Libraries.Contracts.LogApi.Data
{
    /// <summary>
    /// Describes the direction of the Endpoint
    /// </summary>
    [DataContract]
    public enum EndPointDirection
    {
        /// <summary>
        /// No direction available
        /// </summary>
        [EnumMember]
        None = -2,        
        /// <summary>
        /// Unknown direction
        /// </summary>
        [EnumMember]
        Unknown = -1,
        /// <summary>
        /// Receiving side of an EndPoint
        /// </summary>
        [EnumMember]
        Receive = 0,
        /// <summary>
        /// Sending side of an EndPoint
        /// </summary>
        [EnumMember]
        Send = 1,
        /// <summary>
        /// Both receiving and sending side of an EndPoint - reserverd for future use
        /// </summary>
        [EnumMember]
        TwoWayReceive = 10,
        /// <summary>
        /// Same as "TwoWayReceive" - far future^2 use
        /// </summary>
        [EnumMember]
        TwoWaySend = 11,
    }
}
