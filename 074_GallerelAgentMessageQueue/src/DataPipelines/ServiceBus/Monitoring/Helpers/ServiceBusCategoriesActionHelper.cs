/*
 * Appends the management actions offered for a Service Bus category to the caller's list. Topics
 * get Enable and Disable. Topic subscriptions and queues also get purge, dead-letter purge and
 * dead-letter acknowledgment actions, and queues also get a resubmit-all action. The category is
 * matched by three independent checks through MessageQueueHelper.Compare. Every action carries the
 * same three input fields, which name the resource, the category and the application.
 */
using Gallerel.Agent.MessageQueue.Helpers;
using Gallerel.Libraries.Agent.Dtos.Mustache;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Helpers
{
    public static class ServiceBusCategoriesActionHelper
    {
        /// <summary>
        /// The method only appends, so entries already in actions are kept. A category that matches
        /// none of the three names adds nothing, and in that case a null actions list is never
        /// touched.
        /// </summary>
        public static void AddActions(List<ActionDto> actions, string categoryName, MessageQueueHelper messageQueueHelper)
        {
            var resourceNameFieldDto = new FieldDto { Name = "resourceName", FieldType = FieldTypeDto.String, Description = "Name of the resource" };
            var categoryNameFieldDto = new FieldDto { Name = "categoryName", FieldType = FieldTypeDto.String, Description = "Name of the category" };
            var applicationNameFieldDto = new FieldDto { Name = "applicationName", FieldType = FieldTypeDto.String, Description = "Name of the application" };

            // One list instance is assigned to every ActionDto built here, so changing Fields on
            // one action changes it for all actions from the same call.
            var fields = new List<FieldDto> { resourceNameFieldDto, categoryNameFieldDto, applicationNameFieldDto };

            // The three checks are not chained with else, so a category that Compare matches
            // against more than one name receives each matching group of actions.
            if (messageQueueHelper.Compare(categoryName, "Service Bus Topic"))
            {
                // ActionIds are fixed literals, so each action has the same identifier on every
                // call. A Name such as Enable recurs across categories, but its ActionId differs
                // per category, so callers can't tell actions apart by Name alone.
                actions.Add(new ActionDto { ActionId = Guid.Parse("94C6CF91-9C05-468E-812C-A614BBF57DD3"), Name = "Enable", DisplayName = "Enable", Description = "Enable topic", Method = "POST", Fields = fields });
                actions.Add(new ActionDto { ActionId = Guid.Parse("6BA607DE-D259-4D9A-AFCB-111298837876"), Name = "Disable", DisplayName = "Disable", Description = "Disable topic", Method = "POST", Fields = fields });
            }

            if (messageQueueHelper.Compare(categoryName, "Service Bus Topic Subscription"))
            {
                actions.Add(new ActionDto { ActionId = Guid.Parse("30E0D27D-B756-4F58-AF0C-690658F02C95"), Name = "Enable", DisplayName = "Enable", Description = "Enable the Service Bus Topic Subscription", Method = "POST", Fields = fields });

                actions.Add(new ActionDto { ActionId = Guid.Parse("A29A0490-4798-42F4-9070-1C95AB6850CC"), Name = "Disable", DisplayName = "Disable", Description = "Disable the Service Bus Topic Subscription", Method = "POST", Fields = fields });

                actions.Add(new ActionDto { ActionId = Guid.Parse("7AFFB906-F914-42DD-A803-BF37EE1AD690"), Name = "Purge", DisplayName = "Purge Messages", Description = "Remove all active messages currently on the Subscription (Not including Dead Letter)", Method = "POST", Fields = fields });
                actions.Add(new ActionDto { ActionId = Guid.Parse("C4B37690-517D-4902-A9A7-A904589147CA"), Name = "PurgeDeadLetter", DisplayName = "Purge Dead Letter", Description = "Remove all messages currently on the Dead Letter Subscription", Method = "POST", Fields = fields });
                // The setIgnoreDatetime action carries the acknowledgment: per its description,
                // dead-letter messages older than the moment it runs report Warning and later ones
                // report Error.
                actions.Add(new ActionDto { ActionId = Guid.Parse("D3A9E2B1-4F6B-4F2F-9C8B-2A4E5B6C7D88"), Name = "setIgnoreDatetime", DisplayName = "Acknowledge dead-letter messages up until now", Description = "Dead-letter messages before now report Warning instead of Error. Newer dead-letters will trigger Error alerts.", Method = "POST", Fields = fields });
            }

            if (messageQueueHelper.Compare(categoryName, "Service Bus Queue"))
            {
                actions.Add(new ActionDto { ActionId = Guid.Parse("5C72E32D-C25B-4034-8AE1-F714CAD813DE"), Name = "Enable", DisplayName = "Enable", Description = "Enable queue", Method = "POST", Fields = fields });
                actions.Add(new ActionDto { ActionId = Guid.Parse("18EB6BE8-0492-4199-8F13-888C183230EA"), Name = "Disable", DisplayName = "Disable", Description = "Disable queue", Method = "POST", Fields = fields });

                actions.Add(new ActionDto { ActionId = Guid.Parse("AC54E297-5EB8-4212-856D-AB45C870621C"), Name = "Purge", DisplayName = "Purge Messages", Description = "Remove all active messages currently on the Queue (Not including Dead Letter)", Method = "POST", Fields = fields });
                actions.Add(new ActionDto { ActionId = Guid.Parse("BFB041A8-FDD6-46F0-A2EA-74A4185827E1"), Name = "PurgeDeadLetter", DisplayName = "Purge Dead Letter", Description = "Remove all messages currently on the Dead Letter sub queue", Method = "POST", Fields = fields });
                // This resubmit action is declared with the GET method, while every other action
                // here uses POST.
                actions.Add(new ActionDto { ActionId = Guid.Parse("E6CF1604-BE91-4B01-A27D-33B6F8F0CCBB"), Name = "ResubmitAllDeadLetterMessages", DisplayName = "Resubmit and Delete All Dead Letter Messages", Description = "Resubmit All Dead Letter Messages and remove them from DLQ", Method = "GET", Fields = fields });
                actions.Add(new ActionDto { ActionId = Guid.Parse("F1B2C3D4-E5F6-4711-8899-AABBCCDDEEFF"), Name = "setIgnoreDatetime", DisplayName = "Acknowledge dead-letter messages up until now", Description = "Dead-letter messages before now report Warning instead of Error. New dead-letter messages will trigger Error alerts.", Method = "POST", Fields = fields });
            }
        }
    }
}
