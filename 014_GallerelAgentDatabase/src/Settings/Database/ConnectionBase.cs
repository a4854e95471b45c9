/*
 * Common base for database connection settings: an enabled flag that defaults to true, a name, a
 * description, a connection string marked [Protect], and SQL statements that start as an empty
 * list.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

using Gallerel.Agent.Database.Models;
using Gallerel.Libraries.Common.Sql.DAL.Base;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Database.Settings.Database;

public abstract class ConnectionBase : IPeasantSettings
{
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// Name of the instance
    /// </summary>
    public string Name { get; set; }

    public string Description { get; set; }

    [Protect]
    public string ConnectionString { get; set; }

    public List<SqlStatement> SqlStatements { get; set; } = [];
}
