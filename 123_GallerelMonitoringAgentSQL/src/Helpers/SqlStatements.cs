/*
 * Locates and reads SQL statement files that sit in a Statements folder beside the running
 * assembly. Callers pass one of the file name constants to Get, which builds the path through
 * GetFullPath and returns the file text.
 */
using System.IO;

namespace Gallerel.MonitoringAgent.SQL.Helpers
{
    public static class SqlStatements
    {
        private static string BasePath = "Statements";
        public const string JobHistory = "JobHistory.sql";
        public const string JobHistoryPaging = "JobHistoryPaging.sql";
        public const string JobHistoryCount = "JobHistoryCount.sql";
        public const string JobHistoryDescription = "JobHistoryDescription.sql";
        public const string SQLInstanceDetails = "SQLInstanceDetails.sql";

        public static string GetFullPath(string statementFile)
        {
            // CodeBase is a file URI, so Uri.LocalPath turns it into a local path; for example, an
            // assembly in C:\Agent\bin gives C:\Agent\bin\Statements\JobHistory.sql.
            var assemblyFolder = Path.GetDirectoryName(new System.Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            var basePath = Path.GetDirectoryName(assemblyFolder);
            var sqlStatementFilePath = Path.Combine(assemblyFolder, BasePath, statementFile);

            return sqlStatementFilePath;
        }

        public static string Get(string statementFile)
        {
            var sqlStatementFilePath = GetFullPath(statementFile);

            var statement = File.ReadAllText(sqlStatementFilePath);
            return statement;
        }
    }
}
