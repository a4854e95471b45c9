/*
 * Outcome codes for a posted event, carried in LogReceipt: Ok is 0, Error is 1.
 */
using System.Runtime.Serialization;

namespace Gallerel.Libraries.Contracts.LogApi.Data
{
    /// <summary>
    /// Log status constants.
    /// </summary>
    [DataContract]
    public enum LogStatus
    {
        
        [EnumMember]
        Ok = 0,
        [EnumMember]
        Error = 1
    }
}
