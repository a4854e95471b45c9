/*
 * Exposes a fixed set of database administration reports by passing the server and database names
 * unchanged to an AdminReports data context. That context is created from the same connection
 * string and user as the base manager, and each result comes back as untyped objects. No
 * validation, caching or reshaping happens here, so argument checks and the shape of each result
 * set are decided by the context.
 */
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;

namespace Gallerel.Libraries.Core;

public class AdminReportsManager : BaseManager
{
    /// <summary>
    /// Created once per manager and shared by every report method.
    /// </summary>
    private readonly AdminReports _adminReportContext;

    public AdminReportsManager(string connectionString, string domainUser)
        : base(connectionString, domainUser)
    {
        _adminReportContext = new AdminReports(connectionString, domainUser);
    }

    public IEnumerable<object> Indexes_Not_In_Index_FileGroup(string server, string database)
    {
        return _adminReportContext.Indexes_Not_In_Index_FileGroup(server, database);
    }

    public IEnumerable<object> Indexes_With_Fragmentation_Gt_10(string server, string database)
    {
        return _adminReportContext.Indexes_With_Fragmentation_Gt_10(server, database);
    }

    public IEnumerable<object> Last_Backup_Taken(string server, string database)
    {
        return _adminReportContext.Last_Backup_Taken(server, database);
    }

    public IEnumerable<object> Most_Blocked_Queries(string server, string database)
    {
        return _adminReportContext.Most_Blocked_Queries(server, database);
    }

    public IEnumerable<object> Most_Expensive_Queries(string server, string database)
    {
        return _adminReportContext.Most_Expensive_Queries(server, database);
    }

    public IEnumerable<object> Server_Resources(string server, string database)
    {
        return _adminReportContext.Server_Resources(server, database);
    }

    public IEnumerable<object> Unused_Indexes(string server, string database)
    {
        return _adminReportContext.Unused_Indexes(server, database);
    }

    public IEnumerable<object> System_Properties(string server, string database)
    {
        return _adminReportContext.System_Properties(server, database);
    }
}
