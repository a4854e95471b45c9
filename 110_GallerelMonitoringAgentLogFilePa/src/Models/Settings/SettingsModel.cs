/*
 * Holds the parser's settings (environment flags plus lists of applications, correlated log file
 * events and content files) and checks that they fit together. IsValidConfiguration first checks
 * Applications for zero ids, duplicate ids and duplicate names. It then goes through every log
 * file event and every content file, checking that each names a known application, that its
 * regular expressions pass RegExValidator, and that a required time span parses. Problems are
 * collected as Error entries, not thrown; only the two no-application checks return early. A null
 * Applications list is replaced with an empty one, so validation changes the model.
 */
namespace Gallerel.MonitoringAgent.LogFileParser.Models.Settings
{
    using Gallerel.Libraries.Common.RegEx;
    using Gallerel.Libraries.Contracts.DataContracts;
    using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class SettingsModel
    {
        /// <summary>Gets or sets the environment.</summary>
        /// <value>The environment.</value>
        public string Environment { get; set; }

        /// <summary>Gets or sets a value indicating whether this <see cref="SettingsModel"/> is debug.</summary>
        /// <value><c>true</c> if debug; otherwise, <c>false</c>.</value>
        public bool Debug { get; set; }

        /// <summary>Gets or sets the version.</summary>
        /// <value>The version.</value>
        public string Version { get; set; }

        /// <summary>Gets or sets the culture information.</summary>
        /// <value>The culture information.</value>
        public string CultureInfo { get; set; }

        /// <summary>
        /// Gets or sets the applications.
        /// </summary>
        /// <value>
        /// The applications.
        /// </value>
        public List<Application> Applications { get; set; }

        /// <summary>Gets or sets the cfg log file events.</summary>
        /// <value>The cfg log file events.</value>
        public List<LogFileEvent> LogFileEvents { get; set; }

        /// <summary>Gets or sets the cfg content files.</summary>
        /// <value>The cfg content files.</value>
        public List<LogFile> LogFiles { get; set; }

        /// <summary>Determines whether [is valid configuration] [the specified out message].</summary>
        /// <param name="errors">The errors.</param>
        /// <returns>
        ///   <c>true</c> if [is valid configuration] [the specified errors]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsValidConfiguration(out List<Error> errors)
        {
            // The out list is assigned before anything else, so callers get a non-null list even
            // when the method returns early.
            errors = new List<Error>();

            if (this.Applications == null)
            {
                // This replaces the null on the model itself, so later checks, and callers after
                // the call, see an empty list rather than null.
                this.Applications = new List<Application>();
            }

            if (this.Applications.Count == 0)
            {
                // With no applications, any event pointing at a non-zero ApplicationId ends
                // validation at once with APP-001 as the only error; events with id 0 pass here
                // but fail the LFE-001 check below.
                if (this.LogFileEvents.Any(lfe => lfe.ApplicationId != 0))
                {
                    errors.Add(new Error() { Code = "APP-001", Title = "Configuration error", Message = $"No Applications are defined. You must associate all configurations with an Application. Add one or more Applications and retry the operation." });
                    return false;
                }
            }

            if (this.Applications.Any(a => a.ApplicationId == 0))
            {
                // A zero id is recorded but validation goes on, so one call can report this
                // together with the duplicate checks.
                errors.Add(new Error() { Code = "APP-002", Title = "Id Zero", Message = $"Value 0 (zero) on Applications (ApplicationId) is not allowed. Make sure to set a positive unique ID" });
            }

            // Applications with a null or empty name are left out, so two unnamed applications are
            // not duplicates; names are compared with default case-sensitive string equality.
            if (this.Applications.Where(t => !string.IsNullOrEmpty(t.Name)).GroupBy(x => x.Name).Any(g => g.Count() > 1))
            {
                errors.Add(new Error() { Code = "APP-003", Title = "Duplicate error", Message = $"Duplicates of Applications (Name) are not allowed. Make sure to set unique names" });
            }

            // Applications are grouped by the text form of their ApplicationId; two entries with
            // id 5 fall into group "5" and add APP-004.
            if (this.Applications.Where(t => !string.IsNullOrEmpty($"{t.ApplicationId}")).GroupBy(x => $"{x.ApplicationId}").Any(g => g.Count() > 1))
            {
                errors.Add(new Error() { Code = "APP-004", Title = "Duplicate error", Message = $"Duplicates of Applications (ApplicationId) are not allowed. Make sure to set unique Ids" });
            }

            if (this.Applications.Count == 0)
            {
                // This is reached only when no APP-001 return happened; with no applications the
                // checks above add nothing, so APP-005 is the only error returned.
                if (this.LogFiles.Any(lfe => lfe.ApplicationId != 0))
                {
                    errors.Add(new Error() { Code = "APP-005", Title = "Configuration error", Message = $"No Applications are defined. You must associate all configurations with an Application. Add one or more Applications and retry the operation." });
                    return false;
                }
            }

            if (this.Applications.Any(a => a.ApplicationId == 0))
            {
                // The same zero-id condition is tested again under its own code, so one zero id
                // yields both APP-002 and APP-006; likewise each duplicate yields two codes.
                errors.Add(new Error() { Code = "APP-006", Title = "Id Zero", Message = $"0 (zero) on Applications (ApplicationId) are not allowed. Make sure to set positive unique Ids" });
            }

            if (this.Applications.Where(t => !string.IsNullOrEmpty(t.Name)).GroupBy(x => x.Name).Any(g => g.Count() > 1))
            {
                errors.Add(new Error() { Code = "APP-007", Title = "Duplicate error", Message = $"Duplicates of Applications (Name) are not allowed. Make sure to set unique names" });
            }

            if (this.Applications.Where(t => !string.IsNullOrEmpty($"{t.ApplicationId}")).GroupBy(x => $"{x.ApplicationId}").Any(g => g.Count() > 1))
            {
                errors.Add(new Error() { Code = "APP-008", Title = "Duplicate error", Message = $"Duplicates of Applications (ApplicationId) are not allowed. Make sure to set unique Ids" });
            }

            // Each event is checked in full; no error stops the loop, so one event can add several
            // errors.
            foreach (LogFileEvent logFileEvent in this.LogFileEvents)
            {
                // With an empty Applications list Any is false, so an event with ApplicationId 0
                // that got past the early return is reported here.
                if (!this.Applications.Any(cus => cus.ApplicationId == logFileEvent.ApplicationId))
                {
                    errors.Add(new Error() { Code = "LFE-001", Title = "Mismatch", Message = $"You need to reconfigure the 'Log File Events' configuration: '{logFileEvent.Name}' with ApplicationId: {logFileEvent.ApplicationId} as this Application is not in the Applications collection" });
                }

                // Filter is optional: a null, empty or whitespace value is skipped rather than
                // validated.
                if (!string.IsNullOrWhiteSpace(logFileEvent.Filter))
                {
                    if (!RegExValidator.IsRegExValid(logFileEvent.Filter))
                    {
                        // All pattern and time-span errors use code "-1" and differ only in Title
                        // and Message.
                        errors.Add(new Error() { Code = "-1", Title = "Filter expression", Message = $"Log File Event: {logFileEvent.Name}, filter '{logFileEvent.Filter}' is not a valid regular expression" });
                    }
                }

                // Match
                if (!RegExValidator.IsRegExValid(logFileEvent.StartMatch.LineContains))
                {
                    // LineContains, MatchDate and MatchValue of both start and end matches have no
                    // blank guard, so IsRegExValid alone decides whether an empty value is
                    // accepted.
                    errors.Add(new Error() { Code = "-1", Title = "Start line expression", Message = $"Log File Event: {logFileEvent.Name}, start line contains '{logFileEvent.StartMatch.LineContains}' is not a valid regular expression" });
                }

                if (!RegExValidator.IsRegExValid(logFileEvent.StartMatch.MatchDate))
                {
                    errors.Add(new Error() { Code = "-1", Title = "Start match date expression", Message = $"Log File Event: {logFileEvent.Name}, start match date '{logFileEvent.StartMatch.MatchDate}' is not a valid regular expression" });
                }

                if (!RegExValidator.IsRegExValid(logFileEvent.StartMatch.MatchValue))
                {
                    errors.Add(new Error() { Code = "-1", Title = "Start match value expression", Message = $"Log File Event: {logFileEvent.Name}, start match value '{logFileEvent.StartMatch.MatchValue}' is not a valid regular expression" });
                }

                // ErrorIfOnLine is optional and is checked only when it has non-whitespace
                // content.
                if (!string.IsNullOrWhiteSpace(logFileEvent.StartMatch.ErrorIfOnLine))
                {
                    if (!RegExValidator.IsRegExValid(logFileEvent.StartMatch.ErrorIfOnLine))
                    {
                        errors.Add(new Error() { Code = "-1", Title = "Start error if found on line expression", Message = $"Log File Event: {logFileEvent.Name}, start error if found on line '{logFileEvent.StartMatch.ErrorIfOnLine}' is not a valid regular expression" });
                    }
                }

                // The end match is validated field by field the same way as the start match.
                if (!RegExValidator.IsRegExValid(logFileEvent.EndMatch.LineContains))
                {
                    errors.Add(new Error() { Code = "-1", Title = "End line expression", Message = $"Log File Event: {logFileEvent.Name}, end line contains '{logFileEvent.EndMatch.LineContains}' is not a valid regular expression" });
                }

                if (!RegExValidator.IsRegExValid(logFileEvent.EndMatch.MatchDate))
                {
                    errors.Add(new Error() { Code = "-1", Title = "End match date expression", Message = $"Log File Event: {logFileEvent.Name}, end match date '{logFileEvent.EndMatch.MatchDate}' is not a valid regular expression" });
                }

                if (!RegExValidator.IsRegExValid(logFileEvent.EndMatch.MatchValue))
                {
                    errors.Add(new Error() { Code = "-1", Title = "End match value expression", Message = $"Log File Event: {logFileEvent.Name}, end match value '{logFileEvent.EndMatch.MatchValue}' is not a valid regular expression" });
                }

                if (!string.IsNullOrWhiteSpace(logFileEvent.EndMatch.ErrorIfOnLine))
                {
                    if (!RegExValidator.IsRegExValid(logFileEvent.EndMatch.ErrorIfOnLine))
                    {
                        errors.Add(new Error() { Code = "-1", Title = "End error if found on line expression", Message = $"Log File Event: {logFileEvent.Name}, end error if found on line '{logFileEvent.EndMatch.ErrorIfOnLine}' is not a valid regular expression" });
                    }
                }

                // File time settings
                if (!logFileEvent.IncludeFileByTime.HasValue)
                {
                    // When the mode is unset, every lifted comparison with null below is false, so
                    // the time-span check is skipped and only this error is added.
                    errors.Add(new Error() { Code = "-1", Title = "Include files by time", Message = $"Log File Event: {logFileEvent.Name}, Include files by time is not set" });
                }

                // Only these three modes read IncludeFileTimeSpan; with any other mode its content
                // is not checked.
                if (logFileEvent.IncludeFileByTime == IncludeFileByTime.CreatedClearTimeSpan || logFileEvent.IncludeFileByTime == IncludeFileByTime.CreatedTimeSpan || logFileEvent.IncludeFileByTime == IncludeFileByTime.ModifiedTimeSpan)
                {
                    // Parse to check valid.
                    try
                    {
                        // Parsing uses the current culture; "01:30:00" is 1.5 hours and
                        // "1.02:00:00" is one day two hours, while null, "abc" or out-of-range
                        // parts throw and land in the catch.
                        TimeSpan.Parse(logFileEvent.IncludeFileTimeSpan);
                    }
                    catch (Exception ex)
                    {
                        // The exception text is put into the message so the user sees why parsing
                        // failed.
                        errors.Add(new Error() { Code = "-1", Title = "File time span", Message = $"Log File Event: {logFileEvent.Name}, file time span '{logFileEvent.IncludeFileTimeSpan}' is not a valid time span, error: {ex.Message}" });
                    }
                }
            }

            // Content files are checked like events, but with a single Match block and optional
            // date and child-folder patterns.
            foreach (LogFile logFile in this.LogFiles)
            {
                if (!this.Applications.Any(cus => cus.ApplicationId == logFile.ApplicationId))
                {
                    errors.Add(new Error() { Code = "LF-001", Title = "Mismatch", Message = $"You need to reconfigure the 'Content File' configuration: '{logFile.Name}' with ApplicationId: {logFile.ApplicationId} as this Application is not in the Applications collection" });
                }

                if (!string.IsNullOrWhiteSpace(logFile.Filter))
                {
                    if (!RegExValidator.IsRegExValid(logFile.Filter))
                    {
                        errors.Add(new Error() { Code = "-1", Title = "Filter expression", Message = $"Content File: {logFile.Name}, filter '{logFile.Filter}' is not a valid regular expression" });
                    }
                }

                // The line pattern is always checked, with no blank guard.
                if (!RegExValidator.IsRegExValid(logFile.Match.LineContains))
                {
                    errors.Add(new Error() { Code = "-1", Title = "Line expression", Message = $"Content File: {logFile.Name}, match line contains '{logFile.Match.LineContains}' is not a valid regular expression" });
                }

                // The && short-circuits, so the date pattern is checked only when IsDateMatch is
                // true and is otherwise ignored even if invalid.
                if (logFile.IsDateMatch && !RegExValidator.IsRegExValid(logFile.Match.MatchDate))
                {
                    errors.Add(new Error() { Code = "-1", Title = "Match date expression", Message = $"Content File: {logFile.Name}, match date '{logFile.Match.MatchDate}' is not a valid regular expression" });
                }

                // The child-folder filter counts only when child folders are included and the
                // filter has non-whitespace content.
                if (logFile.IncludeChildFolder && !string.IsNullOrWhiteSpace(logFile.ChildFolderRegexFilter))
                {
                    if (!RegExValidator.IsRegExValid(logFile.ChildFolderRegexFilter))
                    {
                        errors.Add(new Error() { Code = "-1", Title = "Child folder filter expression", Message = $"Content File: {logFile.Name}, filter '{logFile.ChildFolderRegexFilter}' is not a valid regular expression" });
                    }
                }

                // File time settings
                if (!logFile.IncludeFileByTime.HasValue)
                {
                    errors.Add(new Error() { Code = "-1", Title = "Include files by time", Message = $"Content File: {logFile.Name}, Include files by time is not set" });
                }

                if (logFile.IncludeFileByTime == IncludeFileByTime.CreatedClearTimeSpan || logFile.IncludeFileByTime == IncludeFileByTime.CreatedTimeSpan || logFile.IncludeFileByTime == IncludeFileByTime.ModifiedTimeSpan)
                {
                    // Parse to check valid.
                    try
                    {
                        TimeSpan.Parse(logFile.IncludeFileTimeSpan);
                    }
                    catch (Exception ex)
                    {
                        errors.Add(new Error() { Code = "-1", Title = "File time span", Message = $"Log File: {logFile.Name}, file time span '{logFile.IncludeFileTimeSpan}' is not a valid time span, error: {ex.Message}" });
                    }
                }
            }

            // True only when no error was collected; both early returns above give false with one
            // error.
            return errors.Count == 0;
        }
    }
}
