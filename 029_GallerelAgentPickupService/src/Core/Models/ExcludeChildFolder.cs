namespace Gallerel.Agent.PickupService.Core.Models;

/// <summary>
/// Exclude Child Folder.
/// </summary>
public class ExcludeChildFolder
{
    /// <summary>
    /// Name of the Exclude Child Folder.
    /// This eg: "Archive" or "Ready".
    /// Exlcude child folders that contains one of the names.
    /// Case-insensitive works.
    /// </summary>
    public string Name { get; set; }
}
