/*
 * Describes one object-status row as a typed record and lists the column OIDs under that row's
 * base OID. DpObjectStatus.OID equals the BASE_OID in dpStatusObjectStatusEntries. Each entry OID
 * appends a column index from 1 to 7 to that base.
 */
namespace Gallerel.MonitoringAgent.DataPower.Models.Data
{
    using System;
    using Lextm.SharpSnmpLib;

    public class DpObjectStatus
    {
        /// <summary>
        /// Only code in this assembly can set DataPowerId; the other properties can be set
        /// publicly.
        /// </summary>
        public Guid DataPowerId { get; internal set; }
        public Guid? ObjectStatusId { get; set; }
        public string Instance { get; set; }

        public DpStatusObjectStatusClass Class { get; set; }
        public DpStatusObjectStatusOpState OpState { get; set; }
        public DpStatusObjectStatusAdminState AdminState { get; set; }

        public string Name { get; set; }
        public string EventCode { get; set; }
        public string ErrorCode { get; set; }

        public DpObjectStatusConfigState ConfigState { get; set; }
        public string Domain { get; set; }

        public object Node { get; set; }

        public static ObjectIdentifier OID = new ObjectIdentifier("1.3.6.1.4.1.14685.3.1.80.1");
    }


    /// <summary>
    /// Seven columns, Class through ConfigState. Instance, Domain, Node and ObjectStatusId on
    /// DpObjectStatus have no OID listed here.
    /// </summary>
    public class dpStatusObjectStatusEntries
    {
        const string BASE_OID = "1.3.6.1.4.1.14685.3.1.80.1";

        public static ObjectIdentifier OID_dpStatusObjectStatusClass= new ObjectIdentifier("1.3.6.1.4.1.14685.3.1.80.1.1");
        public static ObjectIdentifier OID_dpStatusObjectStatusOpState = new ObjectIdentifier("1.3.6.1.4.1.14685.3.1.80.1.2");
        public static ObjectIdentifier OID_dpStatusObjectStatusAdminState = new ObjectIdentifier("1.3.6.1.4.1.14685.3.1.80.1.3");
        public static ObjectIdentifier OID_dpStatusObjectStatusName = new ObjectIdentifier("1.3.6.1.4.1.14685.3.1.80.1.4");
        public static ObjectIdentifier OID_dpStatusObjectStatusEventCode = new ObjectIdentifier("1.3.6.1.4.1.14685.3.1.80.1.5");
        public static ObjectIdentifier OID_dpStatusObjectStatusErrorCode = new ObjectIdentifier("1.3.6.1.4.1.14685.3.1.80.1.6");
        public static ObjectIdentifier OID_dpStatusObjectStatusConfigState = new ObjectIdentifier("1.3.6.1.4.1.14685.3.1.80.1.7");
    }
}
