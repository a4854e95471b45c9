namespace Gallerel.MonitoringAgent.Database.Models.Data
{
    /// <summary>
    /// The statement details posted by the Save Description action.
    /// </summary>
    public class Statement
    {
        public string Description { get; set; }
    }

    /// <summary>
    /// The job thresholds posted by the SQL Job Save action.
    /// </summary>
    public class SQLServerJobSave
    {
        public string LastClearDateTimeUTC { get; set; }

        public string Description { get; set; }

        public string WarningTimeSpan { get; set; }

        public string ErrorTimeSpan { get; set; }

        public int DurationWarning { get; set; }

        public int DurationError { get; set; }

        public bool ExpectedState { get; set; }

        public int NumberOfAllowedFails { get; set; }
    }

    /// <summary>
    /// The step chosen by the Start Job at Step action; Id is the step name in Base64.
    /// </summary>
    public class SQLServerJobStep
    {
        public string JobId { get; set; }

        public int Number { get; set; }

        public string Id { get; set; }
    }

    /// <summary>
    /// The backup thresholds posted by the SQL Backups Save action.
    /// </summary>
    public class SQLServerBackupSave
    {
        public string WarningTimeSpan { get; set; }

        public string ErrorTimeSpan { get; set; }

        public string Description { get; set; }
    }

    /// <summary>
    /// The size thresholds in MB posted by the SQL Size Checks Save action.
    /// </summary>
    public class SQLServerSizeCheckSave
    {
        public int WarningSize { get; set; }

        public int ErrorSize { get; set; }

        public int WarningSizeLog { get; set; }

        public int ErrorSizeLog { get; set; }

        public string Description { get; set; }
    }
}
