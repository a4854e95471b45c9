/*
 * Reads the recovery model of the installation's configuration database with one parameterized
 * query against sys.databases.
 */
using Gallerel.UpdateClient.Models.Settings;
using Microsoft.Data.SqlClient;

namespace Gallerel.UpdateClient.Helpers
{
    public static class DatabaseHelper
    {
        /// <summary>
        /// The recovery model (FULL, SIMPLE, BULK_LOGGED) of the installation's configuration database.
        /// </summary>
        public static string GetRecoveryModel(Installation installation)
        {
            var database = installation.DatabaseInstallation.Database;
            // Connects without the database name, so the query runs in the login's default
            // database and reads the catalog view from there.
            using (var connection = new SqlConnection(database.GetConnectionString(false)))
            using (var command = new SqlCommand("SELECT recovery_model_desc FROM sys.databases WHERE name = @name", connection))
            {
                command.Parameters.AddWithValue("@name", database.Name);
                connection.Open();
                // Null when no database has that name.
                return command.ExecuteScalar() as string;
            }
        }
    }
}
