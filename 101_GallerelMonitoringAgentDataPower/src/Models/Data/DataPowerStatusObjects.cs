/*
 * Models for DataPower status tables read over SNMP. Each class pairs the OID of a table with the
 * OIDs of the columns it holds and keeps one row's values as properties. Each column OID is its
 * table OID with one more arc; for example, memory Usage is the memory table OID plus .1. Column
 * numbers have gaps, such as no .6 for memory and no .3 or .4 for filesystems, and those columns
 * have no OID here. Every class except the firmware one and MemoryUsage carries the DataPowerId of
 * its device.
 */
using Lextm.SharpSnmpLib;
using Gallerel.MonitoringAgent.DataPower.WorkerItems;
using System;

namespace Gallerel.MonitoringAgent.DataPower.Models.Data
{
    /// <summary>
    /// Firmware identity for a device: serial, version and build as strings, with no device id
    /// field.
    /// </summary>
    public class DpStatusFirmwareVersion2
    {
        public static ObjectIdentifier OID = new ObjectIdentifier("1.3.6.1.4.1.14685.3.1.321"); // FirmwareVersion2
        public static ObjectIdentifier OID_Serial = new ObjectIdentifier("1.3.6.1.4.1.14685.3.1.321.1"); // Serial -- Serial Number
        public static ObjectIdentifier OID_Version = new ObjectIdentifier("1.3.6.1.4.1.14685.3.1.321.2"); // Version -- Firmeware Version
        public static ObjectIdentifier OID_Build = new ObjectIdentifier("1.3.6.1.4.1.14685.3.1.321.3"); // Build -- Build number
        public static ObjectIdentifier OID_BuildDate = new ObjectIdentifier("1.3.6.1.4.1.14685.3.1.321.4"); // BuildDate -- Build date

        public string Serial { get; set; }
        public string Version { get; set; }
        public string Build { get; set; }
        /// <summary>
        /// Nullable so a build date that is missing or cannot be read can stay null instead of
        /// getting a default date.
        /// </summary>
        public DateTime? BuildDate { get; set; }
    }

    public class DpStatusMemoryStatus
    {
        public static ObjectIdentifier OID = new ObjectIdentifier("1.3.6.1.4.1.14685.3.1.5"); // Memory status
        public static ObjectIdentifier OID_Usage = new ObjectIdentifier("1.3.6.1.4.1.14685.3.1.5.1"); // Usage -- Percent memory usage
        public static ObjectIdentifier OID_TotalMemory = new ObjectIdentifier("1.3.6.1.4.1.14685.3.1.5.2"); // TotalMemory -- Total system memory
        public static ObjectIdentifier OID_UsedMemory = new ObjectIdentifier("1.3.6.1.4.1.14685.3.1.5.3"); // UsedMemory -- Memory in use
        public static ObjectIdentifier OID_FreeMemory = new ObjectIdentifier("1.3.6.1.4.1.14685.3.1.5.4"); // FreeMemory -- Free memory
        public static ObjectIdentifier OID_ReqMemory = new ObjectIdentifier("1.3.6.1.4.1.14685.3.1.5.5"); // ReqMemory -- Requested memory
        public static ObjectIdentifier OID_StatusHoldMemory = new ObjectIdentifier("1.3.6.1.4.1.14685.3.1.5.7"); // StatusHoldMemory -- Status holds memory
        public static ObjectIdentifier OID_ReservedMemory = new ObjectIdentifier("1.3.6.1.4.1.14685.3.1.5.8"); // ReservedMemory -- Memory reserved for DataPower
        public static ObjectIdentifier OID_InstalledMemory = new ObjectIdentifier("1.3.6.1.4.1.14685.3.1.5.9"); // InstalledMemory -- Memory installed

        public Guid DataPowerId { get; set; }
        /// <summary>
        /// Usage is a percentage according to its OID comment, yet it uses the same Int64 type as
        /// the memory sizes.
        /// </summary>
        public Int64 Usage { get; set; }
        public Int64 TotalMemory { get; set; }
        public Int64 UsedMemory { get; set; }
        public Int64 FreeMemory { get; set; }
        public Int64 ReqMemory { get; set; }
        public Int64 StatusHoldMemory { get; set; }
        public Int64 ReservedMemory { get; set; }
        public Int64 InstalledMemory { get; set; }
    }

    public class DpStatusFilesystemStatus
    {
        public static ObjectIdentifier OID = new ObjectIdentifier("1.3.6.1.4.1.14685.3.1.29"); // Filesystem status
        public static ObjectIdentifier OID_FreeEncrypted = new ObjectIdentifier("1.3.6.1.4.1.14685.3.1.29.1"); // FreeEncrypted -- Free in encrypted
        public static ObjectIdentifier OID_TotalEncrypted = new ObjectIdentifier("1.3.6.1.4.1.14685.3.1.29.2"); // TotalEncrypted -- Total in encrypted
        public static ObjectIdentifier OID_FreeTemporary = new ObjectIdentifier("1.3.6.1.4.1.14685.3.1.29.5"); // FreeTemporary -- Free in temporary
        public static ObjectIdentifier OID_TotalTemporary = new ObjectIdentifier("1.3.6.1.4.1.14685.3.1.29.6"); // TotalTemporary -- Total in temporary
        public static ObjectIdentifier OID_FreeInternal = new ObjectIdentifier("1.3.6.1.4.1.14685.3.1.29.7"); // FreeInternal -- Free in internal
        public static ObjectIdentifier OID_TotalInternal = new ObjectIdentifier("1.3.6.1.4.1.14685.3.1.29.8"); // TotalInternal -- Total in internal

        public Guid DataPowerId { get; set; }
        public Int64 FreeEncrypted { get; set; }
        public Int64 TotalEncrypted { get; set; }
        public Int64 FreeTemporary { get; set; }
        public Int64 TotalTemporary { get; set; }
        public Int64 FreeInternal { get; set; }
        public Int64 TotalInternal { get; set; }
    }

    /// <summary>
    /// Unlike the memory and filesystem rows, these columns are held as 32-bit int.
    /// </summary>
    public class DpStatusSystemUsage
    {
        public static ObjectIdentifier OID = new ObjectIdentifier("1.3.6.1.4.1.14685.3.1.52"); // System usage
        public static ObjectIdentifier OID_Interval = new ObjectIdentifier("1.3.6.1.4.1.14685.3.1.52.1"); // Interval -- Interval since measurement
        public static ObjectIdentifier OID_Load = new ObjectIdentifier("1.3.6.1.4.1.14685.3.1.52.2"); // Load -- System load
        public static ObjectIdentifier OID_WorkList = new ObjectIdentifier("1.3.6.1.4.1.14685.3.1.52.3"); // WorkList -- Work list length

        public Guid DataPowerId { get; set; }
        public int Interval { get; set; }
        public int Load { get; set; }
        public int WorkList { get; set; }
    }

    /// <summary>
    /// A plain pair of doubles with no OID or device id, so it is not bound to any table above.
    /// </summary>
    public class MemoryUsage
    {

        public double FreeMemory { get; set; }
        public double TotalMemory{ get; set; }
    }
}
