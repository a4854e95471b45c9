/*
 * Collects the internal string constants of the Non-Events UI: message fragments, status words,
 * field keys, a select-list expression, a date format, icon class lists, and the names, display
 * labels, descriptions and templates of the actions. Because they are const strings, they can be
 * used as switch labels and attribute arguments, and each value is copied into the code that uses
 * it at compile time.
 */
namespace Gallerel.Agent.NonEvents.Models;

/// <summary>
/// Internal constants for Non-Events.
/// </summary>
internal static class Constants {
    /// <summary>
    /// Begins with ". " so it can be appended straight after an error sentence. It has the same
    /// text as ActionConstants.FurtherDetailsMsg, but the two are separate constants, so editing
    /// one leaves the other unchanged.
    /// </summary>
    internal const string FURTHER_DETAILS_MSG = ". Please review the diagnostics files for additional information or contact the System Administrator";
    internal const string ERROR_TITLE = "Error";
    internal const string DISABLED = "Disabled";
    internal const string ENABLED = "Enabled";
    /// <summary>
    /// Lowercase, unlike ActionConstants.Checked's neighbours; any case-sensitive comparison
    /// against "Checked" will not match.
    /// </summary>
    internal const string CHECKED = "checked";
    internal const string INVALID_CONFIGURATION = "Invalid configuration";
    internal const string INVALID_DATE = "Invalid date";
    internal const string DESCRIPTION = "Description";
    /// <summary>
    /// A key written as a bare identifier, so it has to stay spelled exactly like the name it is
    /// compared against.
    /// </summary>
    internal const string FULL_INTERVAL_EVALUATION_ENABLED = "FullIntervalEvaluationEnabled";
    /// <summary>
    /// Uses the "value as label for item in collection" form, so each DayOfWeek entry's value is
    /// the stored selection and its label is the shown text.
    /// </summary>
    internal const string DAY_OF_WEEK_SELECT_EXPRESSION = "item.value as item.label for item in $AutoField.values.DayOfWeek";
    /// <summary>
    /// A .NET custom format in which MM is the month and mm would be minutes; year, month and day
    /// are zero-padded, so the strings sort in date order.
    /// </summary>
    internal const string DATE_FORMAT_YYYY_MM_DD = "yyyy-MM-dd";
    /// <summary>
    /// Each icon value is a complete space-separated class list: Font Awesome regular style, fixed
    /// width and a glyph, followed by a Bootstrap text colour class.
    /// </summary>
    internal const string ICON_ERROR = "far fa-fw fa-times-circle text-danger";
    internal const string ICON_WARNING = "far fa-fw fa-triangle-exclamation text-warning";
    internal const string ICON_PENDING = "far fa-fw fa-hourglass text-primary";

    /// <summary>
    /// Action names are compact identifiers without spaces and are kept apart from the
    /// ACTION_DISPLAYNAME_ labels users see, so a label can be reworded without changing the name.
    /// </summary>
    internal const string ACTION_NAME_CLEAR = "Clear";
    internal const string ACTION_NAME_CLEAR_ALL_FAILED = "ClearAllFailed";
    internal const string ACTION_NAME_CLEAR_ALL_FAILED_TODAY = "ClearAllFailedToday";
    internal const string ACTION_NAME_DETAILS = "Details";
    internal const string ACTION_NAME_DETAILS_FULL_INTERVAL = "DetailsFullInterval";
    internal const string ACTION_NAME_DETAILS_PARTIAL_INTERVAL = "DetailsPartialInterval";
    internal const string ACTION_NAME_EDIT_FULL_INTERVAL = "EditFullInterval";
    internal const string ACTION_NAME_EDIT_MONTHLY_INTERVAL = "EditMonthlyInterval";
    internal const string ACTION_NAME_EDIT_PARTIAL_INTERVAL = "EditPartialInterval";
    internal const string ACTION_NAME_SHOW_DELAYED_ACK_NAKS = "ShowDelayedAckNaks";
    internal const string ACTION_NAME_SHOW_LOG_VIEW = "ShowLogView";
    internal const string ACTION_NAME_SHOW_MISSING_ACK_NAKS = "ShowMissingAckNaks";

    /// <summary>
    /// User-facing labels; their wording can change without affecting the ACTION_NAME_ identifiers.
    /// </summary>
    internal const string ACTION_DISPLAYNAME_CLEAR_STATISTICS = "Clear statistics";
    internal const string ACTION_DISPLAYNAME_CLEAR_THE_ALERT = "Clear the alert";
    internal const string ACTION_DISPLAYNAME_DETAILS = "Details";
    internal const string ACTION_DISPLAYNAME_EDIT = "Edit";
    internal const string ACTION_DISPLAYNAME_IGNORE_FOR_TODAY = "Ignore for today";
    internal const string ACTION_DISPLAYNAME_IGNORE_ERRORS_UNTIL_NEXT_PERIOD = "Ignore errors until next period";
    internal const string ACTION_DISPLAYNAME_IGNORE_PREVIOUS_ERRORS = "Ignore previous errors";
    internal const string ACTION_DISPLAYNAME_SHOW_DELAYED_EVENTS = "Show delayed events";
    internal const string ACTION_DISPLAYNAME_SHOW_LOG_VIEW = "Show Log View";
    internal const string ACTION_DISPLAYNAME_SHOW_MISSING_EVENTS = "Show missing events";

