using Gallerel.Agent.FileFolder.DataPipelines.Ftp.Models;
using Gallerel.Agent.FileFolder.DataPipelines.Nfs.Models;
using Gallerel.Agent.FileFolder.DataPipelines.Ssh.Models;
using Gallerel.Agent.FileFolder.Models;
using Gallerel.Agent.FileFolder.Settings.Configurations;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.FileFolder.Abstractions;

/// <summary>
/// Factory class for creating <see cref="Resource"/>
/// </summary>
public interface IResourceFactory
{
	/// <summary>
	/// Returns no-status resource for scheduled folders that are not active now.
	/// </summary>
	/// <param name="location">Location configuration.</param>
	/// <param name="categoryId">Category identifier.</param>
	/// <param name="applicationName">Application name.</param>
	/// <param name="applicationDescription">Application description.</param>
	/// <returns>Resource with NoStatus.</returns>
	Resource CreateScheduledNotActiveResource(BaseLocationConfiguration location, int categoryId, string applicationName, string applicationDescription);

	/// <summary>
	/// Determines if a file is old by comparing against the allowed date.
	/// Handles both cases: file older than allowed date, and allowed date older than file date.
	/// </summary>
	/// <param name="fileDate">The file's modification or creation date.</param>
	/// <param name="allowedDate">The allowed/cutoff date for determining if the file is old.</param>
	/// <returns>True if the file is considered old; otherwise, false.</returns>
	bool IsFileOld(DateTime fileDate, DateTime allowedDate);
}
