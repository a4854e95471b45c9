/*
 * Appends the remote actions for one Non-Events category name to a list the caller supplies. Three
 * flags come from the name first. Partial covers the four partial-interval names, interval adds
 * Full and Monthly Interval, and monitored adds ACK/NAK to every interval name. The switch adds
 * actions that belong to a single category, and the flags then add the shared ones, so one
 * category can collect actions from both. Every action carries the same three string fields naming
 * the resource, category and application.
 */
using Gallerel.Agent.NonEvents.Models;
using Gallerel.Libraries.Agent.Dtos.Mustache;

namespace Gallerel.Agent.NonEvents.Controllers;

/// <summary>
/// The remote actions of the Non-Events categories that the generated base controller does not list
/// (it lists Details for 'AI Diagnostics' and Details and Edit for 'Full Interval'). Each action is
/// a route of <see cref="ActionsController"/>; the category name must match exactly, as in the base.
/// </summary>
internal static class NonEventsCategoriesActionHelper
{
    /// <summary>
    /// These are the four names that share the 'Partial Interval' Details and Edit actions.
    /// </summary>
    private static readonly string[] PartialIntervalCategories =
    [
        NonEventsCategoryName.PartialInterval,
        NonEventsCategoryName.PartialIntervalMultipleDays,
        NonEventsCategoryName.PartialIntervalSlidingWindow,
        NonEventsCategoryName.PartialIntervalSlidingWindowMultipleDays
    ];

    public static void AddActions(List<ActionDto> actions, string? categoryName)
    {
        // A name outside all the constants sets no flag and matches no case, so the list is left
        // unchanged.
        var isPartial = PartialIntervalCategories.Contains(categoryName);
        var isInterval = categoryName is NonEventsCategoryName.FullInterval or NonEventsCategoryName.MonthlyInterval || isPartial;
        var isMonitored = isInterval || categoryName == NonEventsCategoryName.AckNak;

        // Example: 'Monthly Interval' gets Details and Edit here, then Diagnose and the four Log
        // View and clear actions, seven in all. 'ACK/NAK' gets four here plus the four monitored
        // ones, eight in all. 'Full Interval' gets nothing here, only Diagnose and the four
        // monitored actions.
        switch (categoryName)
        {
            case NonEventsCategoryName.NonEvents:
                Add(actions, "8409160c-4887-4b80-b2d2-e52cd8961cc3", "DetailsNonEvents", "Details", "Show the run-time statistics of the Non-Events agent: the query durations of its Non-Event and ACK/NAK configurations.", "GET");
                Add(actions, "3ea501cb-1933-4ba1-b64b-138c114d5daf", "cleardurationstatistics", "Clear statistics", "Clear the collected query duration statistics.", "POST");
                break;

            // This case matches the literal name and sets no flag, so 'AI Diagnostics' gets only
            // Clear.
            case "AI Diagnostics":
                Add(actions, "cba96acc-4c6d-43d0-91cb-f57e9e88a03c", "clearaidiagnostics", "Clear", "Clear the AI Diagnostics error state.", "POST");
                break;

            case NonEventsCategoryName.MonthlyInterval:
                Add(actions, "5fb95ea0-2365-4aed-a051-f670a25db721", "DetailsMonthlyInterval", "Details", "Show details for the 'Monthly Interval' configuration.", "GET");
                Add(actions, "65125738-13cb-4e34-bff4-23e5dfd266e7", "EditMonthlyInterval", "Edit", "Edit the 'Monthly Interval' configuration.", "GET");
                break;

            case NonEventsCategoryName.AckNak:
                Add(actions, "a3db967d-d0d9-4e1a-96a0-89208b23cc8f", "DetailsAckNak", "Details", "Show details for the 'ACK/NAK' configuration.", "GET");
                Add(actions, "3912466e-50af-4fc1-97b1-c3dd7aa450e9", "ShowMissingAckNaks", "Show missing", "Show the correlation groups whose expected acknowledgement is missing.", "GET");
                Add(actions, "f9d2b18a-0da0-4e6a-b66d-c52ed19ad97a", "ShowDelayedAckNaks", "Show delayed", "Show the correlation groups whose acknowledgement arrived late.", "GET");
                Add(actions, "28222bea-8083-4e2d-9c62-70ec2dc6fc2f", "DiagnoseAckNakLogEvents", "Diagnose", "Show every event the Log View search returns for the configuration and how the agent evaluates it.", "GET");
                break;
        }

        // All four partial-interval names map to the same DetailsPartialInterval and
        // EditPartialInterval routes.
        if (isPartial)
        {
            Add(actions, "d7845047-fe3a-4c55-aa73-909ae5b6b8fd", "DetailsPartialInterval", "Details", "Show details for the 'Partial Interval' configuration.", "GET");
            Add(actions, "cee5f77b-79a0-4578-b74d-941dd2829337", "EditPartialInterval", "Edit", "Edit the 'Partial Interval' configuration.", "GET");
        }

        // 'ACK/NAK' is excluded here; its own Diagnose comes from the switch, under a different
        // route.
        if (isInterval)
        {
            Add(actions, "4852b6be-8eae-4593-8303-9f504d74e454", "DiagnoseNonEventLogEvents", "Diagnose", "Run what the agent's next query would run, and show the counted span and its verdict.", "GET");
        }

        // Both clear actions are POST, like the other actions that change state in this helper;
        // the actions that only show something are GET.
        if (isMonitored)
        {
            Add(actions, "d5e79c39-3132-45c9-9d28-950220e2b1b1", "ShowLogView", "Show Log View", "Show the Log View search of the configuration.", "GET");
            Add(actions, "6e12ee05-6295-4e79-aac0-903ca4571110", "OpenLogViewNewTab", "Open Log View in a new tab", "Open the Log View search of the configuration in a new tab.", "GET");
            Add(actions, "227eb42c-4357-4cec-a431-dd6e1c52f91d", "ClearAllFailed", "Clear all failed", "Stop evaluating the events logged before now.", "POST");
            Add(actions, "52df570c-a621-4461-aa20-a6177620c1a4", "ClearAllFailedToday", "Clear all failed today", "Stop evaluating the events logged before the end of today.", "POST");
        }
    }

    /// <summary>
    /// Guid.Parse throws FormatException on a malformed id, so every id literal passed in must stay
    /// a valid GUID.
    /// </summary>
    private static void Add(List<ActionDto> actions, string actionId, string name, string displayName, string description, string method)
    {
        // A new field list is built for each action, so no two actions share one list.
        actions.Add(new ActionDto
        {
            ActionId = Guid.Parse(actionId),
            Name = name,
            DisplayName = displayName,
            Description = description,
            Method = method,
            Fields =
            [
                new FieldDto { Name = "resourceName", FieldType = FieldTypeDto.String, Description = "Name of the Resource" },
                new FieldDto { Name = "categoryName", FieldType = FieldTypeDto.String, Description = "Name of the Category" },
                new FieldDto { Name = "applicationName", FieldType = FieldTypeDto.String, Description = "Name of the Application" }
            ]
        });
    }
}