    internal const string ACTION_DESCRIPTION_NAVIGATE_TO_LOG_VIEW = "Navigate to the Log View for this configuration";

    /// <summary>
    /// Contrasts with the end-of-today variant below: this one moves the clear time only to now,
    /// while the other also suppresses monitoring for the rest of the day.
    /// </summary>
    internal const string ACTION_DESCRIPTION_SET_CLEAR_TIME_TO_CURRENT = "Set the clear time to the current time. Disable Monitoring of Log Events older than the clear time.";

    internal const string ACTION_DESCRIPTION_SET_CLEAR_TIME_TO_END_OF_TODAY = "Set the clear time to the end of today. Disable Monitoring of Log Events for the remainder of the day.";

    internal const string ACTION_DESCRIPTION_SHOW_RUNTIME_DETAILS = "Show runtime details for the current Agent";

    /// <summary>
    /// States that clearing also drops the maximum duration, so the next sample sets a new
    /// high-water mark.
    /// </summary>
    internal const string ACTION_DESCRIPTION_CLEAR_STATISTICS = "Clear the statistics. This operation also removes the high-water mark (Max duration).";

    internal const string ACTION_DESCRIPTION_SHOW_DETAILS_FULL_INTERVAL = "Show details for the 'Full Interval' configuration.";

    internal const string ACTION_DESCRIPTION_EDIT_THRESHOLDS_FULL_INTERVAL = "Edit thresholds for the 'Full Interval' configuration.";

    internal const string ACTION_DESCRIPTION_SHOW_DETAILS_PARTIAL_INTERVAL = "Show details for the 'Partial Interval' configuration.";

    internal const string ACTION_DESCRIPTION_EDIT_PARTIAL_INTERVAL = "Edit the 'Partial Interval' configuration.";

    internal const string ACTION_DESCRIPTION_SHOW_DETAILS_MONTHLY_INTERVAL = "Show details for the 'Monthly Interval' configuration.";

    internal const string ACTION_DESCRIPTION_EDIT_MONTHLY_INTERVAL = "Edit the 'Monthly Interval' configuration";

    internal const string ACTION_DESCRIPTION_DISABLE_MONITORING_REMAINDER_PERIOD = "Disable Monitoring of Log Events for the remainder of the period.";

    internal const string ACTION_DESCRIPTION_DISPLAY_ACK_NAK_INFO = "Display essential information about this ACK/NAK configuration.";

    /// <summary>
    /// Missing NAKs are counted only where an ACK exists; delayed NAKs, in the next description,
    /// are those that arrived late for existing ACKs.
    /// </summary>
    internal const string ACTION_DESCRIPTION_SHOW_MISSING_NAKS = "Show a limited list of missing NAKs (ACKs must exist).";

    internal const string ACTION_DESCRIPTION_SHOW_DELAYED_NAKS = "Show a limited list of delayed NAKs for existing ACKs.";

    internal const string ACTION_DESCRIPTION_UPDATE_IGNORE_PREVIOUS_ERRORS = "Update the configuration to ignore previous errors.";

    /// <summary>
    /// Template names pair with the action names; for example, FullIntervalDetails and
    /// FullIntervalEdit back the Full Interval details and edit actions.
    /// </summary>
    internal const string TEMPLATE_COMMON_SCRIPTS = "_CommonScripts";
    internal const string TEMPLATE_NAVIGATE = "Navigate";
    internal const string TEMPLATE_AGENT = "Agent";

    internal const string TEMPLATE_ACK_NAK_DETAILS = "AckNakDetails";
    internal const string TEMPLATE_FULL_INTERVAL_DETAILS = "FullIntervalDetails";
    internal const string TEMPLATE_FULL_INTERVAL_EDIT = "FullIntervalEdit";
    internal const string TEMPLATE_PARTIAL_INTERVAL_DETAILS = "PartialIntervalDetails";
    internal const string TEMPLATE_PARTIAL_INTERVAL_EDIT = "PartialIntervalEdit";
    internal const string TEMPLATE_MONTHLY_INTERVAL_DETAILS = "MonthlyIntervalDetails";
    internal const string TEMPLATE_MONTHLY_INTERVAL_EDIT = "MonthlyIntervalEdit";

    internal const string TEMPLATE_ACK_NAK_MISSING_EVENTS = "AckNakMissingEvents";
    internal const string TEMPLATE_ACK_NAK_DELAYED_EVENTS = "AckNakDelayedEvents";
    internal const string TEMPLATE_EXCEPTION = "Exception";
}
