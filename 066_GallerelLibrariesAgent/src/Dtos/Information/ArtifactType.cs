namespace Gallerel.Libraries.Agent.Dtos.Information;

/// <summary>
/// Specifies the type of artifact.
/// </summary>
[Serializable]
public enum ArtifactType
{
    /// <summary>
    /// The artifact represents a Windows service.
    /// </summary>
    WindowsService,

    /// <summary>
    /// The artifact represents a web application.
    /// </summary>
    WebApplication,

    /// <summary>
    /// The artifact represents a database.
    /// </summary>
    Database
}
