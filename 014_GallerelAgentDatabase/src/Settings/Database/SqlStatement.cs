/*
 * Describes a SQL command to run: display text, command type, an optional impersonation user, a
 * connection string and password marked [Protect], the command text, and further action scripts.
 * DefaultSettings returns an enabled text command with placeholder text and no scripts.
 * SqlActionScript holds one extra script with its own command type and a visibility flag.
 */
using System.Collections.Generic;
using System.Data;

using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Database.Settings.Database;

public class SqlStatement
{
    public bool Enabled { get; set; }

    public string DisplayName { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// An object not built by DefaultSettings gets default(CommandType), numeric 0, which matches
    /// no named member. DefaultSettings sets Text, which is 1.
    /// </summary>
    public CommandType CommandType { get; set; }

    public bool EnableImpersonation { get; set; }

    public string? UserName { get; set; }

    [Protect]
    public string ConnectionString { get; set; }

    [Protect]
    public string Password { get; set; }

    /// <summary>
    /// Skript som vi ska köra på SQL Servern
    /// </summary>
    public string ExecuteCommand { get; set; } = string.Empty;

    public List<SqlActionScript> SqlScripts { get; set; } = [];

    internal static SqlStatement DefaultSettings()
    {
        return new SqlStatement()
        {
            Enabled = true,

            DisplayName = string.Empty,
            Description = string.Empty,
            CommandType = CommandType.Text,
            ExecuteCommand = "-- Add your logic here, review the documentation for examples",
            SqlScripts = [],
        };
    }
}

public class SqlActionScript
{
    public string DisplayName { get; set; } = string.Empty;

    public bool Visible { get; set; }

    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// Skript som vi ska köra på SQL Servern
    /// </summary>
    public string ExecuteCommand { get; set; } = string.Empty;

    /// <summary>
    /// This has no default, so an unset value is 0, which matches no named CommandType member.
    /// </summary>
    public CommandType CommandType { get; set; }
}
