/*
 * Adapts NFSLibrary's client to INfsClient. Connect maps the configured version, resolves the host
 * to an IPv4 address and opens the library client, and every later member reaches that client
 * through Client, so a call before Connect or after Disconnect throws InvalidOperationException.
 * Item attributes become NfsFileItem values with UTC-marked times and file or directory flags, and
 * ReadFileAsync streams a file into the destination in 8000-byte blocks. NfsClientFactory returns
 * a new, unconnected NfsClient on each Create.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;

using Gallerel.Agent.FileFolder.Abstractions;
using Gallerel.Agent.FileFolder.DataPipelines.Nfs.Models;
using Gallerel.Agent.FileFolder.Settings.Configurations;

using NFSLibrary.NFSClient;
using NFSLibrary.Protocols.Commons;

namespace Gallerel.Agent.FileFolder.Factories;

/// <summary>
/// Wraps one NFSLibrary client for a connection group; Connect must succeed before the other
/// members are used.
/// </summary>
public sealed class NfsClient : INfsClient
{
    private NFSLibrary.NfsClient? _client;

    private NFSLibrary.NfsClient Client => _client ?? throw new InvalidOperationException("NFS client is not connected. Call Connect first.");

    public void Connect(NfsConnectionGroup connectionGroup)
    {
        // Any version other than V2 or V4, V3 included, connects with NFSVersion.V3.
        var version = connectionGroup.Version switch
        {
            NfsVersion.V2 => NFSVersion.V2,
            NfsVersion.V4 => NFSVersion.V4,
            _ => NFSVersion.V3
        };

        // Only IPv4 is accepted, as the classic agent did.
        var address = Dns.GetHostAddresses(connectionGroup.Host).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork)
            ?? throw new InvalidOperationException($"Host: '{connectionGroup.Host}' could not be resolved to an IPv4 address!");

        var client = new NFSLibrary.NfsClient(version);
        // Without configured ids, user and group 0 are sent.
        client.Connect(
            address,
            connectionGroup.UseIdEnabled ? connectionGroup.UserId : 0,
            connectionGroup.UseIdEnabled ? connectionGroup.GroupId : 0,
            60000,
            connectionGroup.Encoding == NfsEncoding.UTF8 ? Encoding.UTF8 : Encoding.ASCII,
            connectionGroup.UsePrivilegedPorts,
            true,
            connectionGroup.Port ?? 0);
        // The client is stored only after its Connect returns, so a failed connect leaves _client
        // unset and later calls still throw through Client.
        _client = client;
    }

    public List<string> GetExportedDevices() => Client.GetExportedDevices();

    public void MountDevice(string deviceName) => Client.MountDevice(deviceName);

    public void UnMountDevice() => Client.UnMountDevice();

    public List<string> GetItemList(string directoryPath) => Client.GetItemList(directoryPath, true);

    /// <summary>
    /// Null when the server has no attributes for the item.
    /// </summary>
    public NfsFileItem GetItemAttributes(string itemFullName, string itemName, string path)
    {
        var attributes = Client.GetItemAttributes(itemFullName, false);
        // SpecifyKind only marks the library's times as UTC and does not shift them; an item that
        // is neither NFREG nor NFDIR gets both IsFile and IsDirectory false.
        return attributes is null
            ? null!
            : new NfsFileItem
            {
                Name = itemName,
                FullName = itemFullName,
                Path = path,
                Size = attributes.Size,
                CreateDateTime = DateTime.SpecifyKind(attributes.CreateDateTime, DateTimeKind.Utc),
                ModifiedDateTime = DateTime.SpecifyKind(attributes.ModifiedDateTime, DateTimeKind.Utc),
                IsFile = attributes.NFSType == NFSItemTypes.NFREG,
                IsDirectory = attributes.NFSType == NFSItemTypes.NFDIR
            };
    }

    /// <summary>
    /// Copies the file block by block up to the size the server reports.
    /// </summary>
    public async Task ReadFileAsync(string filePath, Stream destination)
    {
        // The null-forgiving operator leaves a missing attribute set to fail here with a
        // NullReferenceException before any byte is read.
        var size = Client.GetItemAttributes(filePath, true)!.Size;
        var buffer = new byte[8000];
        long offset = 0;
        while (offset < size)
        {
            // Each request asks for at most the buffer size or the bytes still left; for a size of
            // 20000 the reads ask for 8000, 8000 and then 4000.
            var read = (int)Client.Read(filePath, offset, Math.Min(buffer.Length, size - offset), ref buffer);
            // A zero-byte read ends the loop even when fewer bytes than the reported size have
            // arrived, so the loop cannot spin without progress.
            if (read == 0)
            {
                break;
            }

            await destination.WriteAsync(buffer.AsMemory(0, read));
            offset += read;
        }

        Client.CompleteIO();
    }

    public void Disconnect()
    {
        // Disconnect goes through Client and then clears _client, so calling it a second time
        // throws InvalidOperationException.
        Client.Disconnect();
        _client = null;
    }
}

public sealed class NfsClientFactory : INfsClientFactory
{
    public INfsClient Create() => new NfsClient();
}
