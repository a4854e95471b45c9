/*
 * Describes one labelled, styled line on a process map. The From_ and To_ groups describe the two
 * ends in the same way, by service id, process id, coordinates and port, and all of them are
 * nullable, so an end may use only some.
 */
namespace Gallerel.Libraries.Model.Config
{
    [Serializable]
    public class BPMConnector
    {
        public int ConnectorId { get; set; }

        public int BPMId { get; set; }

        public BPMConnectorStyle Style { get; set; }

        public string Label { get; set; }

        public int? From_ServiceId { get; set; }

        public int? From_ProcessId { get; set; }

        public float? From_X { get; set; }

        public float? From_Y { get; set; }

        public BPMConnectorPort? From_Port { get; set; }

        public int? To_ServiceId { get; set; }

        public int? To_ProcessId { get; set; }

        public float? To_X { get; set; }

        public float? To_Y { get; set; }

        public BPMConnectorPort? To_Port { get; set; }
    }
}
