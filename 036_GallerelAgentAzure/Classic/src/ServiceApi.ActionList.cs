/*
 * Supplies the action menu of each monitored resource category. GetActions takes a category string
 * and returns new Action objects, each with a fixed ActionId, a Name, an HTTP method and the input
 * fields it carries. Names such as Details, Edit and History recur across categories, so only the
 * ActionId tells one category's action from another's. All actions carry the hidden resource,
 * category and application names, and the triggered Web Job's Run also carries a page. Actions
 * that change a resource at once use POST, while views and Edit-style pages use GET.
 */
using Newtonsoft.Json;
using Gallerel.Agent.Azure.Contracts;

using Gallerel.Agent.Azure.Models;
using Gallerel.Agent.Azure.WebJobs.Contracts;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;
using Gallerel.Libraries.Models.Generic.Mustache.Fields;
using Gallerel.Libraries.Service;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using Action = Gallerel.Libraries.Models.Generic.Mustache.Actions.Action;

namespace Gallerel.Agent.Azure
{
    public partial class ServiceApi : MonitoringAgentServiceApiBase, IAzureContract, IActionsWebJobsContract, IMonitorAgentService {

        /// <summary>
        /// Matches filter against 29 exact category strings. The match is ordinal and
        /// case-sensitive, so "storage - queue" matches nothing. A null or unknown filter returns
        /// an empty list, never null. Each call builds new Field and Action objects.
        /// </summary>
        public static List<Action> GetActions(string filter)
        {
            // These hidden fields hold the values an action needs to find its resource and are not
            // offered for input. The same three Field instances go into the Fields list of every
            // action built in this call, so changing one changes it in all of them.
            var resourceNameField = new Field { Name = "resourceName", FieldType = FieldType.Hidden, Description = "Name of the resource" };
            var categoryNameField = new Field { Name = "categoryName", FieldType = FieldType.Hidden, Description = "Name of the category" };
            var applicationNameField = new Field { Name = "applicationName", FieldType = FieldType.Hidden, Description = "Name of the application" };
            // This is the only field of type String here. Only RunWebJob lists it.
            var pageField = new Field { Name = "page", FieldType = FieldType.String, Description = "Page to show" };

            // This list is only filled by the matching case. Its order is the order the actions
            // are returned in.
            var actions = new List<Action>();

            // Each case adds its actions and breaks. No case falls through, and there is no
            // default, so an unmatched category adds nothing.
            switch (filter)
            {
                // A continuous Web Job returns four actions, in this order: Start, Stop, History
                // and Details.
                case "Web Job - Continuous":
                    {
                        // StartWebJob and StopWebJob use POST because they change the job's state.
                        // Their names differ from the plain Start and Stop of web sites and
                        // container apps.
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("0F7595D3-1333-45D5-BE77-FF0F86D034D2"),
                            DisplayName = "Start",
                            Name = "StartWebJob",
                            Description = "Start the Web Job",
                            Method = "POST",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });

                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("DBA2DDE4-7E79-4820-A017-9FA2A4F30D59"),
                            DisplayName = "Stop",
                            Name = "StopWebJob",
                            Description = "Stop the Web Job",
                            Method = "POST",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });

