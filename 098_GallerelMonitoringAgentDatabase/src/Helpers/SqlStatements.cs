/*
 * Loads SQL text from .sql files in a Statements folder beside the executing assembly, with
 * constants naming the files.
 */
using System;
using System.IO;

namespace Gallerel.MonitoringAgent.Database.Helpers
{
    public static class SqlStatements
    {
        private static readonly string STATEMENTS_BASEPATH = "Statements";

        public static string GetFullPath(string statementFile)
        {
            // CodeBase is a URI, so Uri.LocalPath turns it into a file path before its directory
            // is taken.
            return Path.Combine(Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath), STATEMENTS_BASEPATH, statementFile);
        }

        public static string Get(string statementFile)
        {
            // Reads the file again on every call.
            return File.ReadAllText(SqlStatements.GetFullPath(statementFile));
        }

        public const string JobHistoryPaging = "JobHistoryPaging.sql";
        public const string JobHistoryCount = "JobHistoryCount.sql";
        public const string JobHistoryDescription = "JobHistoryDescription.sql";
    }
}
