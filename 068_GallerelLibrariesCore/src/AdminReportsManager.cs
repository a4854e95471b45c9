/*
 * Exposes a fixed set of database health reports for the administration start page: index
 * placement, fragmentation, backups, blocking, expensive queries, resources, unused indexes and
 * system properties. Each method passes its server and database arguments unchanged to the
 * AdminReports method of the same name and returns the rows untyped, as objects. Nothing is
 * validated, cached or transformed here.
 */
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using System.Collections.Generic;

namespace Gallerel.Libraries.Core
{
	/// <summary>
	/// Server Administration Manager for the Startup page
	/// </summary>
	public class AdminReportsManager : BaseManager
	{
		/// <summary>
		/// Data-access object that runs the reports, built once per manager with the same
		/// connection string and user as the base class.
		/// </summary>
		private readonly AdminReports _adminReportContext;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="AdminReportsManager" /> class.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		/// <param name="domainUser">The DOMAIN\Username.</param>
		public AdminReportsManager(string connectionString, string domainUser)
			: base(connectionString, domainUser)
		{
			_adminReportContext = new AdminReports(connectionString, domainUser);
		}
		
		/// <summary>
		/// Indexes not in the index file group.
		/// </summary>
		/// <param name="server">The server.</param>
		/// <param name="database">The database.</param>
		/// <returns>IEnumerable&lt;System.Object&gt;.</returns>
		public IEnumerable<object> Indexes_Not_In_Index_FileGroup(string server, string database)
		{
			// There is no caching, so every call runs the report again against the given server
			// and database.
			return _adminReportContext.Indexes_Not_In_Index_FileGroup(server, database);
		}

		/// <summary>
		/// Indexes the with fragmentation greater than 10%.
		/// </summary>
		/// <param name="server">The server.</param>
		/// <param name="database">The database.</param>
		/// <returns>IEnumerable&lt;System.Object&gt;.</returns>
		public IEnumerable<object> Indexes_With_Fragmentation_Gt_10(string server, string database)
		{
			// No threshold is passed from here; the cut-off is whatever the data-access method
			// applies.
			return _adminReportContext.Indexes_With_Fragmentation_Gt_10(server, database);
		}

		/// <summary>
		/// Last backup taken.
		/// </summary>
		/// <param name="server">The server.</param>
		/// <param name="database">The database.</param>
		/// <returns>IEnumerable&lt;System.Object&gt;.</returns>
		public IEnumerable<object> Last_Backup_Taken(string server, string database)
		{
			return _adminReportContext.Last_Backup_Taken(server, database);
		}

		/// <summary>
		/// Most blocked queries.
		/// </summary>
		/// <param name="server">The server.</param>
		/// <param name="database">The database.</param>
		/// <returns>IEnumerable&lt;System.Object&gt;.</returns>
		public IEnumerable<object> Most_Blocked_Queries(string server, string database)
		{
			// Results come back as IEnumerable<object>, so callers must already know the row shape
			// the data layer produces for each report.
			return _adminReportContext.Most_Blocked_Queries(server, database);
		}

		/// <summary>
		/// Most expensive queries.
		/// </summary>
		/// <param name="server">The server.</param>
		/// <param name="database">The database.</param>
		/// <returns>IEnumerable&lt;System.Object&gt;.</returns>
		public IEnumerable<object> Most_Expensive_Queries(string server, string database)
		{
			return _adminReportContext.Most_Expensive_Queries(server, database);
		}

		/// <summary>
		/// Server resources.
		/// </summary>
		/// <param name="server">The server.</param>
		/// <param name="database">The database.</param>
		/// <returns>IEnumerable&lt;System.Object&gt;.</returns>
		public IEnumerable<object> Server_Resources(string server, string database)
		{
			return _adminReportContext.Server_Resources(server, database);

		}

		/// <summary>
		/// Unuseds the indexes.
		/// </summary>
		/// <param name="server">The server.</param>
		/// <param name="database">The database.</param>
		/// <returns>IEnumerable&lt;System.Object&gt;.</returns>
		public IEnumerable<object> Unused_Indexes(string server, string database)
		{
			return _adminReportContext.Unused_Indexes(server, database);
		}

		/// <summary>
		/// System properties.
		/// </summary>
		/// <param name="server">The server.</param>
		/// <param name="database">The database.</param>
		/// <returns>IEnumerable&lt;System.Object&gt;.</returns>
		public IEnumerable<object> System_Properties(string server, string database)
		{
			// As with every report here, argument checking is left to the data layer; empty or
			// null server and database values are passed on as given.
			return _adminReportContext.System_Properties(server, database);
		}
	}
}
