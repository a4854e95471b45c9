namespace Gallerel.Agent.PickupService.DataPipelines.FileSource.Logging.Models;

/// <summary>
/// Represents information about a file, including its in-process location and file metadata.
/// </summary>
/// <remarks>Use this type to track both the current in-process location of a file and its associated metadata.
/// This is useful for scenarios such as file processing pipelines where the file may be moved or renamed
/// during processing.</remarks>
public class FileInfoType
{
    /// <summary>
    /// Gets or sets the full path of the in-process file.
    /// </summary>
    public string? InProcessFileFullPath { get; set; }

    /// <summary>
    /// The underlying file.
    /// </summary>
    public FileInfo? File { get; set; }
}
