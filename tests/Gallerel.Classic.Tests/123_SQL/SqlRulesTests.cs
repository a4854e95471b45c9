/*
 * Calls the SQL agent's rating helpers directly on values made in the test, and also checks the
 * settings upgrade. Each test builds a fresh connection with common thresholds for jobs, backups
 * and sizes and adds specific entries. It then checks, through the status, category and
 * application of the result, which thresholds a rating used. No server is needed, since the read
 * values and the current time are passed in.
 */
using System;
using System.Collections.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.SQL;
using Gallerel.MonitoringAgent.SQL.Helpers;
using Gallerel.MonitoringAgent.SQL.Models.Settings;

namespace Gallerel.Classic.Tests.SQL
{
    /// <summary>
    /// The rules the SQL agent rates what it read from a SQL Server with (none runs here, so the
    /// read values are made here), and its settings upgrade.
    /// </summary>
    public class SqlRulesTests
    {
        /// <summary>
        /// Common thresholds are one and two days for jobs and backups, and 100 and 200 MB for data
        /// with 50 MB as the log error.
        /// </summary>
        private static Connection Connection() => new Connection
        {
            Name = "SQL Server",
            ApplicationId = 1,
            Job = new Job { ApplicationId = 1, WarningTimeSpan = "1.00:00:00", ErrorTimeSpan = "2.00:00:00" },
            Backup = new Backup { ApplicationId = 1, WarningTimeSpan = "1.00:00:00", ErrorTimeSpan = "2.00:00:00" },
            SizeCheck = new SizeCheck { ApplicationId = 1, WarningSizeMB = 100, ErrorSizeMB = 200, TransactionLogWarningSizeMB = 0, TransactionLogErrorSizeMB = 50 },
            SSIS = SSIS.Default
        };

        [Fact]
        public void JobsAreRatedByExpectedStateAllowedFailsAndLastRun()
        {
            // One now is passed into every rating, so each last-run time is an exact offset from
            // it.
            var now = DateTime.Now;
            var connection = Connection();
            connection.Job.SpecificJobs.AddRange(new[]
            {
                new SpecificJob { JobName = "Retried", ApplicationId = 2, NumberOfAllowedFails = 2, ExpectedState = true, WarningTimeSpan = "1.00:00:00", ErrorTimeSpan = "2.00:00:00" },
                new SpecificJob { JobName = "Off", ApplicationId = 2, ExpectedState = false }
            });
            // A local function with the connection, now and an empty second text fixed; enabled,
            // status, last run and fail count vary.
            Resource Job(string name, bool enabled, int status, DateTime lastRun, int fails = 0) => SqlSourceHelper.EvaluateJob(connection, name, "", enabled, status, lastRun, fails, now);

            // A disabled job with no entry of its own is a warning.
            Assert.Equal((ResourceStatusCode.Warning, "SQL Job is disabled"), (Job("Disabled", false, 1, now).StatusCode, Job("Disabled", false, 1, now).LogText));
            // With no entry, a single fail is already an error.
            Assert.Equal(ResourceStatusCode.Error, Job("Failed", true, 0, now, 1).StatusCode);
            // Retried allows two fails, so two give OK and three an error; the result carries
            // category 6 and the entry's application 2 instead of the connection's 1.
            Assert.Equal((ResourceStatusCode.OK, 6, 2), (Job("Retried", true, 0, now, 2).StatusCode, Job("Retried", true, 0, now, 2).CategoryId, Job("Retried", true, 0, now, 2).ApplicationId));
            Assert.Equal(ResourceStatusCode.Error, Job("Retried", true, 0, now, 3).StatusCode);
            // Off expects the job to be disabled, so disabled is OK and enabled is an error.
            Assert.Equal((ResourceStatusCode.OK, 6), (Job("Off", false, 1, now).StatusCode, Job("Off", false, 1, now).CategoryId));
            Assert.Equal(ResourceStatusCode.Error, Job("Off", true, 1, now).StatusCode);
            // A last run 30 hours ago is past the one-day warning but short of the two-day error;
            // three days is past both.
            Assert.Equal(ResourceStatusCode.Warning, Job("Late", true, 1, now.AddHours(-30)).StatusCode);
            Assert.Equal(ResourceStatusCode.Error, Job("Later", true, 1, now.AddDays(-3)).StatusCode);
        }

