using ORMi;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Query;

/// <summary>
/// Represents a physical disk drive with its manufacturer information.
/// </summary>
[WMIClass("Win32_DiskDrive")]
public class DiskDrive : WMIInstance
{
    #region Hardware Identification

    /// <summary>
    /// Gets or sets the device identifier for the disk drive.
    /// </summary>
    /// <remarks>
    /// Format is typically "\\.\PHYSICALDRIVE#" where # is the drive number.
    /// </remarks>
    [WMIProperty("DeviceID")]
    public string DeviceId { get; set; }

    /// <summary>
    /// Gets or sets the manufacturer-specific model identifier.
    /// </summary>
    [WMIProperty("Model")]
    public string Model { get; set; }

    /// <summary>
    /// Gets or sets the disk drive manufacturer name.
    /// </summary>
    [WMIProperty("Manufacturer")]
    public string Manufacturer { get; set; }

    /// <summary>
    /// Gets or sets the manufacturer-assigned unique identifier.
    /// </summary>
    [WMIProperty("SerialNumber")]
    public string SerialNumber { get; set; }

    /// <summary>
    /// Gets or sets the firmware version currently installed on the drive.
    /// </summary>
    [WMIProperty("FirmwareRevision")]
    public string FirmwareRevision { get; set; }

    #endregion

    #region Interface & Media Information

    /// <summary>
    /// Gets or sets the interface connection type (for example SCSI, IDE, USB).
    /// </summary>
    [WMIProperty("InterfaceType")]
    public string InterfaceType { get; set; }

    /// <summary>
    /// Gets or sets the media type classification.
    /// </summary>
    [WMIProperty("MediaType")]
    public string MediaType { get; set; }

    #endregion

    #region Capacity Information

    /// <summary>
    /// Gets or sets the total disk capacity in bytes.
    /// </summary>
    [WMIProperty("Size")]
    public ulong Size { get; set; }

    /// <summary>
    /// Gets or sets the number of partitions on the disk.
    /// </summary>
    [WMIProperty("Partitions")]
    public uint Partitions { get; set; }

    #endregion

    #region Geometry Information

    /// <summary>
    /// Gets or sets the number of bytes per sector.
    /// </summary>
    [WMIProperty("BytesPerSector")]
    public uint BytesPerSector { get; set; }

    /// <summary>
    /// Gets or sets the number of sectors per track.
    /// </summary>
    [WMIProperty("SectorsPerTrack")]
    public uint SectorsPerTrack { get; set; }

    /// <summary>
    /// Gets or sets the number of tracks per cylinder.
    /// </summary>
    [WMIProperty("TracksPerCylinder")]
    public uint TracksPerCylinder { get; set; }

    /// <summary>
    /// Gets or sets the total number of read/write heads.
    /// </summary>
    [WMIProperty("TotalHeads")]
    public uint TotalHeads { get; set; }

    /// <summary>
    /// Gets or sets the total number of cylinders on the disk.
    /// </summary>
    [WMIProperty("TotalCylinders")]
    public ulong TotalCylinders { get; set; }

    /// <summary>
    /// Gets or sets the total number of sectors on the disk.
    /// </summary>
    [WMIProperty("TotalSectors")]
    public ulong TotalSectors { get; set; }

    #endregion

    #region System Identifiers

    /// <summary>
    /// Gets or sets the Plug and Play device identifier.
    /// </summary>
    [WMIProperty("PNPDeviceID")]
    public string PnpDeviceId { get; set; }

    /// <summary>
    /// Gets or sets the physical drive index number.
    /// </summary>
    [WMIProperty("Index")]
    public uint Index { get; set; }

    #endregion
}
