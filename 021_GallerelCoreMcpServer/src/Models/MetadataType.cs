namespace Gallerel.Models;

/// <summary>
/// Kind of entity a watched resource property's metadata belongs to.
/// </summary>
public enum MetadataType
{
    Integration,
    Application
}
