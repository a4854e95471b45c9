/*
 * Holds the details of one processor as a BaseUsage record: current and maximum clock speed,
 * identification strings, core and logical-processor counts, L2 and L3 cache sizes, and two
 * virtualization flags. Every member is a plain settable property with no validation.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data;

public class CPUZInformation : BaseUsage
{
    public int CurrentClockSpeed { get; set; }
    public int MaxClockSpeed { get; set; }
    public string Description { get; set; }
    public string Manufacturer { get; set; }
    public string Name { get; set; }
    public int NumberOfCores { get; set; }
    public int NumberOfEnabledCore { get; set; }
    public int NumberOfLogicalProcessors { get; set; }
    public string Socket { get; set; }
    public string ProcessorId { get; set; }
    public int L2CacheSizeKb { get; set; }
    public int L3CacheSizeKb { get; set; }
    public string Architecture { get; set; }
    public bool VirtualizationFirmwareEnabled { get; set; }
    public bool SecondLevelAddressTranslationEnabled { get; set; }
}
