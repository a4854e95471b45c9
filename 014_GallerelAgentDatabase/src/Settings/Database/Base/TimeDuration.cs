/*
 * Extends the duration thresholds with warning and error time spans kept as text, and validates
 * that both parse as TimeSpan values.
 */
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.Agent.Database.Settings.Database.Base;

public class TimeDuration : Duration
{
    public string WarningTimeSpan { get; set; } = String.Empty;
    public string ErrorTimeSpan { get; set; } = String.Empty;
    public virtual bool IsValid(List<Error> errors)
    {
        if (!TimeSpan.TryParse(WarningTimeSpan, out _))
        {
            errors.Add(new Error() { Code = "TSWARN01", Title = "Invalid Warning Timespan", Message = "Invalid Warning Time Span: " + WarningTimeSpan });
        }

        if (!TimeSpan.TryParse(ErrorTimeSpan, out _))
        {
            errors.Add(new Error() { Code = "TSERR01", Title = "Invalid Error Timespan", Message = "Invalid Error Time Span: " + ErrorTimeSpan });
        }

        // The list is shared and may already hold entries from other checks, so this returns false
        // whenever any error exists, not just the two added here.
        return errors.Count == 0;
    }
}
