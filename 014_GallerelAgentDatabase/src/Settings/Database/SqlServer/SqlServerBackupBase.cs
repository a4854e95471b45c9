/*
 * Base for backup-age thresholds stored as strings. IsValid parses both with TimeSpan.TryParse and
 * appends a coded error for each one that fails. Null and empty values also fail to parse.
 */
using System;
using System.Collections.Generic;

using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.Agent.Database.Settings.Database.SqlServer;

public abstract class SqlServerBackupBase
{
    public string? WarningTimeSpan { get; set; }

    public string? ErrorTimeSpan { get; set; }

    public virtual bool IsValid(List<Error> errors)
    {
        #region --------- Timespan parse warning
        // "1.00:10:00" parses as one day and ten minutes, while "abc" adds BAKUP-04. The parse
        // uses the current culture.
        if (!TimeSpan.TryParse(WarningTimeSpan, out var value))
        {
            errors.Add(new Error()
            {
                Code = "BAKUP-04",
                Title = "Invalid configuration",
                Message = $"Invalid backup Warning Time Span: " + WarningTimeSpan,
            });
        }
        #endregion

        #region --------- Timespan parse error
        if (!TimeSpan.TryParse(ErrorTimeSpan, out value))
        {
            errors.Add(new Error()
            {
                Code = "BAKUP-05",
                Title = "Invalid configuration",
                Message = $"Invalid backup Error Time Span: " + ErrorTimeSpan,
            });
        }
        #endregion

        // This counts the whole list, so errors added before this call also make it return false.
        return errors.Count == 0;
    }
}
