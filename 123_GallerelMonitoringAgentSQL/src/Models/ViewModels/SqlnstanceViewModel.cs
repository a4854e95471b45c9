/*
 * View models for showing a SQL Server instance's properties and settings, and for SSIS execution
 * details. SqlnstanceViewModel groups server facts with nested Configuration, Security and
 * DatabaseSettings objects. Classes deriving from CheckedBase pair each bool with a string
 * property that yields "checked" or empty, so a view can write it straight into a checkbox.
 * SSISOverviewViewModel and SSISMessageViewModel turn numeric result and message-type codes into
 * icon class strings and text.
 */
using System;
using System.Linq;
using Gallerel.MonitoringAgent.SQL.Models.SSISDB;

namespace Gallerel.MonitoringAgent.SQL.Models.ViewModels
{
    /// <summary>
    /// SQL Instance model that returns configuration values like collation, exesclusively for SSIS integration
    /// </summary>
    public class SqlnstanceViewModel : CheckedBase
    {
        /// <summary>
        /// Creates the three nested settings objects up front so a view can read members such as
        /// Configuration.Locks without null checks; assigning null through the setters later would
        /// bring the null back.
        /// </summary>
        public SqlnstanceViewModel()
        {
            Configuration = new Configuration();
            Security = new Security();
            DatabaseSettings = new DatabaseSettings();
        }

        public string ServerName { get; set; }
        public string Product { get; set; }
        public string OperatingSystem { get; set; }
        public string Platform { get; set; }
        public string Version { get; set; }
        public string ProductLevel { get; set; }
        public string Language { get; set; }
        public string Memory { get; set; }
        /// <summary>
        /// Processors is a count held as an int, while Memory is kept as display text.
        /// </summary>
        public int Processors { get; set; }
        public string RootDirectory { get; set; }

        public string ServerCollation { get; set; }

        /// <summary>
        /// These three flags feed the matching Checked strings below, which are recomputed on every
        /// read rather than stored.
        /// </summary>
        public bool IsClustered { get; set; }
        public bool IsHADREnabled { get; set; }
        public bool IsXTPSupported { get; set; }

        /// <summary>
        /// Each yields "checked" when its flag is true and an empty string otherwise; IsClustered
        /// true gives IsClusteredChecked "checked".
        /// </summary>
        public string IsClusteredChecked { get { return Checked(IsClustered); } }
        public string IsHADREnabledChecked { get { return Checked(IsHADREnabled); } }
        public string IsXTPSupportedChecked { get { return Checked(IsXTPSupported); } }

        public Configuration Configuration { get; set; }
        public Security Security { get; set; }
        public DatabaseSettings DatabaseSettings { get; set; }
    }

    /// <summary>
    /// Database default settings; each bool option has a Checked string from CheckedBase for
    /// checkbox rendering.
    /// </summary>
    public class DatabaseSettings : CheckedBase
    {
        public int FillFactor { get; set; }
        public int RecoveryInterval { get; set; }
        public string DataFolder { get; set; }
        public string LogFolder { get; set; }
        public string BackupFolder { get; set; }
        public bool CompressBackup { get; set; }
        public string CompressBackupChecked { get { return Checked(CompressBackup); } }

        /// <summary>
        /// WaitIndefinitely, TryOnce and TryFor are separate bools; nothing here keeps them
        /// exclusive, so more than one of their Checked strings can be "checked" at once.
        /// </summary>
        public bool WaitIndefinitely { get; set; }
        public string WaitIndefinitelyChecked { get { return Checked(WaitIndefinitely); } }
        public bool TryOnce { get; set; }
        public string TryOnceChecked { get { return Checked(TryOnce); } }
        /// <summary>
        /// TryForMinutes is stored independently of the TryFor flag and keeps its value whether or
        /// not TryFor is set.
        /// </summary>
        public int TryForMinutes { get; set; }
        public bool TryFor { get; set; }
        public string TryForChecked { get { return Checked(TryFor); } }
        public int MediaRetention { get; set; }
    }

