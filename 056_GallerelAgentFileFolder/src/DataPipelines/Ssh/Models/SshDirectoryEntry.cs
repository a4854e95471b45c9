/*
 * Holds one SFTP directory listing entry: name, full path, size, last write time in UTC and type
 * flags. The regular file, directory and symbolic link flags must be set when it is created; the
 * rarer kinds default to false.
 */
namespace Gallerel.Agent.FileFolder.DataPipelines.Ssh.Models;

/// <summary>
/// Represents a file system entry (file or symbolic link) returned by the SFTP directory listing operation.
/// </summary>
public sealed class SshDirectoryEntry
{
   public required string Name { get; init; }

   public required string FullName { get; init; }

   public required long Length { get; init; }

   public required DateTime LastWriteTimeUtc { get; init; }

   public required bool IsRegularFile { get; init; }
   public required bool IsDirectory { get; init; }
   public required bool IsSymbolicLink { get; init; }

   public bool IsSocket { get; init; }
   public bool IsNamedPipe { get; init; }

   public bool IsCharacterDevice { get; init; }

   public bool IsBlockDevice { get; init; }

   /// <summary>
   /// Returns the first set flag in this order, so an entry with several flags reports only one
   /// type; with no flag set it is None.
   /// </summary>
   public SshFileType Type =>
       IsRegularFile ? SshFileType.RegularFile :
       IsDirectory ? SshFileType.Directory :
       IsSymbolicLink ? SshFileType.SymbolicLink :
       IsSocket ? SshFileType.Socket :
       IsNamedPipe ? SshFileType.NamedPipe :
       IsCharacterDevice ? SshFileType.CharacterDevice :
       IsBlockDevice ? SshFileType.BlockDevice :
       SshFileType.None;
}
