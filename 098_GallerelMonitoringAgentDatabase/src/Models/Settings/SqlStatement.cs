using System.Collections.Generic;
using System.Data;
using Gallerel.Libraries.Models.Generic.Base.Data;

namespace Gallerel.MonitoringAgent.Database.Models.Settings
{
    /// <summary>
    /// SQL Statements
    /// </summary>
    public class SqlStatement
    {
        /// <summary>
        /// Token connection strings
        /// </summary>
        public ProtectedString ConnectionString { get; set; } = string.Empty;

        /// <summary>
        ///Token Password
        /// </summary>
        public ProtectedString Password { get; set; } = string.Empty;

        /// <summary>
        /// SqlScripts starts empty so a statement without scripts needs no null check.
        /// </summary>
        public SqlStatement()
        {
            SqlScripts = [];
        }

        /// <summary>
        /// Gets or sets a value indicating whether SqlStatement is enabled.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the name of the  SqlStatement.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the description of the  SqlStatement.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the execute command.
        /// </summary>
        /// <value>The execute command.</value>
        public string ExecuteCommand { get; set; }

        /// <summary>
        /// Gets or sets the type of the command.
        /// Defaults to Text if not specified.
        /// For stored procedures execution or batch execution, use StoredProcedure type with a EXEC StoredProcedureName command that you specify in ExecuteCommand property.
        /// </summary>
        /// <value>
        /// The type of the command.
        /// </value>
        public CommandType CommandType { get; set; }

        /// <summary>
        /// Gets or sets the additional SqlScripts.
        /// </summary>
        public List<SqlActionScript> SqlScripts { get; set; }

        /// <summary>
        /// Default Settings for a SQL Statement
        /// </summary>
        /// <returns>Instance of SqlStatement defaults</returns>
        internal static SqlStatement DefaultSettings()
        {
            // The default command is only a SQL comment, so it passes the non-blank ExecuteCommand
            // check without doing anything when run. DisplayName is empty, which the duplicate
            // checks skip.
            return new SqlStatement
            {
                Enabled = true,
                DisplayName = string.Empty,
                Description = string.Empty,
                CommandType = CommandType.Text,
                ExecuteCommand = "-- Add your logic here, review the documentation for examples",
                SqlScripts = []
            };
        }

        /// <summary>
        /// Token user name.
        /// </summary>
        /// <value>The user name.</value>
        public string UserName { get; set; }
    }

    /// <summary>
    /// Additional SqlScripts
    /// </summary>
    public class SqlActionScript
    {
        /// <summary>
        /// Property that must be set to true, to allow for execution of additional scripts.
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// Gets or sets the name of the  SqlStatement.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the description of the  SqlStatement.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the execute command.
        /// </summary>
        /// <value>The execute command.</value>
        public string ExecuteCommand { get; set; }

        /// <summary>
        /// Gets or sets the type of the command.
        /// Defaults to Text if not specified.
        /// For stored procedures execution or batch execution, use StoredProcedure type with a EXEC StoredProcedureName command that you specify in ExecuteCommand property.
        /// </summary>
        /// <value>
        /// The type of the command.
        /// </value>
        public CommandType CommandType { get; set; }
    }
}
