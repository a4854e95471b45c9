/*
 * Declares the WMI classes the program reads, as ORMi mapping types. The WMIClass attribute on
 * each class names the WMI class to query, each WMIProperty attribute names the WMI property
 * copied into its C# property, and WMIIgnore keeps a member out of that mapping. Several C# names
 * differ from the WMI names, so the attribute, not the property name, decides what is read. Some
 * classes share keys that let results be joined: InterfaceIndex links NetworkAdapter to
 * NetworkAdapterConfiguration, and the PNP device ID links NetworkAdapter to NetworkPNPEntity.
 */
using System;
using System.Collections.Generic;
using ORMi;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Query
{
    /// <summary>
    /// Formatted .NET CLR exception counters, one row per counter instance named by Name.
    /// </summary>
    [WMIClass("Win32_PerfFormattedData_NETFramework_NETCLRExceptions")]
    public class NETCLRExceptions : WMIInstance
    {
        public NETCLRExceptions()
        {
        }

        [WMIProperty("Name")]
        public string Name { get; set; }

        /// <summary>
        /// The WMI name spells "Numberof" in lower case; the attribute must keep that spelling even
        /// though the C# name uses "NumberOf".
        /// </summary>
        [WMIProperty("NumberofExcepsThrown")]
        public int NumberOfExcepsThrown { get; set; }

        [WMIProperty("NumberofExcepsThrownPersec")]
        public int NumberOfExcepsThrownPerSec { get; set; }
    }

    /// <summary>
    /// Formatted .NET CLR memory counters; PercentTimeInGC is already a percentage, so no second
    /// sample is needed.
    /// </summary>
    [WMIClass("Win32_PerfFormattedData_NETFramework_NETCLRMemory")]
    public class NETCLRMemory : WMIInstance
    {
        public NETCLRMemory()
        {
        }

        [WMIProperty("Name")]
        public string Name { get; set; }

        [WMIProperty("PercentTimeinGC")]
        public int PercentTimeInGC { get; set; }
    }

    [WMIClass("Win32_NetworkAdapter")]
    public class NetworkAdapter : WMIInstance
    {
        public NetworkAdapter()
        {
        }

        /// <summary>
        /// The adapter's connection name comes from NetConnectionID, so Name here is not the WMI
        /// Name property.
        /// </summary>
        [WMIProperty("NetConnectionID")]
        public string Name { get; set; }

        [WMIProperty("MACAddress")]
        public string MACAddress { get; set; }

        [WMIProperty("Speed")]
        public long Speed { get; set; }

        /// <summary>
        /// NetConnectionStatus arrives as a numeric code and is stored as a short without
        /// translation.
        /// </summary>
        [WMIProperty("NetConnectionStatus")]
        public short OperationalStatus { get; set; }

        [WMIProperty("InterfaceIndex")]
        public int InterfaceIndex { get; set; }

        [WMIProperty("AdapterType")]
        public string AdapterType { get; set; }

        [WMIProperty("ProductName")]
        public string ProductName { get; set; }

        [WMIProperty("ServiceName")]
        public string ServiceName { get; set; }

        /// <summary>
        /// PNPDeviceID is the identifier Win32_PNPEntity exposes as DeviceID, which is how an
        /// adapter can be matched to a NetworkPNPEntity row.
        /// </summary>
        [WMIProperty("PNPDeviceID")]
        public string DeviceID { get; set; }

        /// <summary>
        /// WMIIgnore keeps ORMi from looking for a WMI property for this list.
        /// </summary>
        [WMIIgnore]
        private List<NetworkInterface> NetworkIPAddresses { get; set; }
    }

    /// <summary>
    /// Per-interface IP settings; InterfaceIndex matches NetworkAdapter.InterfaceIndex for joining
    /// the two.
    /// </summary>
    [WMIClass("Win32_NetworkAdapterConfiguration")]
    public class NetworkAdapterConfiguration : WMIInstance
    {
        public NetworkAdapterConfiguration()
        {
        }

        /// <summary>
        /// Index number associated with an interface
        /// </summary>
        [WMIProperty("InterfaceIndex")]
        public int InterfaceIndex { get; set; }

        /// <summary>
        /// Is this IP enabled ?
        /// </summary>
        [WMIProperty("IPEnabled")]
        public bool IPEnabled { get; set; }

        /// <summary>
        /// IPAddress, DefaultIPGateway and IPSubnet are arrays because an interface can hold
        /// several values, and they can be null on interfaces without IP configuration.
        /// </summary>
        [WMIProperty("IPAddress")]
        public string[] IPAddress { get; set; }

        [WMIProperty("DefaultIPGateway")]
        public string[] DefaultIPGateway { get; set; }

        [WMIProperty("IPSubnet")]
        public string[] IPSubnet { get; set; }
    }

    /// <summary>
    /// Unlike the PerfFormattedData classes, this reads raw counters, so the byte values are
    /// cumulative totals rather than rates.
    /// </summary>
    [WMIClass("Win32_PerfRawData_Tcpip_NetworkInterface")]
    public class NetworkInterface : WMIInstance
    {
        public NetworkInterface()
        {
        }

        /// <summary>
        /// Mapped from BytesSentPerSec, but as a raw value it is a running count; a rate needs two
        /// samples, for example 1,000,000 then 1,600,000 taken 10 seconds apart gives 60,000 bytes
        /// per second.
        /// </summary>
        [WMIProperty("BytesSentPerSec")]
        public long BytesSent { get; set; }

        [WMIProperty("BytesReceivedPerSec")]
        public long BytesReceived { get; set; }

        [WMIProperty("Name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// Plug-and-play device rows, matched to adapters through DeviceID.
    /// </summary>
    [WMIClass("Win32_PNPEntity")]
    public class NetworkPNPEntity
    {
        public NetworkPNPEntity()
        {
        }

        [WMIProperty("DeviceID")]
        public string DeviceID { get; set; }

        [WMIProperty("Name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// One row per installed memory module.
    /// </summary>
    [WMIClass("Win32_PhysicalMemory")]
    public class PhysicalMemoryModule : WMIInstance
    {
        public PhysicalMemoryModule()
        {
        }

        [WMIProperty("BankLabel")]
        public string BankLabel { get; set; }

        [WMIProperty("DeviceLocator")]
        public string DeviceLocator { get; set; }

        [WMIProperty("Manufacturer")]
        public string Manufacturer { get; set; }

        [WMIProperty("PartNumber")]
        public string PartNumber { get; set; }

        [WMIProperty("SerialNumber")]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Capacity is per module, so installed memory is the sum across rows; two modules of
        /// 8,589,934,592 bytes give 17,179,869,184.
        /// </summary>
        [WMIProperty("Capacity")]
        public ulong Capacity { get; set; }

        [WMIProperty("ConfiguredClockSpeed")]
        public int ConfiguredClockSpeed { get; set; }

        [WMIProperty("Speed")]
        public int Speed { get; set; }

        [WMIProperty("FormFactor")]
        public ushort FormFactor { get; set; }

        /// <summary>
        /// InstallDate is kept as the raw WMI string here, unlike ScheduledJob, which declares its
        /// dates as DateTime.
        /// </summary>
        [WMIProperty("InstallDate")]
        public string InstallDate { get; set; }
    }

    /// <summary>
    /// Result of a WMI ping to Address, one row per probe.
    /// </summary>
    [WMIClass("Win32_PingStatus")]
    public class Ping : WMIInstance
    {
        public Ping()
        {
        }

        [WMIProperty("Address")]
        public string Address { get; set; }

        /// <summary>
        /// ResponseTime and StatusCode are nullable so an absent value can be held as null instead
        /// of reading as zero.
        /// </summary>
        [WMIProperty("ResponseTime")]
        public double? ResponseTime { get; set; }

        [WMIProperty("StatusCode")]
        public int? StatusCode { get; set; }

        [WMIProperty("TimeToLive")]
        public int TimeToLive { get; set; }

        [WMIProperty("PrimaryAddressResolutionStatus")]
        public int PrimaryAddressResolutionStatus { get; set; }
    }

    /// <summary>
    /// One row per processor package reported by WMI; core and logical processor counts are per
    /// row.
    /// </summary>
    [WMIClass("Win32_Processor")]
    public class Processor : WMIInstance
    {
        public Processor()
        {
        }

        [WMIProperty("Name")]
        public string Name { get; set; }

        [WMIProperty("NumberOfCores")]
        public int NumberOfCores { get; set; }

        [WMIProperty("NumberOfLogicalProcessors")]
        public int NumberOfLogicalProcessors { get; set; }

        [WMIProperty("NumberOfEnabledCore")]
        public int NumberOfEnabledCore { get; set; }

        [WMIProperty("Manufacturer")]
        public string Manufacturer { get; set; }

        [WMIProperty("Description")]
        public string Description { get; set; }

        [WMIProperty("CurrentClockSpeed")]
        public int CurrentClockSpeed { get; set; }

        [WMIProperty("MaxClockSpeed")]
        public int MaxClockSpeed { get; set; }

        [WMIProperty("SocketDesignation")]
        public string SocketDesignation { get; set; }

        [WMIProperty("ProcessorId")]
        public string ProcessorId { get; set; }

        [WMIProperty("L2CacheSize")]
        public int L2CacheSize { get; set; }

        [WMIProperty("L3CacheSize")]
        public int L3CacheSize { get; set; }

        /// <summary>
        /// Architecture is a numeric code stored without translation.
        /// </summary>
        [WMIProperty("Architecture")]
        public ushort Architecture { get; set; }

        [WMIProperty("VirtualizationFirmwareEnabled")]
        public bool VirtualizationFirmwareEnabled { get; set; }

        [WMIProperty("SecondLevelAddressTranslationExtensions")]
        public bool SecondLevelAddressTranslationExtensions { get; set; }
    }

    /// <summary>
    /// Formatted per-processor busy time, with one row per logical processor plus an aggregate
    /// "_Total" row.
    /// </summary>
    [WMIClass("Win32_PerfFormattedData_PerfOS_Processor")]
    public class ProcessorTime : WMIInstance
    {
        public ProcessorTime()
        {
        }

        [WMIProperty("Name")]
        public string Name { get; set; }

        /// <summary>
        /// PercentProcessorTime is already a percentage for the sampling interval, so it is used as
        /// delivered.
        /// </summary>
        [WMIProperty("PercentProcessorTime")]
        public int Percent { get; set; }

        /// <summary>
        /// Computed from Name rather than read from WMI, which is why it carries WMIIgnore; it
        /// picks out the aggregate row from the per-processor rows.
        /// </summary>
        [WMIIgnore]
        public bool IsTotal => Gallerel.Libraries.Common.Generic.Strings.Compare(Name, "_Total", true);
    }

    /// <summary>
    /// Scheduled job rows from Win32_ScheduledJob.
    /// </summary>
    [WMIClass("Win32_ScheduledJob")]
    public class ScheduledJob : WMIInstance
    {
        public ScheduledJob()
        {
        }

        [WMIProperty("Caption")]
        public string Caption { get; set; }

        [WMIProperty("Description")]
        public string Description { get; set; }

        /// <summary>
        /// WMI reports dates as CIM datetime strings, so these DateTime properties depend on the
        /// mapper converting them.
        /// </summary>
        [WMIProperty("InstallDate")]
        public DateTime InstallDate { get; set; }

        [WMIProperty("Name")]
        public string Name { get; set; }

        [WMIProperty("Status")]
        public string Status { get; set; }

        [WMIProperty("ElapsedTime")]
        public DateTime ElapsedTime { get; set; }

        [WMIProperty("Notify")]
        public string Notify { get; set; }

        [WMIProperty("Owner")]
        public string Owner { get; set; }

        [WMIProperty("Priority")]
        public int Priority { get; set; }

        [WMIProperty("TimeSubmitted")]
        public DateTime TimeSubmitted { get; set; }

        [WMIProperty("UntilTime")]
        public DateTime UntilTime { get; set; }

        [WMIProperty("Command")]
        public string Command { get; set; }

        [WMIProperty("DaysOfMonth")]
        public int DaysOfMonth { get; set; }

        [WMIProperty("DaysOfWeek")]
        public int DaysOfWeek { get; set; }

        [WMIProperty("InteractWithDesktop")]
        public bool InteractWithDesktop { get; set; }

        [WMIProperty("JobId")]
        public int JobId { get; set; }

        [WMIProperty("JobStatus")]
        public string JobStatus { get; set; }

        [WMIProperty("RunRepeatedly")]
        public bool RunRepeatedly { get; set; }

        [WMIProperty("StartTime")]
        public DateTime StartTime { get; set; }
    }

    /// <summary>
    /// Windows service rows: identity, start settings and current state.
    /// </summary>
    [WMIClass("Win32_Service")]
    public class Service : WMIInstance
    {
        public Service()
        {
        }

        [WMIProperty("Name")]
        public string Name { get; set; }

        [WMIProperty("DisplayName")]
        public string DisplayName { get; set; }

        [WMIProperty("StartMode")]
        public string StartMode { get; set; }

        [WMIProperty("State")]
        public string State { get; set; }

        [WMIProperty("Description")]
        public string Description { get; set; }

        [WMIProperty("DelayedAutoStart")]
        public bool DelayedAutoStart { get; set; }

        /// <summary>
        /// StartName is the account the service runs under, and PathName is its launch command
        /// line.
        /// </summary>
        [WMIProperty("StartName")]
        public string StartName { get; set; }

        [WMIProperty("PathName")]
        public string PathName { get; set; }
    }

    /// <summary>
    /// One row per volume, including volumes that have no drive letter.
    /// </summary>
    [WMIClass("Win32_Volume")]
    public class Volume : WMIInstance
    {
        public Volume()
        {
        }

        [WMIProperty("DeviceID")]
        public string DeviceId { get; set; }

        /// <summary>
        /// DriveLetter can be null for volumes mounted without a letter, so DeviceId is the field
        /// that reliably identifies the volume.
        /// </summary>
        [WMIProperty("DriveLetter")]
        public string DriveLetter { get; set; }

        [WMIProperty("Label")]
        public string Label { get; set; }

        [WMIProperty("FileSystem")]
        public string FileSystem { get; set; }

        [WMIProperty("Capacity")]
        public ulong Capacity { get; set; }

        /// <summary>
        /// Used space is Capacity minus FreeSpace, for example 500,000,000,000 minus
        /// 120,000,000,000 gives 380,000,000,000 bytes, which is 76 percent used.
        /// </summary>
        [WMIProperty("FreeSpace")]
        public ulong FreeSpace { get; set; }
    }

    /// <summary>
    /// Formatted IIS web service counters, one row per site plus a "_Total" row.
    /// </summary>
    [WMIClass("Win32_PerfFormattedData_W3SVC_WebService")]
    public class W3SVC_WebService : WMIInstance
    {
        public W3SVC_WebService()
        {
        }

        /// <summary>
        /// The Name property should match the IIS Connections Sites.
        /// </summary>
        [WMIProperty("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Byte rates and connection counts are already computed by the formatted counter class, so
        /// they are read as single samples.
        /// </summary>
        [WMIProperty("BytesReceivedPersec")]
        public int BytesReceivedPerSec { get; set; }

        [WMIProperty("BytesSentPersec")]
        public int BytesSentPerSec { get; set; }

        [WMIProperty("CurrentConnections")]
        public int CurrentConnections { get; set; }
    }
}
