namespace Gallerel.MonitoringAgent.Database.Models.SSISDB
{
  /// <summary>
  ///   Describes the message type of [catalog].[event_messages] table cell.
  /// </summary>
  public enum SSISMessageTypes
  {
    /// <summary>
    ///   Message type is unknown.
    /// </summary>
    Unknown = -1,

    /// <summary>
    ///   Identifies an error message.
    /// </summary>
    OnError = 120,

    /// <summary>
    ///   Identifies a warning message.
    /// </summary>
    OnWarning = 110,

    /// <summary>
    ///   Identifies an information message.
    /// </summary>
    OnInformation = 70,

    /// <summary>
    ///   Identifies the start of the pre-validate phase of a task or container.
    /// </summary>
    OnPreValidate = 10,

    /// <summary>
    ///   Identifies the end of the post-validate phase of a task or container.
    /// </summary>
    OnPostValidate = 20,

    /// <summary>
    ///   Identifies the start of the execute phase of the task or container.
    /// </summary>
    OnPreExecute = 30,

    /// <summary>
    ///   Identifies the end of the execute phase of a task or container.
    /// </summary>
    OnPostExecute = 40,

    /// <summary>
    ///   Identifies information about task progress.
    /// </summary>
    OnProgress = 60,

    /// <summary>
    ///   Identifies that the execution status of a task has changed.
    /// </summary>
    OnStatusChange = 50,

    /// <summary>
    ///   Identifies that a running query has been canceled.
    /// </summary>
    OnQueryCancel = 100,

    /// <summary>
    ///   Identifies that a task failed.
    /// </summary>
    OnTaskFailed = 130,

    /// <summary>
    ///   Identifies diagnostic information that you can use when troubleshooting a task.
    /// </summary>
    OnDiagnostic = 90,

    /// <summary>
    ///   Identifies that a custom event occurred.
    /// </summary>
    OnCustom = 200,

    /// <summary>
    ///   Identifies diagnostic information that you can use when troubleshooting a task.
    /// </summary>
    OnDiagnosticEx = 140,

    /// <summary>
    ///   Identifies all report non-diagnostic task activity.
    /// </summary>
    OnNonDiagnostic = 400,

    /// <summary>
    ///   Identifies that the value of a variable is changed.
    /// </summary>
    OnVariableValueChanged = 80
  }
}
