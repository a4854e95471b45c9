namespace Gallerel.Libraries.Common.Sql.DAL;

/// <summary>
/// One row of RESTORE FILELISTONLY (the columns read here).
/// </summary>
internal class FileListTable
{
	public string? LogicalName { get; set; }
	public string? PhysicalName { get; set; }
	/// <summary>
	/// D data, L log, F full-text catalog, S FILESTREAM.
	/// </summary>
	public string? Type { get; set; }
}
