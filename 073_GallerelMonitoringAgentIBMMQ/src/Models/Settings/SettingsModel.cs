/*
 * Holds the agent's settings and validates them without throwing. IsValidConfiguration starts a
 * fresh error list and checks queue-manager names, specific-queue names and exclude filters for
 * case-insensitive duplicates. It runs EvaluateQuota on each manager and each of its specific
 * queues, and checks SSL fields and key repository paths. It returns true only when nothing was
 * added. A null QueueManagers list counts as valid.
 */
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Gallerel.MonitoringAgent.IBMMQ.Models.Settings
{
    public class SettingsModel
    {
        public string Environment { get; set; }

        /// <summary>
        /// If setting DEBUG as been set to ON
        /// </summary>
        public bool Debug { get; set; }

        /// <summary>
        /// Schema version string, which Core.RefreshToLatestVersion reads and rewrites step by step
        /// up to 1.6.
        /// </summary>
        public string Version { get; set; }

        public string CultureInfo { get; set; }

        /// <summary>
        /// Lets you configure what you want to monitor
        /// </summary>
        public List<QueueManager> QueueManagers { get; set; }

        /// <summary>
        /// Verifies if Settings file as IsValid Configuration
        /// </summary>
        /// <param name="errors"></param>
        /// <returns></returns>
        public bool IsValidConfiguration(out List<Error> errors)
        {
            errors = new List<Error>();

            if (this.QueueManagers != null)
            {
                // Null or empty names are skipped and names are lowered before grouping, so 'Main'
                // and 'main' count as duplicates while two unnamed managers do not.
                if (this.QueueManagers
                    .Where(t => !String.IsNullOrEmpty(t.Name))
                    .GroupBy(x => x.Name.ToLower())
                    .Any(g => g.Count() > 1))
                {
                    errors.Add(new Error { Code = "MQ-001", Title = "Duplicate error", Message = "Duplicates of QueueManagers (Name) are not allowed. Make sure to set unique names" });
                }

                foreach (var queueManagerSetting in this.QueueManagers)
                {
                    if (queueManagerSetting.SpecificQueues.Where(t => !String.IsNullOrEmpty(t.Name))
                        .GroupBy(x => x.Name.ToLower())
                        .Any(g => g.Count() > 1))
                    {
                        // Added once for each manager that has duplicates, so several managers can
                        // each add an MQ-002.
                        errors.Add(new Error { Code = "MQ-002", Title = "Duplicate error", Message = "Duplicates of specific queues (Name) are not allowed. Make sure to set unique names" });
                    }

                    // Evaluate quota
                    EvaluateQuota(queueManagerSetting.Name, queueManagerSetting, errors);

                    foreach (var specificQueue in queueManagerSetting.SpecificQueues)
                    {
                        // Evaluate quota
                        EvaluateQuota(specificQueue.Name, specificQueue, errors);
                    }

                    // The duplicate test does not depend on the current filter. The break stops
                    // after the first hit, so a manager adds at most one MQ-003, and a manager
                    // with no filters is never tested.
                    foreach (var filterConfig in queueManagerSetting.ExcludeFilters)
                    {
                        if (queueManagerSetting.ExcludeFilters.Where(t => !String.IsNullOrEmpty(t.Filter))
                        .GroupBy(x => x.Filter.ToLower())
                        .Any(g => g.Count() > 1))
                        {
                            errors.Add(new Error { Code = "MQ-003", Title = "Duplicate error", Message = "Duplicates of the exclusion filters (Filter expression) are not allowed. Make sure to enter a unique configurations" });
                            break;
                        }
                    }

                    if (queueManagerSetting.UseSSL)
                    {
                        if (String.IsNullOrWhiteSpace(queueManagerSetting.SSLCipherSpec))
                        {
                            errors.Add(new Error { Code = "MQ-SSL-001", Title = "SSL error", Message = "SSLCipherSpec is required for configuration: '" + queueManagerSetting.Name });
                        }

                        if (String.IsNullOrWhiteSpace(queueManagerSetting.SSLKeyRepository))
                        {
                            errors.Add(new Error { Code = "MQ-SSL-002", Title = "SSL error", Message = "SSL Key Repository Path is required for configuration: '" + queueManagerSetting.Name });
                        }

                        if (!String.IsNullOrWhiteSpace(queueManagerSetting.SSLKeyRepository))
                        {
                            var path = Path.GetDirectoryName(queueManagerSetting.SSLKeyRepository);

                            // A path passes if either its directory or the file exists. For a bare
                            // name like 'key.kdb' the directory is empty, so only File.Exists
                            // against the working directory decides.
                            if (!Directory.Exists(path) && !File.Exists(queueManagerSetting.SSLKeyRepository))
                            {
                                errors.Add(new Error { Code = "MQ-SSL-003", Title = "SSL error", Message = $"File '{queueManagerSetting.SSLKeyRepository}' does not exist and/or is not accessible for configuration '{queueManagerSetting.Name}'. Please review the path and access rights" });
                            }
                        }
                    }
                }
            }

            return errors.Count == 0;
        }

        private void EvaluateQuota(string name, QuotaTimeLimit limit,List<Error> errors)
        {
            // Only limits whose EvaluationType is one of the two declared values are checked. An
            // undeclared numeric value skips all three tests.
            if (limit.EvaluationType == EvaluationType.ComesFirst || limit.EvaluationType == EvaluationType.Percent)
            {

                // The three tests are independent, so one limit can add several errors.
                // WarningQuota 150 with ErrorQuota -5 fails the error range, the warning range and
                // the ordering test, giving three errors.
                if (limit.ErrorQuota > 100 || limit.ErrorQuota < 0)
                {
                    errors.Add(new Error { Code = "-1", Title = $"Error quota setting exceeded for {name}", Message = $"Value when set must be between 0-100, current value='{limit.ErrorQuota}'" });
                }

                if (limit.WarningQuota > 100 || limit.WarningQuota < 0)
                {
                    errors.Add(new Error { Code = "-1", Title = $"Warning quota setting exceeded for {name}", Message = $"Value when set must be between 0-100, current value='{limit.WarningQuota}'" });
                }

                // Equal values pass. Warning 80 with error 50 adds this error, while 50 and 50 do
                // not.
                if (limit.ErrorQuota < limit.WarningQuota)
                {
                    errors.Add(new Error { Code = "-1", Title = $"Warning quota setting exceeded Error Quota for {name}", Message = $"Warning quota value is not allowed to be be larger than Error quota value, current Warning value='{limit.WarningQuota}', Error Value='{limit.ErrorQuota}'" });
                }
            }
        }
    }
}
