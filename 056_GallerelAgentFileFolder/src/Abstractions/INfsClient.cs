using Gallerel.Agent.FileFolder.DataPipelines.Nfs.Models;

namespace Gallerel.Agent.FileFolder.Abstractions;

/// <summary>
/// Interface for NFS client operations
/// </summary>
public interface INfsClient
{
    /// <summary>
    /// Connects to NFS connectionGroup.
    /// </summary>
    /// <param name="connectionGroup">NFS connectionGroup</param>
    void Connect(NfsConnectionGroup connectionGroup);
    /// <summary>
    /// Gets list of exported devices from connected NFS connectionGroup.
    /// </summary>
    /// <exception cref="Exc">Thrown when fails</exception>
    List<string> GetExportedDevices();
    /// <summary>
    /// Mounts device.
    /// </summary>
    /// <exception cref="Exc">Thrown when fails</exception>
    void MountDevice(string deviceName);
    /// <summary>
    /// Unmounts device.
    /// </summary>
    void UnMountDevice();
    /// <summary>
    /// Reads content of directory from NFS connectionGroup.
    /// </summary>
    /// <param name="directoryPath">Directory path.</param>
    /// <returns>Directory content (files and subdirectories).</returns>
    /// <exception cref="Exc">Thrown when listing directory fails.</exception>
    List<string> GetItemList(string directoryPath);
    /// <summary>
    /// Returns NFS item
    /// </summary>
    /// <param name="itemFullName">Item full name.</param>
    /// <param name="itemName">Item name.</param>
    /// <param name="path">Path.</param>
    /// <returns>NFS item details filled with item attributes.</returns>
    /// <exception cref="Exc">Thrown when fails.</exception>
    NfsFileItem GetItemAttributes(string itemFullName, string itemName, string path);
    /// <summary>
    /// Reads file from NFS connectionGroup and writes to given stream.
    /// </summary>
    /// <param name="filePath">File name path.</param>
    /// <param name="destination">Destination stream.</param>
    /// <exception cref="Exc">Thrown when reading file fails.</exception>
    Task ReadFileAsync(string filePath, Stream destination);
    /// <summary>
    /// Disconnects from NFS connectionGroup.
    /// </summary>
    void Disconnect();
}
