using System;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data;

/// <summary>
/// CapacityBytes is a long because module sizes exceed int: 16 GiB is 17,179,869,184 bytes, far
/// above int.MaxValue of 2,147,483,647. InstallDate is nullable because a module may report no
/// date. ConfiguredClockSpeed may sit below Speed, so do not treat the two as interchangeable.
/// </summary>
public class MemoryModuleInformation : BaseUsage
{
    /// <summary>
    /// The identifying label of a logical bank, e.g., bank0, bank1, etc.
    /// WMI: BankLabel
    /// </summary>
    public string BankLabel { get; set; }
    
    /// <summary>
    /// Physical location of the module on the motherboard or system.
    /// WMI: DeviceLocator
    /// </summary>
    public string DeviceLocator { get; set; }
    
    /// <summary>
    /// Name of the manufacturer or original equipment manufacturer for this memory module.
    /// WMI: Manufacturer
    /// </summary>
    public string Manufacturer { get; set; }
    
    /// <summary>
    /// Manufacturer-assigned part number for this module.
    /// WMI: PartNumber
    /// </summary>
    public string PartNumber { get; set; }
    
    /// <summary>
    /// Serial number of the physical component, as assigned by the manufacturer.
    /// WMI: SerialNumber
    /// </summary>
    public string SerialNumber { get; set; }
    
    /// <summary>
    /// Capacity of this memory module in bytes.
    /// WMI: Capacity
    /// </summary>
    public long CapacityBytes { get; set; }
    
    /// <summary>
    /// Configured clock speed of this memory module in MHz.
    /// Spec: the Speed of the memory module and can be less than the maximum rated speed.
    /// WMI: ConfiguredClockSpeed
    /// </summary>
    public int ConfiguredClockSpeed { get; set; }
    
    /// <summary>
    /// Maximum speed of the memory module in MHz, normalized if accuracy above is greater than 1 MHz.
    /// WMI: Speed
    /// </summary>
    public int Speed { get; set; }
    
    /// <summary>
    /// Form factor type as a string, e.g., DIMM, SODIMM, etc.
    /// WMI: FormFactor
    /// </summary>
    public string FormFactor { get; set; }
    
    /// <summary>
    /// Indicates the date and time when the component is installed.
    /// WMI: InstallDate
    /// </summary>
    public DateTime? InstallDate { get; set; }
}
