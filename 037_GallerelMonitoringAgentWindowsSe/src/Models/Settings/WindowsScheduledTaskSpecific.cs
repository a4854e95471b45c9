/*
 * Per-task settings: expected exit codes, whether a disabled task is allowed, and an optional
 * clear time with two text forms.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

public class WindowsScheduledTaskSpecific : NamedTime
{
    #region Public Properties

    public List<ExitCode> ExpectedExitCodes { get; set; }

    public bool AllowDisabled { get; set; }
    public DateTime? ClearDateTimeUtc { get; set; }

    /// <summary>
    /// Uses the fixed "u" pattern with the stored time unchanged, while the Formatted form uses the
    /// current culture. Both return null when no time is set, and neither is written to JSON.
    /// </summary>
    [JsonIgnore]
    public string ClearDateTime =>
        !ClearDateTimeUtc.HasValue ? null : ClearDateTimeUtc.Value.ToString("u");

    [JsonIgnore]
    public string ClearDateTimeUtcFormatted =>
        !ClearDateTimeUtc.HasValue ? null : ClearDateTimeUtc.Value.ToString();

    #endregion
}
