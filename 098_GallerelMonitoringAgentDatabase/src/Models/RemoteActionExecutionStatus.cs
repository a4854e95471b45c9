using System;

namespace Gallerel.MonitoringAgent.Database.Models
{
  /// <summary>
  /// Enum to determine if a call has been executed on server
  /// </summary>
  [Flags]
  public enum RemoteActionExecutionStatus
  {
    /// <summary>
    /// Nothing done
    /// </summary>
    New = 0,
    /// <summary>
    /// When action has been executed. HTTP 200
    /// </summary>
    Succeeded = 1,
    /// <summary>
    /// When user is not authorized. HTTP 401
    /// </summary>
    Unauthorized = 2,
    /// <summary>
    /// When action has failed on server side. HTTP 500
    /// </summary>
    Failed = 4,
    /// <summary>
    /// When calls has not been made because user - Cancel action. Canceled
    /// </summary>
    Canceled = 8,
    /// <summary>
    /// When HttpCalls cannot not be reached
    /// </summary>
    HttpError = 16
  }
}
