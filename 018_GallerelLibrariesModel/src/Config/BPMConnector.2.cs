/*
 * One connector on a BPM diagram, tied to its diagram by BPMId. It has a style, a label, and two
 * endpoints described by the From_ and To_ property groups.
 */
using Newtonsoft.Json;
using Gallerel.Libraries.Model.Config.Types;
using System;

namespace Gallerel.Libraries.Model.Config
{
    [Serializable()]
    public class BPMConnector
    {
        public int ConnectorId { get; set; }

        public int BPMId { get; set; }

        public BPMConnectorStyle Style { get; set; }

        public string Label { get; set; }

        /// <summary>
        /// Each endpoint may name a service id or a process id, coordinates and a port. All of
        /// these are nullable, so any of them may be left unset.
        /// </summary>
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