    /// <summary>
    /// Server security options; each bool has a matching Checked string for checkbox or radio
    /// rendering.
    /// </summary>
    public class Security : CheckedBase
    {
        /// <summary>
        /// The four login audit flags are independent properties, so any combination of them can be
        /// true at once.
        /// </summary>
        public bool LoginAuditNone { get; set; }
        public string LoginAuditNoneChecked { get { return Checked(LoginAuditNone); } }
        public bool LoginAuditFailedLoginsOnly { get; set; }
        public string LoginAuditFailedLoginsOnlyChecked { get { return Checked(LoginAuditFailedLoginsOnly); } }
        public bool LoginAuditSuccessfulLoginsOnly { get; set; }
        public string LoginAuditSuccessfulLoginsOnlyChecked { get { return Checked(LoginAuditSuccessfulLoginsOnly); } }
        public bool LoginAuditBothFailedAndSuccessfulLogins { get; set; }
        public string LoginAuditBothFailedAndSuccessfulLoginsChecked { get { return Checked(LoginAuditBothFailedAndSuccessfulLogins); } }
        public bool CommonCriteriaComplianceEnabled { get; set; }
        public string CommonCriteriaComplianceEnabledChecked { get { return Checked(CommonCriteriaComplianceEnabled); } }

        public bool C2AuditMode { get; set; }
        public string C2AuditModeChecked { get { return Checked(C2AuditMode); } }

        public bool CrossDbOwnershipChaining { get; set; }
        public string CrossDbOwnershipChainingChecked { get { return Checked(CrossDbOwnershipChaining); } }
        public string ProxyWindowsAccount { get; set; }
        public bool IsProxyEnabled { get; set; }
        public string IsProxyEnabledChecked { get { return Checked(IsProxyEnabled); } }


        public bool IsWindowsAuthenticationModeOnly { get; set; }
        public string IsWindowsAuthenticationModeOnlyChecked { get { return Checked(IsWindowsAuthenticationModeOnly); } }

        /// <summary>
        /// Derived from the negation of IsWindowsAuthenticationModeOnly, so exactly one of the two
        /// authentication-mode strings is "checked": with Windows-only false,
        /// IsWindowsAuthenticationModeOnlyChecked is empty and this one is "checked".
        /// </summary>
        public string IsSQLAndWindowsAuthenticationModeChecked { get { return Checked(!IsWindowsAuthenticationModeOnly); } }
    }

    /// <summary>
    /// Base for view models that need checkbox attribute text; the subclasses' Checked-suffixed
    /// getters all route through this one method.
    /// </summary>
    public class CheckedBase
    {
        /// <summary>
        /// Returns the literal "checked" for true and an empty string for false, never null.
        /// </summary>
        public string Checked(bool enabled)
        {
            return enabled ? "checked" : "";
        }
    }

    /// <summary>
    /// Sql Server configuration model that maps to sys.configuration table
    /// </summary>
    public class Configuration
    {
        /// <summary>
        /// Configuration does not derive from CheckedBase, so its bools such as
        /// AllowTriggersToFireOthers have no checkbox strings.
        /// </summary>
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


        /// <summary>
        /// DefaultLanguageId is the value DefaultLanguage looks up; DefaultFullTextLanguage is not
        /// passed through that lookup.
        /// </summary>
        public int DefaultLanguageId { get; set; }

        /// <summary>
        /// Maps the default language id to its language name
        /// </summary>
        public string DefaultLanguage
        {
            // Rebuilds the lookup table on every read, then returns the name stored against
            // DefaultLanguageId.
            get
            {
                // Each entry post-increments i, so values run 0, 1, 2 and so on in listing order:
                // English 0, German 1, French 2, up to Bokmål 33 across the 34 entries.
                int i = 0;
                var dict = new System.Collections.Generic.Dictionary<string, int>()
                {
                    { "English", i++ },
                    { "German",i++ },
                    { "French", i++},
                    { "Japanese", i++},
                    { "Danish", i++},
                    { "Spanish", i++},
                    { "Italian", i++ },
                    { "Dutch" ,i++},
                    { "Norwegian", i++},
                    { "Portuguese", i++},
                    { "Finnish", i++},
                    { "Swedish", i++},
                    { "Czech", i++},
                    { "Hungarian", i++},
                    { "Polish", i++},
                    { "Romanian", i++},
                    { "Croatian", i++},
                    { "Slovak", i++},
                    { "Slovenian", i++},
                    { "Greek", i++},
                    { "Bulgarian", i++},
                    { "Russian", i++},
                    { "Turkish", i++},
                    { "British English", i++},
                    { "Estonian", i++},
                    { "Latvian", i++},
                    { "Lithuanian", i++},
                    { "Brazilian", i++},
                    { "Traditional Chinese", i++ },
                    { "Korean", i++},
                    { "Simplified Chinese", i++ },
                    { "Arabic", i++ },
                    { "Thai", i++ },
                    { "Bokmål", i++ }
                };

                // With no matching value, FirstOrDefault returns a default pair whose Key is null,
                // so an id outside 0 to 33, such as 40 or -1, makes DefaultLanguage return null.
                var language = dict.Where(l => l.Value == DefaultLanguageId).FirstOrDefault();

                return language.Key;
            }
        }

