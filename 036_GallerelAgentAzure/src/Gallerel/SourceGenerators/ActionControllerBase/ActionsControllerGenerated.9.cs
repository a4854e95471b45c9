/*
 * Lists the operator actions available for each resource category, and wraps the results of two
 * overridable site-settings save hooks in a versioned collection envelope. GetActions builds three
 * hidden default fields, matches the category string against fixed literals and appends that
 * category's actions, all sharing one field list. Each private save handler awaits its protected
 * virtual hook and turns any exception from the hook into a 500 carrying only the message. On
 * success it returns 200 with a one-item collection stamped with the request URL and the assembly
 * file version. Without an override, each hook throws NotImplementedException, which surfaces as
 * that 500.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;

using Gallerel.Libraries.Agent.Dtos.Mustache;

using System;
using System.Collections.Generic;

using Dtos = Gallerel.Libraries.Agent.Dtos;

namespace Gallerel.SourceGenerators.ActionControllerBase
{
    /// <summary>
    /// Base class for actions controllers (code-generated)
    /// </summary>
    public abstract partial class ActionsControllerGenerated : Libraries.Agent.Controllers.ActionsControllerBase
    {                
        /// <summary>
        /// Handler for the function-app settings save: await the hook, map a hook failure to 500,
        /// otherwise wrap the result. Only exceptions thrown while awaiting the hook are caught. A
        /// failure while building the envelope afterwards, such as reading the display URL or the
        /// assembly file version, is not caught here and propagates to the caller.
        /// </summary>
        private async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Dtos.ApiCollection.ApiCollectionDto>> SaveWebSiteFunctionApp(Dtos.Actions.ActionPostRequestDto data)
        {
            // Declared outside the try so the envelope can read it. The catch always returns, so
            // this is assigned on every path that reaches the envelope.
            object resultData;

            try
            {
                // The posted DTO is passed to the hook unchanged. Whatever object the hook
                // returns, including null, becomes the Data of the single collection item.
                resultData = await this.SaveWebSiteFunctionAppAsync(data);
            }
            catch (Exception e)
            {
                // Only the exception text goes back, with status 500 and no stack trace or
                // exception type. When a derived class has not overridden the hook, the value
                // returned is the text SaveWebSiteFunctionAppAsync, from the nameof argument of
                // the base hook.
                return StatusCode(StatusCodes.Status500InternalServerError, e.Message);
            }

            // The envelope always holds exactly one item. Href is the full display URL of the
            // current request, combining scheme, host, path base, path and query. Version is the
            // file version of the assembly defining the runtime type returned by GetType(), so a
            // derived controller in another assembly reports its own assembly's version, not this
            // base class's.
            var apiResult = new Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new Dtos.ApiCollection.CollectionDto()
                {
                    Items = [new Dtos.ApiCollection.ItemDto()
            {
                // Data is typed object, so the hook's result is carried as is and its shape is
                // left to serialization.
                Data = resultData
            }],
                    Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(GetType()).Location).FileVersion
                }
            };

            // A 200 result whose value is the envelope built above.
            return Ok(apiResult);
        }

        /// <summary>
        /// SaveWebSiteFunctionAppAsync - Meant to be overridden where defined.
        /// </summary>
        protected virtual System.Threading.Tasks.Task<object> SaveWebSiteFunctionAppAsync(Dtos.Actions.ActionPostRequestDto data)
        {
            // The exception message is the method name. The handler above returns that name as the
            // 500 body whenever a derived class leaves this hook unimplemented.
            throw new NotImplementedException(nameof(SaveWebSiteFunctionAppAsync));
        }
        /// <summary>
        /// Same flow as SaveWebSiteFunctionApp, but bound to the web-app hook. The envelope and
        /// error mapping are written out separately in both handlers, so a change to one must be
        /// repeated in the other to keep their responses alike.
        /// </summary>
        private async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Dtos.ApiCollection.ApiCollectionDto>> SaveWebSiteWebApp(Dtos.Actions.ActionPostRequestDto data)
        {
            // Assigned only inside the try; the returning catch guarantees it is set once the
            // envelope is built.
            object resultData;

            try
            {
                // The request DTO is forwarded untouched, and the hook's returned object, null
                // included, becomes the item's Data.
                resultData = await this.SaveWebSiteWebAppAsync(data);
            }
            catch (Exception e)
            {
                // Any hook failure ends here as a 500 carrying only the message text. This
                // includes the NotImplementedException thrown by the base hook, in which case the
                // text is SaveWebSiteWebAppAsync.
                return StatusCode(StatusCodes.Status500InternalServerError, e.Message);
            }

            // Same envelope as the function-app handler: one item, Href from the current request's
            // display URL, and Version from the file version of the runtime type's assembly.
            var apiResult = new Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new Dtos.ApiCollection.CollectionDto()
                {
                    Items = [new Dtos.ApiCollection.ItemDto()
            {
                // The hook result is stored without conversion; Data is typed object.
                Data = resultData
            }],
                    Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(GetType()).Location).FileVersion
                }
            };

            // Returned with status 200 only when the hook completed without throwing.
            return Ok(apiResult);
        }

        /// <summary>
        /// SaveWebSiteWebAppAsync - Meant to be overridden where defined.
        /// </summary>
        protected virtual System.Threading.Tasks.Task<object> SaveWebSiteWebAppAsync(Dtos.Actions.ActionPostRequestDto data)
        {
            // Throwing instead of returning a default keeps an unimplemented save from being
            // reported as a success; the handler turns it into a 500.
            throw new NotImplementedException(nameof(SaveWebSiteWebAppAsync));
        }

        /// <summary>
        /// The result depends only on categoryName, and a fresh List is built on every call, so
        /// changing the returned list cannot affect later calls. An empty, null, unknown or
        /// differently cased category matches no block and yields an empty list, never null. With
        /// the default empty-string argument, the result is therefore always empty. Comparison is
        /// exact, so 'Cosmos DB' selects only the database block, not 'Cosmos DB - Container'.
        /// </summary>
        protected override IEnumerable<ActionDto> GetActions(string categoryName = "")
        {
            // Default Parameters
            var resourceNameParameter = new FieldDto() { Name = "resourceName", FieldType = FieldTypeDto.HiddenType, Description = "Name of the Resource" };
            // All three fields are hidden and carry only a name and a description, with no value.
            // The same three are attached to every action in every category.
            var categoryNameParameter = new FieldDto() { Name = "categoryName", FieldType = FieldTypeDto.HiddenType, Description = "Name of the Category" };
            // The third default field; together with the two above it is the complete field set,
            // and no category adds fields of its own.
            var applicationNameParameter = new FieldDto() { Name = "applicationName", FieldType = FieldTypeDto.HiddenType, Description = "Name of the Application" };

            // A single list instance is created per call and assigned to the Fields of every
            // action below. Adding, removing or reordering an entry through one action's Fields
            // therefore changes the fields of every action returned by this call. The order is
            // always resourceName, categoryName, applicationName.
            var defaultParameters = new List<FieldDto>()
            {
                resourceNameParameter,
                categoryNameParameter,
                applicationNameParameter
            };

            // Starts empty, so a category that matches no block returns zero actions.
            List<ActionDto> actions = [];

#pragma warning disable S1067 // Generated by SourceGenerators
            // These are separate ifs, not else-ifs. Every literal is distinct and comparison is
            // exact, so at most one block runs per call. Actions are returned in the order the
            // block appends them. Guid.Parse runs on every call against a fixed literal, so each
            // ActionId is the same across calls. A malformed literal would throw FormatException
            // only when its category is requested. This category yields one Details action.
            if (categoryName == @"AI Diagnostics")
            {
                // Action 'Details'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("9c825889-1bfd-4283-bd23-622efd8ee326"),
                    DisplayName = "Details",
                    Name = "Details",
                    Description = """
                    Read application diagnostic log files and use AI to detect warnings and errors.
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
            }
            // Three actions: Details, Edit, then Test. Test shows that DisplayName and Name can
            // differ: the label is Test Api while Name stays Test, so code choosing an action by
            // name must use Name. This literal shares its prefix with the bare 'API Management
            // Service' category further down, but exact comparison keeps the two lists apart.
            if (categoryName == @"API Management Service - API")
            {
                // Action 'Details'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("94636c37-21a0-4f42-b691-fdfdfdd1147f"),
                    DisplayName = "Details",
                    Name = "Details",
                    Description = """
                    Display Azure API Management API details and monitoring information
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
                // Action 'Edit'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("3b0486fe-3060-4217-9392-dd6bbf074c53"),
                    DisplayName = "Edit",
                    Name = "Edit",
                    Description = """
                    Edit API Management Service API configuration
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
                // Action 'Test'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("dbe97280-56b7-4b3f-8793-de264e9d119f"),
                    DisplayName = "Test Api",
                    Name = "Test",
                    Description = """
                    Test API Management Service API operations
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
            }
            // Two actions, Details then Edit, with Name equal to DisplayName for both. A call with
            // this exact category returns a list of count 2.
            if (categoryName == @"API Management Service - Certificate")
            {
                // Action 'Details'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("e745bacb-4d50-435c-904d-13e5db940b07"),
                    DisplayName = "Details",
                    Name = "Details",
                    Description = """
                    View API Management Service Certificate details
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
                // Action 'Edit'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("9980daaf-fdd8-4e24-9ef1-97ec223845bc"),
                    DisplayName = "Edit",
                    Name = "Edit",
                    Description = """
                    Edit API Management Service Certificate thresholds
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
            }
            // Same two-action pattern as the certificate sub-category: Details followed by Edit,
            // both carrying the shared hidden field list.
            if (categoryName == @"API Management Service - Logger")
            {
                // Action 'Details'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("f6f8f14e-b987-4f81-a80b-fe2392f5b705"),
                    DisplayName = "Details",
                    Name = "Details",
                    Description = """
                    View API Management Service Logger details
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
                // Action 'Edit'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("69198d01-8731-4247-a799-4d7c7eed66f9"),
                    DisplayName = "Edit",
                    Name = "Edit",
                    Description = """
                    Edit API Management Service Logger configuration
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
            }
            // Only Details. This literal names the service itself, so a call with any of the
            // hyphenated sub-category names above never reaches this block, and a call with this
            // name never reaches theirs.
            if (categoryName == @"API Management Service")
            {
                // Action 'Details'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("ed5dce3e-a59b-4013-a2bc-c0ba0ae97bec"),
                    DisplayName = "Details",
                    Name = "Details",
                    Description = """
                    Display Azure API Management service details and monitoring information
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
            }
            // Details and Edit, in that order. Names repeat across categories, since many blocks
            // add a Details, so Name is unique only within one category's list. ActionId differs
            // for every entry in the method.
            if (categoryName == @"App Registration")
            {
                // Action 'Details'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("733b6441-4b51-45bf-808e-2ca5bef43d33"),
                    DisplayName = "Details",
                    Name = "Details",
                    Description = """
                    Display Azure App Registration details and monitoring information
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
                // Action 'Edit'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("150ea8e4-b6d9-4436-b58d-54cf7c9bc0da"),
                    DisplayName = "Edit",
                    Name = "Edit",
                    Description = """
                    Edit Azure App Registration monitoring thresholds
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
            }
            // Three actions. The third has Name Queries and is labelled Execute Queries, so a
            // lookup by Name must use Queries.
            if (categoryName == @"Application Insights")
            {
                // Action 'Details'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("4809076f-a573-4e4c-a8a9-8e19cf1b2f8a"),
                    DisplayName = "Details",
                    Name = "Details",
                    Description = """
                    View Application Insights details
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
                // Action 'Edit'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("fc9c1d4c-700f-4475-a4a1-bb6b1791617c"),
                    DisplayName = "Edit",
                    Name = "Edit",
                    Description = """
                    Edit Application Insights configuration
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
                // Action 'Run Queries'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("ee503b8a-5ce7-448f-b40e-c0ec97d0fc07"),
                    DisplayName = "Execute Queries",
                    Name = "Queries",
                    Description = """
                    Execute Application Insights Kusto queries
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
            }
            // A single Details action, so this category returns a list of count 1.
            if (categoryName == @"Azure Subscription")
            {
                // Action 'Details'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("81c43bd5-40b1-4d59-85f5-d4b194c7f8d6"),
                    DisplayName = "Details",
                    Name = "Details",
                    Description = """
                    Display Azure Subscription details including resource groups and monitoring status
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
            }
            // Details and Edit. This literal differs from 'API Management Service - Certificate',
            // so each category has its own ActionIds even though the action names coincide.
            if (categoryName == @"Certificate")
            {
                // Action 'Details'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("30d987ed-e7f0-4ee7-92d2-0db5c785f6f3"),
                    DisplayName = "Details",
                    Name = "Details",
                    Description = """
                    Display Azure Certificate details and monitoring information
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
                // Action 'Edit'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("d6ec2351-dfdd-4c3a-8513-4bcb93a5d562"),
                    DisplayName = "Edit",
                    Name = "Edit",
                    Description = """
                    Edit Azure Certificate monitoring thresholds
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
            }
            // Only Details. The hyphenated environment literal and the bare container-app literal
            // below select different blocks.
            if (categoryName == @"Container App - Environment")
            {
                // Action 'Details'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("33408a93-6e94-4fc3-a982-fa565277486e"),
                    DisplayName = "Details",
                    Name = "Details",
                    Description = """
                    Display Azure Container App Environment details and monitoring information
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
            }
            // Details and Logs, with Name equal to DisplayName for both; a call returns a list of
            // count 2.
            if (categoryName == @"Container App")
            {
                // Action 'Details'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("0055bd4f-ec6e-4e58-b94d-de56aedcefcb"),
                    DisplayName = "Details",
                    Name = "Details",
                    Description = """
                    Display Azure Container App details and monitoring information
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
                // Action 'Logs'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("5125547e-0436-4706-8a16-e31feffc5107"),
                    DisplayName = "Logs",
                    Name = "Logs",
                    Description = """
                    Show the live console log stream for this Azure Container App
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
            }
            // Details then Post. Post, like every entry in this method, is listed with Method GET.
            // Method is stored as data on the action and does not change how the list is built.
            if (categoryName == @"Cosmos DB - Container")
            {
                // Action 'Details'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("78a3f8b3-1b64-4f76-a0a2-ab36618c73c2"),
                    DisplayName = "Details",
                    Name = "Details",
                    Description = """
                    Display Azure Cosmos DB container details
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
                // Action 'Post'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("c697040e-f545-409d-9ecc-643ef421bd2e"),
                    DisplayName = "Post",
                    Name = "Post",
                    Description = """
                    Post a JSON document to the Cosmos DB container
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
            }
            // Details then Edit for the script sub-category. Neither action is shared with the
            // container or database blocks; each has its own ActionId.
            if (categoryName == @"Cosmos DB - Script")
            {
                // Action 'Details'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("4a620327-e954-40fb-8199-9b55426a18e3"),
                    DisplayName = "Details",
                    Name = "Details",
                    Description = """
                    Display Azure Cosmos DB monitoring script details
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
                // Action 'Edit'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("34fb14ee-2991-49e2-86cf-ca4a0cb9ac6b"),
                    DisplayName = "Edit",
                    Name = "Edit",
                    Description = """
                    Edit the container, evaluation and thresholds of the Azure Cosmos DB monitoring script
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
            }
            // The largest list: six actions in the order CreateContainer, Details, Edit, Keys,
            // Query, Throughput. Here Details is second rather than first, so a caller taking the
            // first entry gets CreateContainer. That action is labelled Create Container; the
            // other five use Name as the label.
            if (categoryName == @"Cosmos DB")
            {
                // Action 'CreateContainer'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("db27ee7a-4312-4f2d-8642-70ee2f0631ad"),
                    DisplayName = "Create Container",
                    Name = "CreateContainer",
                    Description = """
                    Create a new container in this Cosmos DB database
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
                // Action 'Details'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("8cd164fc-0fac-409a-8106-f2324b2fdb78"),
                    DisplayName = "Details",
                    Name = "Details",
                    Description = """
                    Display Azure Cosmos DB database details, regions and containers
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
                // Action 'Edit'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("7f692973-4a8e-4d7c-9d8d-dca76b4b21e0"),
                    DisplayName = "Edit",
                    Name = "Edit",
                    Description = """
                    Edit the Azure Cosmos DB monitoring configuration
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
                // Action 'Keys'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("6d30a749-5aea-4710-bec2-9a5c2cbd2a18"),
                    DisplayName = "Keys",
                    Name = "Keys",
                    Description = """
                    View connection strings and keys; regenerate account keys
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
                // Action 'Query'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("2baa5a46-74de-4b2e-b722-928e6c285991"),
                    DisplayName = "Query",
                    Name = "Query",
                    Description = """
                    Run an administrator-approved read-only query against this Cosmos DB database (SQL API only)
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
                // Action 'Throughput'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("f6eb5d1b-f56f-4eaf-a294-ab8d7f92b9ed"),
                    DisplayName = "Throughput",
                    Name = "Throughput",
                    Description = """
                    View and change provisioned/autoscale throughput (RU/s) for a Cosmos DB database
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
            }
            // One History action, labelled View failed runs. The pipeline block below also adds a
            // History action but with a different ActionId, so the two can be told apart only by
            // ActionId or by the category requested.
            if (categoryName == @"Data Factory Pipeline - Failed Run")
            {
                // Action 'History'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("8036466d-9449-465f-8fed-419dfae27177"),
                    DisplayName = "View failed runs",
                    Name = "History",
                    Description = """
                    View failed pipeline runs within the current lookback period
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
            }
            // Three actions: Details, Edit and History. Here History is labelled with its own
            // name, unlike the failed-run sub-category above.
            if (categoryName == @"Data Factory Pipeline")
            {
                // Action 'Details'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("e79ad61b-4324-4241-81da-d923084f8fa7"),
                    DisplayName = "Details",
                    Name = "Details",
                    Description = """
                    Display Azure Data Factory Pipeline details and run information
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
                // Action 'Edit'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("ed77fb85-17fa-4251-822c-abdc98ac5fc3"),
                    DisplayName = "Edit",
                    Name = "Edit",
                    Description = """
                    Edit Data Factory Pipeline monitoring thresholds
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
                // Action 'History'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("87ab9624-007b-48c4-afc2-8a81ac25be67"),
                    DisplayName = "History",
                    Name = "History",
                    Description = """
                    View Data Factory Pipeline run history and manage runs
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
            }
            // Only Details. The exact comparison keeps this block separate from the two pipeline
            // categories above.
            if (categoryName == @"Data Factory")
            {
                // Action 'Details'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("b6a51a7a-f66a-46dc-b440-98e8e8b110d4"),
                    DisplayName = "Details",
                    Name = "Details",
                    Description = """
                    Display Azure Data Factory details and monitoring information
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
            }
            // Only Details for the subscription sub-category; the bare topic literal below selects
            // a separate block.
            if (categoryName == @"Event Grid Topic Subscription")
            {
                // Action 'Details'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("8df9979a-d571-4814-8c50-5c38fde78559"),
                    DisplayName = "Details",
                    Name = "Details",
                    Description = """
                    Display Azure Event Grid Topic Subscription details and configuration
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
            }
            // Only Details, returning a list of count 1.
            if (categoryName == @"Event Grid Topic")
            {
                // Action 'Details'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("e464a75b-beba-4339-a7fb-94d4011a1126"),
                    DisplayName = "Details",
                    Name = "Details",
                    Description = """
                    Display Azure Event Grid Topic details and monitoring information
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
            }
            // Only Details for the namespace. The bare hub category below returns three actions.
            if (categoryName == @"Event Hub - Namespace")
            {
                // Action 'Details'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("98046c5b-6762-4aad-83b7-23d3c48b2a34"),
                    DisplayName = "Details",
                    Name = "Details",
                    Description = """
                    Display Azure Event Hub Namespace details and monitoring information
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
            }
            // Three actions: Details, Edit and Post, with Name equal to DisplayName for each.
            if (categoryName == @"Event Hub")
            {
                // Action 'Details'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("c8d12f2b-d16a-4d8a-8e9a-96ce68520db3"),
                    DisplayName = "Details",
                    Name = "Details",
                    Description = """
                    Display Azure Event Hub details and monitoring information
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
                // Action 'Edit'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("c91f8bb8-8d07-4b7b-b7c4-c65572eb99d5"),
                    DisplayName = "Edit",
                    Name = "Edit",
                    Description = """
                    Edit Azure Event Hub data-flow monitoring settings
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
                // Action 'Post'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("1be7f3f3-fc1c-430f-94a9-cface7eb29b1"),
                    DisplayName = "Post",
                    Name = "Post",
                    Description = """
                    Post messages to Azure Event Hub
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
            }
            // One History action, labelled List failed executions. It shares the Name History with
            // the function block below but has its own ActionId.
            if (categoryName == @"Function - Failed Execution")
            {
                // Action 'History'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("14082d6b-cac2-49cb-8817-b12b50b2665a"),
                    DisplayName = "List failed executions",
                    Name = "History",
                    Description = """
                    List the failed executions according to current look back period
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
            }
            // Four actions: Details, Edit, History labelled View History, and ManageFunctionKeys
            // labelled Manage Keys. A client keyed on DisplayName sees View History and Manage
            // Keys; one keyed on Name sees History and ManageFunctionKeys.
            if (categoryName == @"Function")
            {
                // Action 'Details'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("0b6f2047-68e2-495f-be91-c008e0f3bb99"),
                    DisplayName = "Details",
                    Name = "Details",
                    Description = """
                    Display Azure Function details and monitoring information
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
                // Action 'Edit'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("71c6ba18-a56c-44f2-abde-e9da7a1b0890"),
                    DisplayName = "Edit",
                    Name = "Edit",
                    Description = """
                    Edit Azure Function monitoring thresholds
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
                // Action 'History'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("1a77909e-4b68-40d7-8a24-5c5188daedb3"),
                    DisplayName = "View History",
                    Name = "History",
                    Description = """
                    Display the function history
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
                // Action 'ManageFunctionKeys'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("39b24adc-3de1-4e07-b016-31dd1701336c"),
                    DisplayName = "Manage Keys",
                    Name = "ManageFunctionKeys",
                    Description = """
                    Manage Azure Function keys
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
            }
            // Details and Edit, in that order, sharing the default hidden fields.
            if (categoryName == @"Key Vault")
            {
                // Action 'Details'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("7c1f1bcf-245e-47dd-8eba-5d42ac1a8bb5"),
                    DisplayName = "Details",
                    Name = "Details",
                    Description = """
                    Display Azure Key Vault details and monitoring information
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
                // Action 'Edit'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("f6d999bf-8b3b-4b94-8f59-a9eba880575e"),
                    DisplayName = "Edit",
                    Name = "Edit",
                    Description = """
                    Edit Azure Key Vault monitoring thresholds
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
            }
            // Only Details, returning a list of count 1.
            if (categoryName == @"Resource Group")
            {
                // Action 'Details'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("d6b96b9e-ff3a-44d5-b3d9-ea1d6d460b46"),
                    DisplayName = "Details",
                    Name = "Details",
                    Description = """
                    Display Azure Resource Group details and properties
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
            }
            // Three actions: Details, Edit, and History labelled Storage History.
            if (categoryName == @"SQL Managed Instance")
            {
                // Action 'Details'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("22524be4-7087-43a9-ba3d-de498a3ccee0"),
                    DisplayName = "Details",
                    Name = "Details",
                    Description = """
                    Display the allocated, used and remaining storage of the SQL Managed Instance and its databases
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
                // Action 'Edit'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("618daf37-4637-4ee6-856a-ebc6903ce1cc"),
                    DisplayName = "Edit",
                    Name = "Edit",
                    Description = """
                    Edit the storage thresholds of the SQL Managed Instance or exclude it from monitoring
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
                // Action 'History'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("4a27f294-b60b-4e5a-9af1-ecba4b35d7bc"),
                    DisplayName = "Storage History",
                    Name = "History",
                    Description = """
                    Display how the storage used of the SQL Managed Instance has developed over the last days
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
            }
            // No Details action here. The list starts with Edit, followed by List labelled List
            // Blobs, so the first entry returned is Edit.
            if (categoryName == @"Storage - Blob Container")
            {
                // Action 'Edit'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("0847dbd1-480e-44f6-a14d-a3076f937272"),
                    DisplayName = "Edit",
                    Name = "Edit",
                    Description = """
                    Edit Storage Blob Container monitoring thresholds
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
                // Action 'List'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("014ae1e1-3b2e-4c8d-a19e-4490db370f42"),
                    DisplayName = "List Blobs",
                    Name = "List",
                    Description = """
                    View Blobs in paged list
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
            }
            // Same shape as the blob container block: Edit, then List, here labelled List Files.
            if (categoryName == @"Storage - File Share")
            {
                // Action 'Edit'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("ced6fbf4-dece-404f-bb17-3abc46212f60"),
                    DisplayName = "Edit",
                    Name = "Edit",
                    Description = """
                    Edit Storage File Share monitoring thresholds
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
                // Action 'List'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("b9d01d88-ce15-4d03-bf49-bbad332f6c16"),
                    DisplayName = "List Files",
                    Name = "List",
                    Description = """
                    View Files in paged list
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
            }
            // Three actions: Details, Edit, and List labelled List Messages. Unlike the blob and
            // file-share blocks, this one does start with Details.
            if (categoryName == @"Storage - Queue")
            {
                // Action 'Details'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("ca25627a-16c1-4979-afe8-150b2e28ec8c"),
                    DisplayName = "Details",
                    Name = "Details",
                    Description = """
                    Display Azure Storage Queue details and monitoring information
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
                // Action 'Edit'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("8ff96f39-6d01-41d9-acb6-3717cd9dabef"),
                    DisplayName = "Edit",
                    Name = "Edit",
                    Description = """
                    Edit Storage Queue monitoring thresholds
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
                // Action 'List'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("bc62ed18-48a7-48b4-8226-7d4022f8b029"),
                    DisplayName = "List Messages",
                    Name = "List",
                    Description = """
                    View Messages from the queue in a paged list
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
            }
            // Only Details for the account itself. Its hyphenated sub-categories above are
            // separate literals and return their own lists.
            if (categoryName == @"Storage Account")
            {
                // Action 'Details'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("4ab0c3db-3164-4f8f-8ecb-65b1a15eb7ef"),
                    DisplayName = "Details",
                    Name = "Details",
                    Description = """
                    Display Azure Storage Account details and properties
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
            }
            // Details and History, with no Edit, unlike the triggered variant below, which has
            // three actions.
            if (categoryName == @"Web Job - Continuous")
            {
                // Action 'Details'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("cf280602-dfdf-44f4-907a-e9b10be5438a"),
                    DisplayName = "Details",
                    Name = "Details",
                    Description = """
                    Display Azure Continuous WebJob details and execution history
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
                // Action 'History'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("df180a8a-103a-46b5-b888-5c50dfa47c1d"),
                    DisplayName = "History",
                    Name = "History",
                    Description = """
                    View Azure Continuous WebJob execution history and console output
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
            }
            // Three actions: Details, Edit and History, each labelled with its own Name.
            if (categoryName == @"Web Job - Triggered")
            {
                // Action 'Details'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("d084600b-757b-4f10-a69b-5418895d1336"),
                    DisplayName = "Details",
                    Name = "Details",
                    Description = """
                    Display Azure Triggered WebJob details and execution history
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
                // Action 'Edit'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("325096ab-0ae0-4399-a408-a71d161b47f5"),
                    DisplayName = "Edit",
                    Name = "Edit",
                    Description = """
                    Edit Triggered WebJob monitoring thresholds
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
                // Action 'History'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("612d606f-4f54-4e0d-a772-50d2644b29ef"),
                    DisplayName = "History",
                    Name = "History",
                    Description = """
                    View Azure Triggered WebJob execution history and run logs
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
            }
            // Only Details, with Name equal to DisplayName.
            if (categoryName == @"Web Site - Function App")
            {
                // Action 'Details'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("f5506e4f-6029-44eb-9715-975c6924eed2"),
                    DisplayName = "Details",
                    Name = "Details",
                    Description = """
                    View details for the Functions Web Site
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
            }
            // Only Details. This is the last literal checked; any category not matched by now
            // leaves the list empty.
            if (categoryName == @"Web Site - Web App")
            {
                // Action 'Details'
                actions.Add(new ActionDto()
                {
                    ActionId = Guid.Parse("ed738ca4-afdb-4a6a-b6f0-35b5a6cbccd7"),
                    DisplayName = "Details",
                    Name = "Details",
                    Description = """
                    View details for the Web Site
                    """,
                    Method = "GET",
                    Fields = defaultParameters,
                });
            }
#pragma warning restore S1067
            // The analyzer warning S1067 is suppressed before the first category check and
            // restored before this return, so the suppression covers only the category checks. The
            // returned list holds between zero and six entries; six only for the 'Cosmos DB'
            // category.
            return actions;
        }
    }
}