                        // The Name History is shared with triggered Web Jobs, functions, pipelines
                        // and failed pipeline runs. Each has its own ActionId.
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("EA13A764-1AA1-4DD5-9D23-992489868CCB"),
                            DisplayName = "History",
                            Name = "History",
                            Description = "Display Web Job history",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });

                        // Details appears in 25 of the 29 categories. It is missing only for blob
                        // containers, file shares, failed function executions and failed pipeline
                        // runs.
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("2DC14E7C-182A-4E47-80A3-CC4BDA764737"),
                            DisplayName = "Details",
                            Name = "Details",
                            Description = "Display Web Job details",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });
                        break;
                    }
                // A triggered Web Job returns Run, History, Details and Edit. It has no Start or
                // Stop, unlike the continuous kind.
                case "Web Job - Triggered":
                    {
                        // RunWebJob is the only action with four fields: the three hidden names
                        // plus page.
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("D8D33830-C149-444E-A196-28F2F961BD9D"),
                            DisplayName = "Run",
                            Name = "RunWebJob",
                            Description = "Run the Web Job",
                            Method = "POST",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField, pageField }
                        });

                        // This History differs from the continuous job's History only in its
                        // ActionId and description. The Name and fields are the same.
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("DEE0A851-7A7E-47CE-9941-BEB7AC67B30B"),
                            DisplayName = "History",
                            Name = "History",
                            Description = "Display the Web Job history",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });

                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("4B92B8FA-E3D6-4A9E-8A76-AB936D0880BA"),
                            DisplayName = "Details",
                            Name = "Details",
                            Description = "Display the Web Job details",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });

                        // Edit uses GET like the views. The thresholds it concerns are the
                        // triggered Web Job's run duration and time span limits.
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("A48711D0-0AC5-490C-B474-FF06C258F6F9"),
                            DisplayName = "Edit",
                            Name = "Edit",
                            Description = "Edit monitoring thresholds for the triggered Web Job",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });
                        break;
                    }
                // A storage account offers only Details. Its blob containers, file shares and
                // queues have their own category strings below.
                case "Storage Account":
                    {
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("E709EE3A-022C-4BAB-A405-C109468A19A2"),
                            DisplayName = "Details",
                            Name = "Details",
                            Description = "View details for the Storage Account",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });
                        break;
                    }
                // A blob container returns List Blobs and Edit, with no Details action.
                case "Storage - Blob Container":
                    {
                        // ListFiles is also the Name used for file shares and queue messages. The
                        // category tells the three listings apart.
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("9BE0944B-E81E-4C97-8985-F4B9B4EB16E5"),
                            DisplayName = "List Blobs",
                            Name = "ListFiles",
                            Description = "View Blobs in paged list",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });

                        // This Edit concerns the container's age, filter and size settings.
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("C9D81260-9644-4859-BB8A-802BC2B87A9C"),
                            DisplayName = "Edit",
                            Name = "Edit",
                            Description = "Edit monitoring thresholds for the Blob container",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });
                        break;
                    }
                // A file share returns List Files and Edit, the same pair of Names as a blob
                // container but with other ActionIds.
                case "Storage - File Share":
                    {
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("1B06E2F1-56ED-43AC-BEA1-002F3A7BFF29"),
                            DisplayName = "List Files",
                            Name = "ListFiles",
                            Description = "View Files in paged list",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });

                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("89277112-3781-4C50-900A-CA03966FB594"),
                            DisplayName = "Edit",
                            Name = "Edit",
                            Description = "Edit monitoring thresholds for the file share",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });
                        break;
                    }
                // A queue returns three actions: List Messages, Edit and Details.
                case "Storage - Queue":
                    {
                        // Messages are listed under the Name ListFiles, which is shared with blob
                        // and file listings, although the display name says messages.
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("DF085F54-91B9-4820-AC74-218C5F2684E9"),
                            DisplayName = "List Messages",
                            Name = "ListFiles",
                            Description = "View Messages from the queue in a paged list",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });

                        // Edit concerns the queue's monitoring thresholds.
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("0F3B67FD-05C5-47BA-A63F-28C89F468CAB"),
                            DisplayName = "Edit",
                            Name = "Edit",
                            Description = "Edit monitoring thresholds for the queue",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });

                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("EE04E922-760D-4961-8548-C6F3519310A9"),
                            DisplayName = "Details",
                            Name = "Details",
                            Description = "View details for the queue",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });
                        break;
                    }
                // A function returns seven actions, the most of any category in this list: Enable,
                // Disable, View history, Details, Edit, Manage Keys and Test Function.
                case "Function":
                    {
                        // Enable and Disable are the function's only POST actions. Everything else
                        // it offers uses GET.
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("73EEBBBB-93C4-4102-8D00-D4EA20F25EAA"),
                            DisplayName = "Enable",
                            Name = "Enable",
                            Description = "Enable the function",
                            Method = "POST",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });

                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("50AFE49B-F45C-43F6-94DD-15437835AFFA"),
                            DisplayName = "Disable",
                            Name = "Disable",
                            Description = "Disable the function",
                            Method = "POST",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });

                        // The display text is "View history", while the Name is History, as for
                        // Web Jobs and pipelines.
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("DCCB4411-527E-4441-9F25-4394931A3345"),
                            DisplayName = "View history",
                            Name = "History",
                            Description = "Display the function history",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });

                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("4ADEEB8A-F007-4BC9-83D0-A1CFD0C28FFB"),
                            DisplayName = "Details",
                            Name = "Details",
                            Description = "View details for the function",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });

                        // Edit concerns the function's monitoring thresholds, not its code or
                        // configuration.
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("06240EB0-3FA5-46D6-9C86-5C663998959F"),
                            DisplayName = "Edit",
                            Name = "Edit",
                            Description = "Edit monitoring thresholds for the function",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });

                        // ManageFunctionKeys uses GET even though it concerns the function's keys.
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("E24517DE-53F6-4FFA-A973-E171BC63FA74"),
                            DisplayName = "Manage Keys",
                            Name = "ManageFunctionKeys",
                            Description = "Manage Keys for the function",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });

                        // TestFunction uses GET. The invocation itself is not part of this list.
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("2F18F121-56B3-43F7-A08E-EF470EC2041A"),
                            DisplayName = "Test Function",
                            Name = "TestFunction",
                            Description = "Test Function(Invoke)",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });
                        break;
                    }

                // Failed executions form their own category, apart from the function itself. They
                // offer a listing and a clear, and no Details.
                case "Function - Failed Execution":
                    {
                        // The listing covers the failed executions inside the lookback period
                        // currently in force.
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("0E1D60E7-34BA-4A2F-8879-9CB0311D0211"),
                            DisplayName = "List failed executions",
                            Name = "ListFailedFunctions",
                            Description = "List the failed executions according to current look back period",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });

                        // ClearAllFailedFunctions uses POST because it changes which earlier
                        // failures are counted.
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("7EDCF990-3171-4184-944E-0E4363993DE7"),
                            DisplayName = "Clear failed executions",
                            Name = "ClearAllFailedFunctions",
                            Description = "Ignore all the previous failed executions",
                            Method = "POST",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });

                        break;
                    }
                // A resource group offers only Details.
                case "Resource Group":
                    {
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("E44709A0-4E01-4289-B32C-F71011B0983B"),
                            DisplayName = "Details",
                            Name = "Details",
                            Description = "View details for the Resource group",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });
                        break;
                    }
                // A subscription offers only Details.
                case "Azure Subscription":
                    {
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("E6508F30-838C-443D-8176-871DCED70861"),
                            DisplayName = "Details",
                            Name = "Details",
                            Description = "View details for the Subscription",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });
                        break;
                    }

                // A web app returns Details, Start and Stop. Start and Stop are POST.
                case "Web Site - Web App":
                    {
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("9F96DA46-E354-4EF4-96AB-47F36299ACB3"),
                            DisplayName = "Details",
                            Name = "Details",
                            Description = "View details for the Web Site",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });

                        // The plain Names Start and Stop are shared with function apps and
                        // container apps. Only the ActionId differs.
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("D1EE663A-398A-4A6B-9AF8-1BC27B6D7EF7"),
                            DisplayName = "Start",
                            Name = "Start",
                            Description = "Start the Web Site",
                            Method = "POST",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });

                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("778CC0C9-A906-4651-8D9E-739F12138838"),
                            DisplayName = "Stop",
                            Name = "Stop",
                            Description = "Stop the Web Site",
                            Method = "POST",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });
                        break;
                    }

                // A function app returns the same three Names as a web app, with its own ActionIds
                // and descriptions.
                case "Web Site - Function App":
                    {
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("D5992603-4294-4013-922E-F55E8D4F6E66"),
                            DisplayName = "Details",
                            Name = "Details",
                            Description = "View details for the Functions Web Site",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });

                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("F656D7F6-6FAE-4389-B432-9C4F51411BEF"),
                            DisplayName = "Start",
                            Name = "Start",
                            Description = "Start the Functions Web Site",
                            Method = "POST",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });

                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("4644E829-2BC4-4B43-AE37-F321D245941B"),
                            DisplayName = "Stop",
                            Name = "Stop",
                            Description = "Stop the Functions Web Site",
                            Method = "POST",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });
                        break;
                    }

                // An Event Hub returns Details and Post.
                case "Event Hub":
                    {
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("272AD754-998E-4FC5-B68F-0539406EA398"),
                            DisplayName = "Details",
                            Name = "Details",
                            Description = "View details for the Event Hub Namespace",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });

                        // PostToEventHubPage uses GET. It is listed here without a message field,
                        // since its fields are the same three hidden names as every other action.
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("FB1D131A-F782-4283-9A21-9A7751E11A79"),
                            DisplayName = "Post",
                            Name = "PostToEventHubPage",
                            Description = "Send message to the Event Hub",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });
                        break;
                    }

                // An Event Hub namespace offers only Details. Its Name and fields match the Event
                // Hub's Details, and only the ActionId differs.
                case "Event Hub - Namespace":
                    {
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("247D927F-E2FF-4491-B44E-740DC70B1B38"),
                            DisplayName = "Details",
                            Name = "Details",
                            Description = "View details for the Event Hub Namespace",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });
                        break;
                    }

                // An Event Grid topic offers only Details.
                case "Event Grid Topic":
                    {
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("E3E0E0CD-24E0-4F1C-B423-9D06B357E59C"),
                            DisplayName = "Details",
                            Name = "Details",
                            Description = "View details for the Event Grid Topic",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });
                        break;
                    }

                // A topic subscription is a separate category from its topic, and it too offers
                // only Details.
                case "Event Grid Topic Subscription":
                    {
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("F641FD41-9FE5-4227-9409-55F29F15456B"),
                            DisplayName = "Details",
                            Name = "Details",
                            Description = "View details for the Event Grid Topic Subscription",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });
                        break;
                    }


                // Application Insights returns Details, Edit and Execute Query.
                case "Application Insights":
                    {
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("BD1F49B0-05C2-446B-9CEC-6C1D0E781BA4"),
                            DisplayName = "Details",
                            Name = "Details",
                            Description = "View details for the Application Insights instance",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });

                        // Edit here concerns this instance's configuration rather than thresholds.
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("319FE3FC-52E9-4F3E-9CFA-B59B4BD5437A"),
                            DisplayName = "Edit",
                            Name = "Edit",
                            Description = "Edit configuration for this Application Insights instance",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });

                        // SelectAIQueryToExecute uses GET. It is the only action here about Kusto
                        // queries, and it carries no query text of its own.
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("E94DF48C-943F-4049-B3E3-B8B7EF023D3C"),
                            DisplayName = "Execute Query",
                            Name = "SelectAIQueryToExecute",
                            Description = "Execute a pre-defined Kusto query",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });
                        break;
                    }

                // An API Management service returns Details and Create Logger.
                case "API Management Service":
                    {
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("A994332B-94F2-4638-9516-3EFEBB91D980"),
                            DisplayName = "Details",
                            Name = "Details",
                            Description = "View details for the API Management service instance",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });

                        // The logger action is named just Create, a Name no other category uses.
                        // It is a GET, like the other form-style actions.
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("EEC0FFDB-9D15-4AFF-A0C9-0F48C14194F4"),
                            DisplayName = "Create Logger",
                            Name = "Create",
                            Description = "Create new Event Hub Logger for this API Management service instance",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });
                        break;
                    }

                // An API of an API Management service returns Details, Test API and Edit.
                case "API Management Service - API":
                    {
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("BAEDFBDE-69BE-415E-A6B9-644D5952270C"),
                            DisplayName = "Details",
                            Name = "Details",
                            Description = "View details for the API",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });

                        // TestApi uses GET and carries only the three hidden names.
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("D4528DF8-B465-4568-BBC3-DB07C8B9E4A9"),
                            DisplayName = "Test API",
                            Name = "TestApi",
                            Description = "Invoke API operations the specified API",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });

                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("0A827246-0774-4D32-A066-04FBDB8D9106"),
                            DisplayName = "Edit",
                            Name = "Edit",
                            Description = "Edit entry",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });
                        break;
                    }
                // An API Management certificate returns Details and Edit. It is a separate
                // category from the App Service certificate below.
                case "API Management Service - Certificate":
                    {
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("B5D4D697-892A-4745-9EF9-DFEBB0A45C38"),
                            DisplayName = "Details",
                            Name = "Details",
                            Description = "View details for API Management Service Certificate",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });

                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("536D0ABA-3EA3-4518-92F3-1A9CB7F212D7"),
                            DisplayName = "Edit",
                            Name = "Edit",
                            Description = "Edit monitoring thresholds",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });
                        break;
                    }

                // An App Service certificate returns Details and Edit, with the same Names as the
                // API Management certificate but other ActionIds.
                case "Certificate":
                    {
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("4C113605-2B55-4AB5-9D55-D0B4E4397CE7"),
                            DisplayName = "Details",
                            Name = "Details",
                            Description = "View details for Azure Certificate",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });

                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("70B83DCA-6F0C-46EE-80D6-5992B36E7319"),
                            DisplayName = "Edit",
                            Name = "Edit",
                            Description = "Edit monitoring thresholds",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });
                        break;
                    }


                // An API Management logger returns three actions: Details, Edit and Delete.
                case "API Management Service - Logger":
                    {
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("CE8E09D1-15A3-4DD1-8160-DCC06AB38E29"),
                            DisplayName = "Details",
                            Name = "Details",
                            Description = "View details for the API Management Service Logger",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });

                        // This Edit concerns the logger's properties rather than monitoring
                        // thresholds.
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("76E69524-168E-4746-988F-945BA4644DF2"),
                            DisplayName = "Edit",
                            Name = "Edit",
                            Description = "Edit properties for the API Management Service Logger",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });

                        // Delete is a POST, and no other category offers it.
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("AD385EE2-794B-49DE-A653-8248FDAF0520"),
                            DisplayName = "Delete",
                            Name = "Delete",
                            Description = "Delete Logger",
                            Method = "POST",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });
                        break;
                    }

                // A Data Factory offers only Details. Its pipelines have their own category.
                case "Data Factory":
                    {
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("B802A04C-05A8-40B6-8149-C8C22FAD9825"),
                            DisplayName = "Details",
                            Name = "Details",
                            Description = "View details for the Data Factory",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });
                        break;
                    }
                // A pipeline returns Details, Edit and History.
                case "Data Factory Pipeline":
                    {
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("CA313CA4-2A0B-4E15-B432-66A518176D38"),
                            DisplayName = "Details",
                            Name = "Details",
                            Description = "View details for the Data Factory Pipeline",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });

                        // Edit concerns the pipeline's monitoring thresholds.
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("D2678959-CCAF-43C5-BF54-B0805F5F9358"),
                            DisplayName = "Edit",
                            Name = "Edit",
                            Description = "Edit monitoring thresholds for the Data Factory Pipeline",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });

                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("6C0C4F0E-41AF-49E8-8C2B-2F7F0CF439C6"),
                            DisplayName = "History",
                            Name = "History",
                            Description = "Show historical runs",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });
                        break;
                    }
                // Failed pipeline runs form their own category, with a view of the failed runs and
                // an ignore action, and no Details.
                case "Data Factory Pipeline - Failed Run":
                    {
                        // This view reuses the Name History, with the display text "View failed
                        // runs", and covers the current lookback period.
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("EF201D43-88C2-4F73-8F91-8C8BCD2C3B75"),
                            DisplayName = "View failed runs",
                            Name = "History",
                            Description = "View failed pipeline runs within the current lookback period",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });


                        // This is a POST, because it changes which earlier failed runs are
                        // counted. Its Name is the only one here with a category prefix.
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("C02E9E66-074C-4B10-B0CB-404C070A516A"),
                            DisplayName = "Ignore previous runs",
                            Name = "DataFactory_Pipeline_IgnorePreviousFailedRuns",
                            Description = "Ignore previous pipeline runs",
                            Method = "POST",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });
                        break;
                    }
                // An App Registration returns Details and Edit.
                case "App Registration":
                    {
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("AB6348B0-BCC6-471B-AFE7-4946D8BD6D81"),
                            DisplayName = "Details",
                            Name = "Details",
                            Description = "View details for this App Registration",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });

                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("69243B53-6A7B-4921-AA53-7FE77E4AF0D6"),
                            DisplayName = "Edit",
                            Name = "Edit",
                            Description = "Edit monitoring thresholds for this App Registration",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });
                        break;
                    }
                // A Key Vault returns Details and Edit.
                case "Key Vault":
                    {
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("39AE3C72-1214-4344-A284-A8AE0D4B86A7"),
                            DisplayName = "Details",
                            Name = "Details",
                            Description = "View details for this Key Vault",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });

                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("53F3D154-D0BD-4D11-9AC8-FA24A5396E43"),
                            DisplayName = "Edit",
                            Name = "Edit",
                            Description = "Edit monitoring thresholds for this Key vault",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });
                        break;
                    }
                // A container app returns Details, Start and Stop, the same Names and methods as a
                // web app.
                case "Container App":
                    {
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("0DC17A83-50B5-4D19-B0AB-CE3F888FD140"),
                            DisplayName = "Details",
                            Name = "Details",
                            Description = "View details for the Container App",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });

                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("19E90A79-F455-4912-991B-D70EC94E20D0"),
                            DisplayName = "Start",
                            Name = "Start",
                            Description = "Start the Container App",
                            Method = "POST",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });

                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("0242D6F7-9512-4D29-A991-49E8D92530F5"),
                            DisplayName = "Stop",
                            Name = "Stop",
                            Description = "Stop the Container App",
                            Method = "POST",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });
                        break;
                    }
                // A container app environment offers only Details.
                case "Container App - Environment":
                    {
                        actions.Add(new Action
                        {
                            ActionId = Guid.Parse("DF2C88EC-695F-467C-A022-6B290C391484"),
                            DisplayName = "Details",
                            Name = "Details",
                            Description = "View details for Container App Environment",
                            Method = "GET",
                            Fields = new List<Field>() { resourceNameField, categoryNameField, applicationNameField }
                        });
                        break;
                    }

            }

            // The list is new on each call, so callers may change it freely. It is empty when no
            // case matched.
            return actions;
        }
    }
}
