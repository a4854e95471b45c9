/*
 * One transport contract that a log agent hard delete would touch, with its contract id and name
 * when set, and counts of endpoints lost and kept and of message types.
 */
using System;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// One TransportContract that the hard-delete of a log agent would touch.
    /// </summary>
    [Serializable]
    public class LogAgentHardDeleteTransportContract
    {
        public int TransportContractId { get; set; }
        public string Name { get; set; }
        public int? ContractId { get; set; }
        public string ContractName { get; set; }
        public int EndPointsLost { get; set; }
        public int EndPointsKept { get; set; }
        public int MessageTypes { get; set; }
    }
}
