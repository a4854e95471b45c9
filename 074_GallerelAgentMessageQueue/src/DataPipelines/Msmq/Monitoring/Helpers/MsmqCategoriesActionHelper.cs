/*
 * Appends the MSMQ operator actions for one category to the caller's list, matching the category
 * name through MessageQueueHelper.Compare. Categories that match none of the names add nothing.
 * Both actions share one field list naming the resource, category and application.
 */
using Gallerel.Agent.MessageQueue.Helpers;
using Gallerel.Libraries.Agent.Dtos.Mustache;

namespace Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.Helpers;

/// <summary>
/// The operator actions of the MSMQ queue categories, beside the generated template actions: post
/// a message (private and public queues) and purge the queue (every queue category).
/// </summary>
public static class MsmqCategoriesActionHelper
{
    public static void AddActions(List<ActionDto> actions, string categoryName, MessageQueueHelper messageQueueHelper)
    {
        // The same list instance goes to both actions, so changing one action's Fields changes the
        // other's.
        var fields = new List<FieldDto>
        {
            new() { Name = "resourceName", FieldType = FieldTypeDto.String, Description = "Name of the resource" },
            new() { Name = "categoryName", FieldType = FieldTypeDto.String, Description = "Name of the category" },
            new() { Name = "applicationName", FieldType = FieldTypeDto.String, Description = "Name of the application" }
        };

        if (messageQueueHelper.Compare(categoryName, "MSMQ Private Queue") || messageQueueHelper.Compare(categoryName, "MSMQ Public Queue"))
        {
            // ActionId is a fixed GUID, so the action keeps the same id each time the list is
            // built.
            actions.Add(new ActionDto { ActionId = Guid.Parse("3C5F0F6E-2B1E-4C5B-9D0A-7A1E0F7C4D21"), Name = "PostMessage", DisplayName = "Post Message", Description = "Send a message to the queue", Method = "GET", Fields = fields });
        }

        // A private or public queue matches both checks and gets two actions, post then purge, in
        // that order.
        if (messageQueueHelper.Compare(categoryName, "MSMQ Private Queue") || messageQueueHelper.Compare(categoryName, "MSMQ Public Queue")
            || messageQueueHelper.Compare(categoryName, "MSMQ System Queue") || messageQueueHelper.Compare(categoryName, "MSMQ Journal Queue"))
        {
            actions.Add(new ActionDto { ActionId = Guid.Parse("8E2B6D44-0F3A-4E7C-B1A9-52D6C3E8F017"), Name = "PurgeQueue", DisplayName = "Purge Messages", Description = "Remove all messages currently on the queue", Method = "POST", Fields = fields });
        }
    }
}
