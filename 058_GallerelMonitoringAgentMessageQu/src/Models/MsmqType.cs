/*
 * Names seven MSMQ-related kinds as a plain enumeration with implicit numbering.
 */
namespace Gallerel.MonitoringAgent.MessageQueue.MSMQ.Models
{
    public enum MsmqType
    {
        /// <summary>
        /// Private is zero, so it is the default value of an unset field.
        /// </summary>
        Private,
        Public,
        System,
        None,
        Unknown,
        Message,
        Server
    }
}
