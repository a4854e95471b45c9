/*
 * Runs a fixed set of database health reports. Each report passes the same server and database
 * pair to its own stored procedure and returns the rows untyped. Every public method builds its
 * two parameters and hands them to the private Query helper. Query opens a fresh connection per
 * call, so the reports share no state and can be called in any order or concurrently.
 */
using Dapper;

using Gallerel.Libraries.DAL.Base;

using System.Data;

namespace Gallerel.Libraries.DAL.Config
{
	public class AdminReports : DataAccess
	{
		public AdminReports(string connectionString, string currentUser) : base(connectionString, currentUser)
		{
		}

		/// <summary>
		/// The server and database values travel only as stored-procedure parameters, never as
		/// command text, and what they select is decided inside the procedure.
		/// </summary>
		public IEnumerable<object> Indexes_Not_In_Index_FileGroup(string server, string database)
		{
			var p = new DynamicParameters();

			p.Add("@server", server);
			p.Add("@database", database);

			return Query(p, "cnfg_Admin_Reports_Indexes_Not_In_Index_FileGroup");
		}

		public IEnumerable<object> Indexes_With_Fragmentation_Gt_10(string server, string database)
		{
			var p = new DynamicParameters();

			p.Add("@server", server);
			p.Add("@database", database);

			return Query(p, "cnfg_Admin_Reports_Indexes_With_Fragmentation_Gt_10");
		}

		public IEnumerable<object> Last_Backup_Taken(string server, string database)
		{
			var p = new DynamicParameters();

			p.Add("@server", server);
			p.Add("@database", database);

			return Query(p, "cnfg_Admin_Reports_Last_Backup_Taken");
		}

		public IEnumerable<object> Most_Blocked_Queries(string server, string database)
		{
			var p = new DynamicParameters();

			p.Add("@server", server);
			p.Add("@database", database);

			return Query(p, "cnfg_Admin_Reports_Most_Blocked_Queries");
		}

		public IEnumerable<object> Most_Expensive_Queries(string server, string database)
		{
			var p = new DynamicParameters();

			p.Add("@server", server);
			p.Add("@database", database);

			return Query(p, "cnfg_Admin_Reports_Most_Expensive_Queries");
		}

		public IEnumerable<object> Server_Resources(string server, string database)
		{
			var p = new DynamicParameters();

			p.Add("@server", server);
			p.Add("@database", database);

			return Query(p, "cnfg_Admin_Reports_Server_Resources");
		}

		public IEnumerable<object> Unused_Indexes(string server, string database)
		{
			var p = new DynamicParameters();

			p.Add("@server", server);
			p.Add("@database", database);

			return Query(p, "cnfg_Admin_Reports_Unused_Indexes");
		}

		public IEnumerable<object> System_Properties(string server, string database)
		{
			var p = new DynamicParameters();

			p.Add("@server", server);
			p.Add("@database", database);

			return Query(p, "cnfg_Admin_Reports_System_Properties");
		}

		/// <summary>
		/// Dapper's non-generic Query returns each row as a dynamic object. Because it buffers by
		/// default, all rows are read before the using declaration disposes the connection, so the
		/// returned sequence can still be enumerated after this method returns.
		/// </summary>
		private IEnumerable<object> Query(DynamicParameters p, string procedureName)
		{
			using var c = CreateConnection();
			return Dapper.SqlMapper.Query(c, procedureName,
			                              p,
			                              commandType: CommandType.StoredProcedure);
		}
	}
}
