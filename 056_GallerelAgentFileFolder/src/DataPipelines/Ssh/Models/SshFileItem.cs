namespace Gallerel.Agent.FileFolder.DataPipelines.Ssh.Models;

/// <summary>
/// Lightweight representation of an SFTP file item, decoupled from the SSH library.
/// </summary>
public sealed class SshFileItem
{
   /// <summary>
   /// File name (without path)
   /// </summary>
   public required string Name { get; init; }

   /// <summary>
   /// Full remote path
   /// </summary>
   public required string FullName { get; init; }

   /// <summary>
   /// File size in bytes
   /// </summary>
   public required long Size { get; init; }

   /// <summary>
   /// Last write time in UTC
   /// </summary>
   public required DateTime LastWriteTimeUtc { get; set; }
}
