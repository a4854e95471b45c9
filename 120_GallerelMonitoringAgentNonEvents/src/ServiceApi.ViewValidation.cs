/*
 * Checks Non-Events views and ACK/NACK views, adding Error entries to a list the caller supplies
 * instead of throwing. ValidateNonEventView runs the checks in a fixed order: time span, partial
 * intervals, ignore dates, full interval thresholds, monthly intervals, scheduling and
 * authentication. Only the partial and monthly interval steps can end the run early by returning
 * false. The other steps only add errors, so callers need both the return value and the list. Each
 * partial interval, monthly interval and ACK/NACK view is passed to its own Verify helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using log4net;

using Gallerel.Libraries.Agents;
using Gallerel.Libraries.Models;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Service;
using Gallerel.MonitoringAgent.NonEvents.Contracts;
using Gallerel.MonitoringAgent.NonEvents.Models;
using Gallerel.MonitoringAgent.NonEvents.Models.Settings;

namespace Gallerel.MonitoringAgent.NonEvents;

/// <summary>
/// WCF Service for Non Recent events Monitoring Agent.
/// </summary>
public partial class ServiceApi
{
    /// <summary>
    /// One logger is shared by all ServiceApi instances, keyed on the ServiceApi type.
    /// </summary>
    private static readonly ILog _log = LogManager.GetLogger(typeof(ServiceApi));

    /// <summary>
    /// Returns false only when a partial or monthly interval fails verification. The other checks
    /// report through errors alone, so a true result does not by itself mean the view is valid.
    /// </summary>
    private static bool ValidateNonEventView(NonEventView nonEventView, List<Libraries.Models.Generic.Api.Collection_Json.Error> errors)
    {
        try
        {
            // An invalid search time span adds NE-TS-001 but does not stop the later checks.
            ValidateNonEventViewTimeSpan(nonEventView, errors);

            // If a partial interval fails, the ignore date, full interval, monthly, scheduling and
            // authentication checks are all skipped for this view.
            if (!ValidateNonEventViewIntervals(nonEventView, errors))
            {
                return false;
            }

            ValidateNonEventViewIgnoreDates(nonEventView, errors);
            ValidateNonEventViewFullInterval(nonEventView, errors);

            // If a monthly interval fails, the scheduling and authentication checks are skipped.
            if (!ValidateNonEventViewMonthlyIntervals(nonEventView, errors))
            {
                return false;
            }

            ValidateNonEventViewScheduling(nonEventView, errors);
            // Authentication is checked through the BaseView members that NonEventView exposes.
            ValidateAuthentication(nonEventView, errors);
        }
        catch { }

        return true;
    }

    /// <summary>
    /// The time span is parsed with the invariant culture, so "1.02:30:00" (1 day, 2 h 30 min) is
    /// accepted. A null TimeConfiguration or TimeSpan yields null, which fails to parse and is
    /// reported.
    /// </summary>
    private static void ValidateNonEventViewTimeSpan(NonEventView nonEventView, List<Libraries.Models.Generic.Api.Collection_Json.Error> errors)
    {
        if (!TimeSpan.TryParse(nonEventView.TimeConfiguration?.TimeSpan, System.Globalization.CultureInfo.InvariantCulture, out _))
        {
            errors.Add(new Libraries.Models.Generic.Api.Collection_Json.Error
            {
                Code = "NE-TS-001",
                Title = "Invalid configuration",
                Message = "The configuration parameter 'Search time span' for Non-Events configuration '" + nonEventView.Name + "' does not contain a valid time span (value='" + nonEventView.TimeConfiguration?.TimeSpan + "')"
            });
        }
    }

    /// <summary>
    /// A view with no intervals counts as valid. Intervals are verified in list order, and the
    /// first failure returns false at once. Later intervals and the duplicate name check are then
    /// never run.
    /// </summary>
    private static bool ValidateNonEventViewIntervals(NonEventView nonEventView, List<Libraries.Models.Generic.Api.Collection_Json.Error> errors)
    {
        if (nonEventView.TimeConfiguration == null || nonEventView.TimeConfiguration.Intervals == null || nonEventView.TimeConfiguration.Intervals.Count == 0)
        {
            return true;
        }

        foreach (PartialInterval itemPartialInterval in nonEventView.TimeConfiguration.Intervals)
        {
            if (!VerifyPartialInterval(nonEventView, itemPartialInterval, ref errors))
            {
                return false;
            }
        }

        // Check if duplicates for Partial intervals
        if (nonEventView.TimeConfiguration.Intervals.Where(t => !string.IsNullOrEmpty(t.DisplayName)).GroupBy(x => x.DisplayName).Any(g => g.Count() > 1))
        {
            // Blank names are left out, and the default comparison is case-sensitive. Names "A",
            // "A", "B" form a group A of 2 and add one NE-DUPLICATE-003, whatever the number of
            // repeats.
            errors.Add(new Libraries.Models.Generic.Api.Collection_Json.Error
            {
                Code = "NE-DUPLICATE-003",
                Title = "Duplicate error",
                Message = "Duplicates are not allowed. Set unique names for the Non-Events 'Partial Interval' configurations.",
            });
        }

        return true;
    }

    private static void ValidateNonEventViewIgnoreDates(NonEventView nonEventView, List<Libraries.Models.Generic.Api.Collection_Json.Error> errors)
    {
        // A missing configuration or an empty ignore date list needs no check.
        if (nonEventView.TimeConfiguration?.IgnoreDates == null || nonEventView.TimeConfiguration.IgnoreDates.Count == 0)
        {
            return;
        }

        // Check if duplicates for IgnoreDates
        if (nonEventView.TimeConfiguration.IgnoreDates.Where(t => !string.IsNullOrEmpty(t.Date)).GroupBy(x => x.Date).Any(g => g.Count() > 1))
        {
            // Dates are compared as exact strings after empty ones are dropped, and at most one
            // NE-DUPLICATE-004 is added.
            errors.Add(new Libraries.Models.Generic.Api.Collection_Json.Error
            {
                Code = "NE-DUPLICATE-004",
                Title = "Duplicate error",
                Message = "Duplicates are not allowed. Set unique configurations for 'Ignore Dates' in Non Events.",
            });
        }
    }

    /// <summary>
    /// Only applies when full interval evaluation is on. Error {Min 0, Max -1} with Warning {Min 0,
    /// Max -1} adds NE-INVALID-005. Raising any Min to 1 or setting any Max other than -1 passes.
    /// </summary>
    private static void ValidateNonEventViewFullInterval(NonEventView nonEventView, List<Libraries.Models.Generic.Api.Collection_Json.Error> errors)
    {
        if (!nonEventView.FullIntervalEvaluationEnabled || nonEventView.TimeConfiguration == null)
        {
            return;
        }

        if (nonEventView.TimeConfiguration.Error.Max == -1 && nonEventView.TimeConfiguration.Error.Min < 1 && nonEventView.TimeConfiguration.Warning.Max == -1 && nonEventView.TimeConfiguration.Warning.Min < 1)
        {
            errors.Add(new Libraries.Models.Generic.Api.Collection_Json.Error
            {
                Code = "NE-INVALID-005",
                Title = "Invalid configuration",
                Message = "[" + nonEventView.Name + "] Monitoring is enabled for the 'Full Interval', but all thresholds (Min/Max) are set to disabled values. This is not allowed.",
            });
        }
    }

    /// <summary>
    /// A view with no monthly intervals counts as valid. Otherwise the first interval whose
    /// VerifyMonthlyInterval fails returns false, and the rest are skipped.
    /// </summary>
    private static bool ValidateNonEventViewMonthlyIntervals(NonEventView nonEventView, List<Libraries.Models.Generic.Api.Collection_Json.Error> errors)
    {
        if (nonEventView.MonthlyIntervals == null || nonEventView.MonthlyIntervals.Count == 0)
        {
            return true;
        }

        foreach (MonthlyInterval monthlyInterval in nonEventView.MonthlyIntervals)
        {
            if (!VerifyMonthlyInterval(nonEventView, monthlyInterval, ref errors))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Scheduling checks run only when scheduling is enabled. A null interval list is looped over
    /// as empty, so the later configuration check can report it.
    /// </summary>
    private static void ValidateNonEventViewScheduling(NonEventView nonEventView, List<Libraries.Models.Generic.Api.Collection_Json.Error> errors)
    {
        if (!nonEventView.SchedulingEnabled)
        {
            return;
        }

        foreach (ScheduleInterval scheduleInterval in nonEventView.SchedulingIntervals ?? Enumerable.Empty<ScheduleInterval>())
        {
            ValidateSchedulingInterval(nonEventView, scheduleInterval, errors);
        }

        // The duplicate and configuration checks run after the per-interval checks, so one view
        // can collect several scheduling errors.
        ValidateSchedulingIntervalDuplicates(nonEventView, errors);
        ValidateSchedulingConfiguration(nonEventView, errors);
    }

    /// <summary>
    /// A Multiple days schedule counts as having no days when its first DaysOfWeek entry is an
    /// empty string.
    /// </summary>
    private static void ValidateSchedulingInterval(NonEventView nonEventView, ScheduleInterval interval, List<Libraries.Models.Generic.Api.Collection_Json.Error> errors)
    {
        // Check if empty multiple days
        if (interval.Type == ScheduleType.MultipleDays && interval.DaysOfWeek.First() == string.Empty)
        {
            errors.Add(new Libraries.Models.Generic.Api.Collection_Json.Error
            {
                Code = "NE-SCHEDULE-EMPTY-001",
                Title = "Invalid configuration",
                Message = "[" + nonEventView.Name + " - " + interval.DisplayName + "] Select at least one day to evaluate using the 'Multiple days' schedule configuration.",
            });
        }

        // Check if valid interval timespan
        if (!TimeSpan.TryParse(interval.Interval, System.Globalization.CultureInfo.InvariantCulture, out _))
        {
            // "0.10:10:00" parses as 10 h 10 min. Text such as "10 minutes" fails and adds
            // NE-SCHEDULE-INTERVAL-001.
            errors.Add(new Libraries.Models.Generic.Api.Collection_Json.Error
            {
                Code = "NE-SCHEDULE-INTERVAL-001",
                Title = "Invalid configuration",
                Message = "[" + nonEventView.Name + " - " + interval.DisplayName + "] The timespan '" + interval.Interval + "' is not valid. Use format days.hours:minutes:seconds (e.g. 0.10:10:00).",
            });
        }
    }

    /// <summary>
    /// With zero or one interval no duplicate is possible, so grouping is skipped.
    /// </summary>
    private static void ValidateSchedulingIntervalDuplicates(NonEventView nonEventView, List<Libraries.Models.Generic.Api.Collection_Json.Error> errors)
    {
        if ((nonEventView.SchedulingIntervals?.Count ?? 0) <= 1)
        {
            return;
        }

        // Null names are mapped to empty and then dropped with empty ones, so unnamed intervals
        // never count as duplicates. Only one error is added, however many names repeat.
        if (nonEventView.SchedulingIntervals.Where(t => !string.IsNullOrEmpty(t.DisplayName ?? "")).GroupBy(x => x.DisplayName ?? "").Any(g => g.Count() > 1))
        {
            errors.Add(new Libraries.Models.Generic.Api.Collection_Json.Error
            {
                Code = "NE-SCHEDULE-DUPLICATE-001",
                Title = "Duplicate error",
                Message = "Duplicates of 'Scheduled Configuration' (Display Name) are not allowed. Set unique names for intervals in NonEvents configuration " + nonEventView.Name + ".",
            });
        }
    }

    /// <summary>
    /// SchedulingEnabled is tested again here, so the result still holds if this is called on its
    /// own. Enabled scheduling with a null or empty interval list adds NE-SCHEDULE-INVALID-001.
    /// </summary>
    private static void ValidateSchedulingConfiguration(NonEventView nonEventView, List<Libraries.Models.Generic.Api.Collection_Json.Error> errors)
    {
        if (nonEventView.SchedulingEnabled && (nonEventView.SchedulingIntervals?.Count ?? 0) == 0)
        {
            errors.Add(new Libraries.Models.Generic.Api.Collection_Json.Error
            {
                Code = "NE-SCHEDULE-INVALID-001",
                Title = "Invalid Scheduling Configuration",
                Message = "NonEvents configuration '" + nonEventView.Name + "' has interval scheduling enabled without any configurations. This is not allowed, either add a configuration or disable the feature. It is our recommendation to use an interval schedule to limit the frequence of runs."
            });
        }
    }

    /// <summary>
    /// Having no ACK/NACK views counts as valid. A duplicate name adds an error but does not change
    /// the result. All stops at the first view whose VerifyAckNackConfiguration returns false, so
    /// later views are never verified and add no errors.
    /// </summary>
    private static bool ValidateAckNackViews(SettingsModel settingsModel, List<Libraries.Models.Generic.Api.Collection_Json.Error> errors)
    {
        if (settingsModel.AckNackViews == null || settingsModel.AckNackViews.Count == 0)
        {
            return true;
        }

        // Check if duplicates for AckNackViews
        ValidateAckNackViewDuplicates(settingsModel.AckNackViews, errors);

        return settingsModel.AckNackViews.All(ackNackView => VerifyAckNackConfiguration(ackNackView, ref errors));
    }

    private static void ValidateAckNackViewDuplicates(List<Models.Settings.AckNackView> ackNackViews, List<Libraries.Models.Generic.Api.Collection_Json.Error> errors)
    {
        if (ackNackViews.Where(t => !string.IsNullOrEmpty(t.Name)).GroupBy(x => x.Name).Any(g => g.Count() > 1))
        {
            errors.Add(new Libraries.Models.Generic.Api.Collection_Json.Error
            {
                Code = "NE-DUPLICATE-002",
                Title = "Duplicate error",
                Message = "Duplicates are not allowed. Set unique names for ACK/NACK Non Events configuration.",
            });
        }
    }

    /// <summary>
    /// Type 1 needs a domain user and password. Type 2 needs a token URL, client ID and client
    /// secret, with the secret tested through its ToString text. Any other type passes without
    /// checks. Null, empty or whitespace-only values all count as missing.
    /// </summary>
    public static void ValidateAuthentication(BaseView view, List<Libraries.Models.Generic.Api.Collection_Json.Error> errors)
    {
        switch (view.AuthenticationType)
        {
            case 1: // Windows Impersonation
                if ((string.IsNullOrWhiteSpace(view.Impersonation?.DomainUser)) || (string.IsNullOrWhiteSpace(view.Impersonation?.Password)))
                {
                    errors.Add(new Libraries.Models.Generic.Api.Collection_Json.Error
                    {
                        Code = "NE-AUTH-001",
                        Title = "Authentication configuration error",
                        Message = "[" + view.Name + "] Windows Impersonation is selected but 'Domain User' and/or 'Password' are missing.",
                    });
                }
                break;
            case 2: // OAuth 2.0
                if (view.OAuthSettings == null || string.IsNullOrWhiteSpace(view.OAuthSettings.TokenUrl) || string.IsNullOrWhiteSpace(view.OAuthSettings.ClientId) || string.IsNullOrWhiteSpace(view.OAuthSettings.ClientSecret?.ToString()))
                {
                    errors.Add(new Libraries.Models.Generic.Api.Collection_Json.Error
                    {
                        Code = "NE-AUTH-002",
                        Title = "Authentication configuration error",
                        Message = "[" + view.Name + "] OAuth 2.0 is selected but 'Token URL', 'Client ID', and/or 'Client Secret' are missing.",
                    });
                }
                break;
        }
    }

    /// <summary>
    /// Reads the settings file through the shared ServiceApiBase helper, for callers inside this
    /// assembly.
    /// </summary>
    internal static string ReadFromSettingsFileFromDisk()
    {
        return ServiceApiBase.ReadFromSettingsFile();
    }
}
