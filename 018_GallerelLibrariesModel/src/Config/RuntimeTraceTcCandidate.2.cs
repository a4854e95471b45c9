/*
 * A serializable record that links an endpoint and a message type to a transport contract.
 * Optional service, contract and system entries each carry an id, a name and two icon fields.
 */
namespace Gallerel.Libraries.Model.Config
{
    [global::System.Serializable]
    public class RuntimeTraceTcCandidate
    {
        public int EndPointId { get; set; }

        public int MessageTypeId { get; set; }

        public int TransportContractId { get; set; }

        /// <summary>
        /// This is the only name that starts as an empty string; the service, contract and system
        /// fields default to null.
        /// </summary>
        public string TransportContractName { get; set; } = string.Empty;

        public int? ServiceId { get; set; }

        public string? ServiceName { get; set; }

        public int? ServiceComponentTypeIconSource { get; set; }

        public string? ServiceComponentTypeIconReference { get; set; }

        public int? ContractId { get; set; }

        public string? ContractName { get; set; }

        public int? ContractComponentTypeIconSource { get; set; }

        public string? ContractComponentTypeIconReference { get; set; }

        public int? SystemId { get; set; }

        public string? SystemName { get; set; }

        public int? SystemComponentTypeIconSource { get; set; }

        public string? SystemComponentTypeIconReference { get; set; }
    }
}