        [Fact]
        public void BackupsAndSizesAreRatedByTheirSpecificOrCommonThresholds()
        {
            var now = DateTime.Now;
            var connection = Connection();
            connection.Backup.SpecificBackups.Add(new SpecificBackup { DatabaseName = "orders", ApplicationId = 2, WarningTimeSpan = "01:00:00", ErrorTimeSpan = "02:00:00" });
            connection.SizeCheck.SpecificSizeChecks.Add(new SpecificSizeCheck { DatabaseName = "orders", ApplicationId = 2, WarningSizeMB = 1000, ErrorSizeMB = 2000 });

            // sales has no entry, so a backup three hours old is within the one-day warning; the
            // two-hour error of the orders entry makes the same age an error, with category 5.
            Assert.Equal(ResourceStatusCode.OK, SqlSourceHelper.EvaluateBackup(connection, "sales", now, now.AddHours(-3), now).StatusCode);
            Assert.Equal((ResourceStatusCode.Error, 5), (SqlSourceHelper.EvaluateBackup(connection, "orders", now, now.AddHours(-3), now).StatusCode, SqlSourceHelper.EvaluateBackup(connection, "orders", now, now.AddHours(-3), now).CategoryId));
            // A database never backed up counts from its creation.
            Assert.Equal(ResourceStatusCode.Warning, SqlSourceHelper.EvaluateBackup(connection, "sales", now.AddHours(-30), null, now).StatusCode);

            Assert.Equal(ResourceStatusCode.Warning, SqlSourceHelper.EvaluateSize(connection, "sales", 150, 20).StatusCode);
            Assert.Equal(ResourceStatusCode.Error, SqlSourceHelper.EvaluateSize(connection, "sales", 10, 60).StatusCode);
            // The orders entry's 1000 and 2000 MB make 500 MB OK, with category 7.
            Assert.Equal((ResourceStatusCode.OK, 7), (SqlSourceHelper.EvaluateSize(connection, "orders", 500, 0).StatusCode, SqlSourceHelper.EvaluateSize(connection, "orders", 500, 0).CategoryId));
        }

        [Fact]
        public void SsisProjectFailuresCountOnlyAfterTheLastClear()
        {
            var now = DateTimeOffset.Now;
            var connection = Connection();
            connection.SSIS.SSISProjects.Add(new SSISProject { FolderName = "Loads", ProjectName = "Orders", Enabled = true, ApplicationId = 2, ClearDateTime = now.AddHours(-1).ToString("O") });
            connection.SSIS.SSISProjects.Add(new SSISProject { FolderName = "Loads", ProjectName = "Off", Enabled = false });

            // A failure two hours ago lies before the clear an hour ago and doesn't count; one
            // five minutes ago does.
            Assert.Equal(ResourceStatusCode.OK, SqlSourceHelper.EvaluateSSISProject(connection, "Loads", "Orders", now.AddHours(-2), now, now).StatusCode);
            Assert.Equal(ResourceStatusCode.Error, SqlSourceHelper.EvaluateSSISProject(connection, "Loads", "Orders", now.AddMinutes(-5), now, now).StatusCode);
            // A project with no entry counts its failure even at five days old.
            Assert.Equal(ResourceStatusCode.Error, SqlSourceHelper.EvaluateSSISProject(connection, "Loads", "Other", now.AddDays(-5), now, now).StatusCode);
            // A disabled project yields no resource at all.
            Assert.Null(SqlSourceHelper.EvaluateSSISProject(connection, "Loads", "Off", now, null, now));
        }

        [Fact]
        public void SettingsFromVersion1_1AreUpgradedWithEverythingSwitchedOn()
        {
            var connection = Connection();
            connection.SqlStatements.Add(new SqlStatement { DisplayName = "Sessions" });
            var settings = new SettingsModel { Version = "1.1", Connections = new List<Connection> { connection }, AzureSqlDatabases = new List<AzureSqlDatabase> { new AzureSqlDatabase() } };

            // RefreshToLatestVersion returns the upgraded settings, and the assertions below read
            // the connection object that was passed in.
            settings = ServiceApi.RefreshToLatestVersion(settings);

            Assert.Equal("1.6", settings.Version);
            Assert.True(connection.Enabled && settings.AzureSqlDatabases[0].Enabled && connection.SqlStatements[0].Enabled);
            Assert.NotNull(connection.SSIS.SSISProjects);
            // A 1.1 file gets an empty PostgreSqlDatabases list, not null.
            Assert.Empty(settings.PostgreSqlDatabases);
        }
    }
}
