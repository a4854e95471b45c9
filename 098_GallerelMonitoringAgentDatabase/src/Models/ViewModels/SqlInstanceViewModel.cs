/*
 * Collects a SQL Server instance's properties, configuration, security and database settings for a
 * view. Most boolean settings are paired with a string property that calls the shared
 * CheckedBase.Checked helper, which gives "checked" for true and an empty string for false,
 * matching the HTML checked attribute. The instance view model builds its three nested setting
 * objects in its constructor. Configuration also maps a numeric default language id to a language
 * name through a fixed table built on each read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.MonitoringAgent.Database.Models.ViewModels
{
    public class SqlnstanceViewModel : CheckedBase
    {
        /// <summary>
        /// Creating the nested objects here means a freshly built instance can be read through
        /// Configuration, Security and DatabaseSettings without null checks; the public setters can
        /// still replace them, including with null.
        /// </summary>
        public SqlnstanceViewModel()
        {
            this.Configuration = new Configuration();
            this.Security = new Security();
            this.DatabaseSettings = new DatabaseSettings();
        }

        public string ServerName { get; set; }

        public string Product { get; set; }

        public string OperatingSystem { get; set; }

        public string Platform { get; set; }

        public string Version { get; set; }

        public string ProductLevel { get; set; }

        public string Language { get; set; }

        public string Memory { get; set; }

        public int Processors { get; set; }

        public string RootDirectory { get; set; }

        public string ServerCollation { get; set; }

        public bool IsClustered { get; set; }

        public bool IsHADREnabled { get; set; }

        public bool IsXTPSupported { get; set; }

        /// <summary>
        /// Returns "checked" when IsClustered is true, otherwise an empty string; the two
        /// properties below follow the same pattern for their own flags.
        /// </summary>
        public string IsClusteredChecked
        {
            get
            {
                return Checked(this.IsClustered);
            }
        }

        public string IsHADREnabledChecked
        {
            get
            {
                return Checked(this.IsHADREnabled);
            }
        }

        public string IsXTPSupportedChecked
        {
            get
            {
                return Checked(this.IsXTPSupported);
            }
        }

        public Configuration Configuration { get; set; }

        public Security Security { get; set; }

        public DatabaseSettings DatabaseSettings { get; set; }
    }

    /// <summary>
    /// Database default settings; each bool that has a Checked twin is rendered through
    /// CheckedBase.Checked.
    /// </summary>
    public class DatabaseSettings: CheckedBase
    {
        public int FillFactor { get; set; }

        public int RecoveryInterval { get; set; }

        public string DataFolder { get; set; }

        public string LogFolder { get; set; }

        public string BackupFolder { get; set; }

        public bool CompressBackup { get; set; }

        public string CompressBackupChecked
        {
            get
            {
                return Checked(this.CompressBackup);
            }
        }

        public bool WaitIndefinitely { get; set; }

        public string WaitIndefinitelyChecked
        {
            get
            {
                return Checked(this.WaitIndefinitely);
            }
        }

        public bool TryOnce { get; set; }

        public string TryOnceChecked
        {
            get
            {
                return Checked(this.TryOnce);
            }
        }

        /// <summary>
        /// TryForMinutes is a separate number; TryForChecked reflects only the TryFor flag, not
        /// whether the minutes value is positive.
        /// </summary>
        public int TryForMinutes { get; set; }

        public bool TryFor { get; set; }

        public string TryForChecked
        {
            get
            {
                return Checked(this.TryFor);
            }
        }

        public int MediaRetention { get; set; }
    }

    /// <summary>
    /// Security settings; the four LoginAudit flags are independent bools, so nothing in this class
    /// keeps exactly one of them true.
    /// </summary>
    public class Security: CheckedBase
    {
        public bool LoginAuditNone { get; set; }

        public string LoginAuditNoneChecked
        {
            get
            {
                return Checked(this.LoginAuditNone);
            }
        }

        public bool LoginAuditFailedLoginsOnly { get; set; }

        public string LoginAuditFailedLoginsOnlyChecked
        {
            get
            {
                return Checked(this.LoginAuditFailedLoginsOnly);
            }
        }

        public bool LoginAuditSuccessfulLoginsOnly { get; set; }

        public string LoginAuditSuccessfulLoginsOnlyChecked
        {
            get
            {
                return Checked(this.LoginAuditSuccessfulLoginsOnly);
            }
        }

        public bool LoginAuditBothFailedAndSuccessfulLogins { get; set; }

        public string LoginAuditBothFailedAndSuccessfulLoginsChecked
        {
            get
            {
                return Checked(this.LoginAuditBothFailedAndSuccessfulLogins);
            }
        }

        public bool CommonCriteriaComplianceEnabled { get; set; }

        public string CommonCriteriaComplianceEnabledChecked
        {
            get
            {
                return Checked(this.CommonCriteriaComplianceEnabled);
            }
        }

        public bool C2AuditMode { get; set; }

        public string C2AuditModeChecked
        {
            get
            {
                return Checked(this.C2AuditMode);
            }
        }

        public bool CrossDbOwnershipChaining { get; set; }

        public string CrossDbOwnershipChainingChecked
        {
            get
            {
                return Checked(this.CrossDbOwnershipChaining);
            }
        }

        public string ProxyWindowsAccount { get; set; }

        public bool IsProxyEnabled { get; set; }

        public string IsProxyEnabledChecked
        {
            get
            {
                return Checked(this.IsProxyEnabled);
            }
        }

        public bool IsWindowsAuthenticationModeOnly { get; set; }

        public string IsWindowsAuthenticationModeOnlyChecked
        {
            get
            {
                return Checked(this.IsWindowsAuthenticationModeOnly);
            }
        }

        /// <summary>
        /// Has no backing flag of its own: it is the negation of IsWindowsAuthenticationModeOnly,
        /// so exactly one of the two authentication-mode strings is "checked" at any time.
        /// </summary>
        public string IsSQLAndWindowsAuthenticationModeChecked
        {
            get
            {

                return Checked(!this.IsWindowsAuthenticationModeOnly);
            }
        }
    }

    /// <summary>
    /// Base class that lends its Checked helper to the view models above; it holds no state.
    /// </summary>
    public class CheckedBase
    {
        /// <summary>
        /// Maps true to the literal "checked" and false to an empty string, never null.
        /// </summary>
        public string Checked(bool enabled)
        {
            if (!enabled) return "";
            else return ("checked");
        }
    }

    /// <summary>
    /// Plain instance configuration values; only DefaultLanguage is derived, and this class does
    /// not inherit CheckedBase, so none of its bools have Checked twins.
    /// </summary>
    public class Configuration
    {
        public int MinServerMemoryMB { get; set; }

        public int MaxServerMemoryMB { get; set; }

        public int IndexCreationKB { get; set; }

        public int IndexMemoryPerQueryKB { get; set; }

        public int CostThresholdForParallelism { get; set; }

        public int Locks { get; set; }

        public int MaxDegreeOfParallelism { get; set; }

        public int QueryWaits { get; set; }

        public int NetworkPacketSizeB { get; set; }

        public int RemoteLoginTimeoutS { get; set; }

        public bool AllowTriggersToFireOthers { get; set; }

        public int BlockedProcessThresholdS { get; set; }

        public int CursorThreshold { get; set; }

        public int DefaultFullTextLanguage { get; set; }

        public int DefaultLanguageId { get; set; }

        /// <summary>
        /// Looks up DefaultLanguageId in a table rebuilt on every read, where each language name's
        /// number is its position in the list.
        /// </summary>
        public string DefaultLanguage
        {
            get
            {
                // The counter starts at 0 and each i++ in the initializer hands out the current
                // value and then increments, so English is 0, German 1, French 2, and Bokmål, the
                // 34th entry, is 33.
                int i = 0;

                var values = new Dictionary<string, int>
                {
                    { "English", i++ },{ "German", i++ },{ "French", i++ },
                    { "Japanese", i++ },
                    {"Danish", i++},{"Spanish", i++},{"Italian", i++},
                    {"Dutch", i++ },{"Norwegian", i++ },
                    {"Portuguese", i++ },{"Finnish", i++},{"Swedish", i++},{"Czech", i++},
                    {"Hungarian", i++},{"Polish", i++},{"Romanian", i++},{"Croatian", i++},{"Slovak", i++},{"Slovenian", i++},
                    {"Greek", i++},{"Bulgarian", i++},{"Russian", i++},{"Turkish", i++},{"British English", i++},
                    {"Estonian", i++},{"Latvian", i++},{"Lithuanian", i++},{"Brazilian", i++},{"Traditional Chinese", i++},{"Korean", i++},{"Simplified Chinese", i++},{"Arabic", i++},{"Thai", i++},{"Bokmål", i++}
                };

                // Searches by value, not key; for an id outside 0 to 33, FirstOrDefault returns a
                // default KeyValuePair whose Key is null, so the property yields null rather than
                // throwing.
                return values.Where(l => l.Value == this.DefaultLanguageId).FirstOrDefault().Key;
            }
        }

        public int MaxTextReplSizeB { get; set; }

        public bool OptimizeForAdHocWorkloads { get; set; }

        public bool ScanForStartupProcs { get; set; }

        public int TwoDigitYearCutoff { get; set; }

        public string FilestreamAccessLevel { get; set; }

        public string FilestreamShareName { get; set; }

        public bool ContainedDatabaseAuthentication { get; set; }
    }
}
