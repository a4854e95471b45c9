/*
 * Publishes a DAC package to a SQL Server database and returns the deployment log as
 * newline-separated text instead of throwing. Messages raised during deployment are collected in a
 * list, then a success line or the exception text is appended, and the list is joined at the end.
 */
using Microsoft.SqlServer.Dac;
using System.Text;

namespace Gallerel.Service.LoggingServiceCore.DeployDatabase;

/// <summary>
/// Deploy a dac pac
/// </summary>
public static class Deployer {
    /// <summary>
    /// Deploys the database
    /// </summary>
    /// <returns>Deploy log</returns>
    public static string DeployWithSqlPackage(
        string connectionString,
        string targetDatabaseName,
        string pathToDacPac,
        Func<DacDeployOptions> configureOptions) {

        var listOfStrings = new List<string>();
        var options = new DacDeployOptions();
        // Default DacDeployOptions are kept when the callback is null or returns null.
        var tempOptions = configureOptions?.Invoke();
        options = tempOptions ?? options;

        try {
            using var package = DacPackage.Load(pathToDacPac, DacSchemaModelStorageType.Memory);

            var deployService = new DacServices(connectionString);

            deployService.Message += (sender, dacMsgEvent) =>
            {
                if (!string.IsNullOrEmpty(dacMsgEvent.Message.Message)) {
                    listOfStrings.Add(dacMsgEvent.Message.Message);
                }
            };

            // The true argument allows an existing database with the target name to be upgraded.
            deployService.Deploy(package, targetDatabaseName, true, options);

            listOfStrings.Add("Successfully published database.");
        } catch (Exception ex) {
            // Any failure, including a missing or unreadable dacpac, is reported in the returned
            // text rather than thrown.
            listOfStrings.Add($"Error : {ex.ToString()}");
        }

        var sb = new StringBuilder();
        foreach (var item in listOfStrings) {
            sb.AppendLine(item);
        }

        return sb.ToString();
    }

}
