namespace Gallerel.Agent.FileFolder.Controllers;

/// <summary>
/// Enum representing resolved transport types at the AgentType.Folder level.
/// This enum is never passed in URLs — it's automatically resolved from SearchFolder.Type
/// configuration in the settings. This replaces the deprecated IntegrationType/TransportType
/// classification which is no longer used for API routing.
/// </summary>
public enum ResolvedSourceType
{
	/// <summary>
	/// Sentinel value indicating no SearchFolder.Smb entry exists in the configuration.
	/// An SMB entry is always present regardless of the Type property value.
	/// </summary>
	None = 0,
	/// <summary>
	/// Numbering starts at one, so zero stays reserved for None and cannot be mistaken for an SMB
	/// source.
	/// </summary>
	Smb,
	Ftp,
	Ssh,
	Nfs
}