        public int MaxTextReplSizeB { get; set; }



        public bool OptimizeForAdHocWorkloads { get; set; }

        public bool ScanForStartupProcs { get; set; }

        public int TwoDigitYearCutoff { get; set; }

        /// <summary>
        /// Filestream access level and share name are held as text, not as numeric codes.
        /// </summary>
        public string FilestreamAccessLevel { get; set; }

        public string FilestreamShareName { get; set; }

        public bool ContainedDatabaseAuthentication { get; set; }
    }

    /// <summary>
    /// View model showing the summary of an SSIS package execution state
    /// </summary>
    public class SSISOverviewViewModel
    {
        /// <summary>
        /// Execution id
        /// </summary>
        public long ExecutionId { get; set; }

        /// <summary>
        /// ExecutableId in SSIS DB
        /// </summary>
        public long ExecutableId { get; set; }

        /// <summary>
        /// Package Name
        /// </summary>
        public string PackageName { get; set; }

        /// <summary>
        /// Execution Path
        /// </summary>
        public string ExecutionPath { get; set; }

        /// <summary>
        /// Executable Name
        /// </summary>
        public string ExecutableName { get; set; }

        /// <summary>
        /// Execution Duration
        /// </summary>
        public double ExecutionDuration { get; set; }

        /// <summary>
        /// Execution Result
        /// </summary>
        public int ExecutionResult { get; set; }

        /// <summary>
        /// Start Time
        /// </summary>
        public DateTimeOffset StartTime { get; set; }

        /// <summary>
        /// Maps ExecutionResult to icon CSS classes: 0 gives the green check, 1 the red cross, and
        /// any other value an empty string, so no icon is drawn.
        /// </summary>
        public string StatusIcon
        {
            get
            {
                switch (ExecutionResult)
                {
                    case 0: return "fa fa-check text-success";
                    case 1: return "fa fa-times-hexagon text-danger";
                    default:
                        return "";
                }
            }
        }
    }

    /// <summary>
    /// View model for messages
    /// </summary>
    public class SSISMessageViewModel
    {
        /// <summary>
        /// EventMessageId and MessageCode are nullable, so a message row may carry neither.
        /// </summary>
        public long? EventMessageId { get; set; }
        /// <summary>
        /// Operation Id
        /// </summary>
        public long OperationId { get; set; }

        /// <summary>
        /// Message Type
        /// </summary>
        public short MessageType { get; set; }


        public string MessageTypeText
        {
            get
            {
                // Casts the short code to SSISMessageTypes and returns the member name; a code
                // with no named member comes back as its number in text, as Enum.ToString does.
                SSISMessageTypes st = (SSISMessageTypes)MessageType;
                return st.ToString();
            }
        }


        public string StatusIcon
        {
            get
            {
                SSISMessageTypes st = (SSISMessageTypes)MessageType;
                // Only OnError and OnWarning get icons, a red cross and a warning triangle; every
                // other message type returns an empty string.
                switch (st)
                {
                    case SSISMessageTypes.OnError: return "fa fa-fw fa-times-hexagon text-danger";
                    case SSISMessageTypes.OnWarning: return "fa fa-fw fa-exclamation-triangle text-warning";
                    default: return "";
                }
            }
        }

        public DateTimeOffset MessageTime { get; set; }

        public string Message { get; set; }

        public string MessageSourceName { get; set; }
        public string SubcomponentName { get; set; }
        public string ExecutionPath { get; set; }
        public int? MessageCode { get; set; }
        public int MyProperty { get; set; }
    }
}
