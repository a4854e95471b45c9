using System;
using System.Linq;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.Database.Helpers;
using Gallerel.MonitoringAgent.Database.Models;
using Gallerel.MonitoringAgent.Database.Models.Settings.SqlServer;
using Gallerel.MonitoringAgent.Database.Models.SQLServer;

namespace Gallerel.Classic.Tests.Database
{
    /// <summary>
    /// The rules the SQL Server worker rates what it read with (no SQL Server runs here, so the
    /// read state is made here).
    /// </summary>
    public class SqlServerRulesTests
    {
        private static readonly Application Application = new Application { ApplicationId = 1, Name = "SQL Server" };

        [Fact]
        public void JobsAreRatedByExpectedStateAllowedFailsLastClearAndLastRun()
        {
            var now = DateTime.Now;
            JobState Job(string name, bool enabled, JobStatus status, DateTime lastRun, int consecutiveFails = 0) => new JobState
            {
                Name = name, Enabled = enabled, LastRunStatus = status, LastRunTime = lastRun, LastRunDuration = 10,
                ConsecutiveFails = new JobConsecutiveFails { ConsecutiveFails = consecutiveFails }
            };
            SqlServerSpecificJob Specific(string name, bool expected = true, int allowedFails = 0, DateTime? cleared = null) => new SqlServerSpecificJob
            {
                JobName = name, ExpectedState = expected, NumberOfAllowedFails = allowedFails, LastClearDateTimeUTC = cleared,
                WarningTimeSpan = "1.00:00:00", ErrorTimeSpan = "2.00:00:00", DurationWarning = -1, DurationError = -1
            };
            var settings = new SqlServerSettings
            {
                Name = "SQL Server",
                Job = new SqlServerJob { Enabled = true, WarningTimeSpan = "1.00:00:00", ErrorTimeSpan = "2.00:00:00", DurationWarning = -1, DurationError = -1 }
            };
            settings.Job.SpecificJobs.AddRange(new[]
            {
                Specific("Retried", allowedFails: 2), Specific("Failing", allowedFails: 2), Specific("Cleared", cleared: DateTime.UtcNow), Specific("Unexpected", expected: false)
            });
            var state = new SqlServerState { IsConnectionAvailable = true };
            state.Jobs.AddRange(new[]
            {
                Job("Disabled", false, JobStatus.Succeeded, now),
                Job("Retried", true, JobStatus.Failed, now, 2),
                Job("Failing", true, JobStatus.Failed, now, 3),
                Job("Cleared", true, JobStatus.Failed, now.AddHours(-1)),
                Job("Unexpected", true, JobStatus.Succeeded, now),
                Job("Late", true, JobStatus.Succeeded, now.AddDays(-3))
            });

            var jobs = new SqlSourceHelper(new ExtendedServiceSettings()).EvaluateJobs(state, settings, Application).Resources.ToDictionary(r => r.Name);

            Assert.Equal((ResourceStatusCode.Warning, "SQL Job is disabled"), (jobs["Disabled"].StatusCode, jobs["Disabled"].LogText));
            Assert.Equal(ResourceStatusCode.OK, jobs["Retried"].StatusCode);
            Assert.Equal(ResourceStatusCode.Error, jobs["Failing"].StatusCode);
            Assert.Contains("threshold of 2 attempts", jobs["Failing"].LogText);
            Assert.Equal(ResourceStatusCode.OK, jobs["Cleared"].StatusCode);
            Assert.StartsWith("The previous run failed, but the system suppressed", jobs["Cleared"].LogText);
            Assert.Equal((ResourceStatusCode.Error, "SQL Job is not in the expected state (Disabled)"), (jobs["Unexpected"].StatusCode, jobs["Unexpected"].LogText));
            Assert.Equal(ResourceStatusCode.Error, jobs["Late"].StatusCode);
            Assert.StartsWith("SQL Job has NOT run within the expected time frame, Error threshold", jobs["Late"].LogText);
        }

        [Fact]
        public void BackupsAreRatedByTheirAgeOrTheAgeOfADatabaseNeverBackedUp()
        {
            var now = DateTime.Now;
            var settings = new SqlServerSettings
            {
                Name = "SQL Server",
                Backup = new SqlServerBackup { Enabled = true, WarningTimeSpan = "1.00:00:00", ErrorTimeSpan = "2.00:00:00" }
            };
            settings.Backup.SpecificBackups.Add(new SqlServerSpecificBackup { DatabaseName = "Archive", WarningTimeSpan = "4.00:00:00", ErrorTimeSpan = "5.00:00:00" });
            var state = new SqlServerState { IsConnectionAvailable = true };
            state.Backups.AddRange(new[]
            {
                new BackupState { Name = "Orders", Created = now.AddDays(-30), LastBackupDateTime = now.AddHours(-1) },
                new BackupState { Name = "Stock", Created = now.AddDays(-30), LastBackupDateTime = now.AddHours(-30) },
                new BackupState { Name = "Archive", Created = now.AddDays(-30), LastBackupDateTime = now.AddDays(-3) },
                new BackupState { Name = "Never", Created = now.AddDays(-3) },
                new BackupState { Name = "New", Created = now.AddHours(-1) }
            });

            var backups = new SqlSourceHelper(new ExtendedServiceSettings()).EvaluateBackups(state, settings, Application).Resources.ToDictionary(r => r.Name);

            Assert.Equal(ResourceStatusCode.OK, backups["Orders"].StatusCode);
            Assert.Equal(ResourceStatusCode.Warning, backups["Stock"].StatusCode);
            Assert.Equal(ResourceStatusCode.OK, backups["Archive"].StatusCode);
            Assert.Equal(ResourceStatusCode.Error, backups["Never"].StatusCode);
            Assert.StartsWith("A backup has never been taken", backups["Never"].LogText);
            Assert.Equal(ResourceStatusCode.OK, backups["New"].StatusCode);
            Assert.StartsWith("Waiting for the first backup", backups["New"].LogText);
        }
    }
}
