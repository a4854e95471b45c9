/*
 * Serves the Mule monitoring agent's web API: an action catalogue per category, commands that
 * start, stop, restart, connect or clear statistics on Mule applications, servers, flows,
 * endpoints and connectors, detail views, and reading and saving of configuration. Most commands
 * take one path: check authentication, rewrite or validate the arguments, find the configured Mule
 * object in the shared _settings lists by name, build a management helper for it, call the remote
 * operation, and wrap a Title/Message Error item and an embedded HTML template in an
 * ApiCollection. Names of the form 'first/second/third' carry the environment in the second
 * segment, and 'Cloud Hub' in the third segment selects the cloud-hub branch over the hybrid one.
 * Saving configuration validates the posted model, reconciles the settings lists with it, writes
 * the file, reloads the SourceManager and drops this instance's cached configuration, in that
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using Flurl;
using Newtonsoft.Json;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Api.Extensions;
using Gallerel.Libraries.Common.Assemblies;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.Converters;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;
using Gallerel.Libraries.Models.Generic.Mustache.Fields;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.MonitoringAgent.Mule.Contracts;
using Gallerel.MonitoringAgent.Mule.Helpers;
using Gallerel.MonitoringAgent.Mule.Models;
using Gallerel.MonitoringAgent.Mule.Models.Data;
using Gallerel.MonitoringAgent.Mule.Models.Data.CloudHubs;
using Gallerel.MonitoringAgent.Mule.Models.Data.Hybrid;
using Gallerel.MonitoringAgent.Mule.Models.Data.Hybrid.Applications;
using Gallerel.MonitoringAgent.Mule.Models.Data.Hybrid.Servers;
using Gallerel.MonitoringAgent.Mule.Models.Settings;
using Gallerel.MonitoringAgent.Mule.Models.ViewModels;
using Action = Gallerel.Libraries.Models.Generic.Mustache.Actions.Action;

namespace Gallerel.MonitoringAgent.Mule
{
    /// <summary>
    /// Service API for the Mule Monitoring Agent
    /// </summary>
    public class ServiceApi : MonitoringAgentServiceApiBase, IMuleContract
    {
        /// <summary>
        /// Cache key for this instance's configuration collection. It is a fresh GUID for each
        /// constructed ServiceApi, so two instances don't share the entry, and SaveConfiguration
        /// clears only its own.
        /// </summary>
        private readonly string _cacheKeyConfiguration;
        /// <summary>
        /// Supplies the Source document and is reloaded after a save. RestartMuleServer also reads
        /// its _settings field instead of this class's _settings.
        /// </summary>
        private readonly SourceManager _sourceManager;
        /// <summary>
        /// Not readonly because SaveConfiguration passes it by ref to
        /// UpdateServiceSettingsFromModel, which C# forbids for a readonly field outside the
        /// constructor. Its Mules, MuleHybrids and MuleCloudHubs lists are the ones searched by
        /// every lookup by server, application or flow name.
        /// </summary>
        private ExtendedServiceSettings _settings;

        /// <summary>
        /// Get all the actions
        /// </summary>
        /// <returns></returns>
        public static List<Action> GetActions(string filter = "")
        {
            // Builds the action catalogue for one category. The switch on filter picks a fixed
            // set, and any unmatched value, including the default empty string, yields an empty
            // list. Each action's Name equals a public method of this class that takes
            // resourceName, categoryName and applicationName, and Method holds the HTTP verb;
            // renaming either side breaks that pairing.
            var actions = new List<Action>();

            // The same Field instances go into every action's Fields list, so a change to one of
            // these objects after construction shows up in all actions built in this call.
            var resourceName = new Field
            {
                Name = "resourceName",
                FieldType = FieldType.String,
                Description = "Name of the resource"
            };

            var categoryName = new Field
            {
                Name = "categoryName",
                FieldType = FieldType.String,
                Description = "Name of the category"
            };

            var applicationName = new Field
            {
                Name = "applicationName",
                FieldType = FieldType.String,
                Description = "Name of the application"
            };

            // Only the two Endpoint actions carry this fourth field.
            var endPointName = new Field
            {
                Name = "endPointName",
                FieldType = FieldType.String,
                Description = "Name of the endpoint"
            };

            var defaultFields = new List<Field>
            {
                resourceName,
                categoryName,
                applicationName
            };

            // A switch on a string uses ordinal, case-sensitive equality, so 'application' or
            // 'mule server' falls through to the empty result.
            switch (filter)
            {
                // 'Application' actions target the runtime list _settings.Mules through
                // MuleManagementHelper, unlike the 'Mule Application' actions below.
                case "Application":
                    actions.Add(new Action
                    {
                        ActionId = Guid.Parse("82DDBF0B-7309-445B-A1A5-0604248E7B7F"),
                        DisplayName = "Start",
                        Name = "StartMuleApplication",
                        Description = "Start the Mule application",
                        Method = "POST",
                        Fields = new List<Field>()
                    });

                    // The lookup by Name right after the Add always finds the action just added,
                    // so FirstOrDefault can't return null here. If two actions in the list shared
                    // a name, the earlier one would receive the fields.
                    actions.Where(o => o.Name == "StartMuleApplication").FirstOrDefault().Fields.AddRange(new[]
                    {
                        resourceName,
                        categoryName,
                        applicationName
                    });

                    actions.Add(new Action
                    {
                        ActionId = Guid.Parse("C1F9FFB9-7309-403F-AC53-47A79A0FD5A0"),
                        DisplayName = "Stop",
                        Name = "StopMuleApplication",
                        Description = "Stop the Mule application",
                        Method = "POST",
                        Fields = new List<Field>()
                    });

                    actions.Where(o => o.Name == "StopMuleApplication").FirstOrDefault().Fields.AddRange(new[]
                    {
                        resourceName,
                        categoryName,
                        applicationName
                    });

                    actions.Add(new Action
                    {
                        ActionId = Guid.Parse("5B5164E2-7309-4952-B079-31542627C5B9"),
                        DisplayName = "Details",
                        Name = "DetailsMuleApplications",
                        Description = "Display the Mule application details.",
                        Method = "GET",
                        Fields = new List<Field>()
                    });

                    actions.Where(o => o.Name == "DetailsMuleApplications").FirstOrDefault().Fields.AddRange(new[]
                    {
                        resourceName,
                        categoryName,
                        applicationName
                    });
                    break;

                // 'Mule Application' actions map to StartAction, StopAction and Details. These
                // choose between the cloud-hub and hybrid implementations by the third '/' segment
                // of resourceName.
                case "Mule Application":
                    actions.Add(new Action
                    {
                        ActionId = Guid.Parse("1706C1AA-1C1C-42D5-94DA-82AAC9B462AA"),
                        DisplayName = "Start",
                        Name = "StartAction",
                        Description = "Start the Mule application",
                        Method = "POST",
                        Fields = new List<Field>()
                    });

                    actions.Where(o => o.Name == "StartAction").FirstOrDefault().Fields.AddRange(new[]
                    {
                        resourceName,
                        categoryName,
                        applicationName
                    });

                    actions.Add(new Action
                    {
                        ActionId = Guid.Parse("867A8649-C235-4285-AFF0-F24B93EB89D3"),
                        DisplayName = "Stop",
                        Name = "StopAction",
                        Description = "Stop the Mule application",
                        Method = "POST",
                        Fields = new List<Field>()
                    });

                    actions.Where(o => o.Name == "StopAction").FirstOrDefault().Fields.AddRange(new[]
                    {
                        resourceName,
                        categoryName,
                        applicationName
                    });

                    actions.Add(new Action
                    {
                        ActionId = Guid.Parse("5B5164E2-7309-4952-B079-31542627C5B9"),
                        DisplayName = "Details",
                        Name = "Details",
                        Description = "Display the Mule application details.",
                        Method = "GET",
                        Fields = new List<Field>()
                    });

                    actions.Where(o => o.Name == "Details")
                        .FirstOrDefault()
                        .Fields.AddRange(new[] { resourceName, categoryName, applicationName });
                    break;

                // Hybrid server actions. RestartHybridMuleServer and StopHybridMuleServer share
                // ActionHybridMuleServer and differ only in its switchOn flag.
                case "Mule Server":
                    actions.Add(new Action
                    {
                        ActionId = Guid.Parse("D17C9898-0664-49C0-8E83-1FAB56EE284D"),
                        DisplayName = "Restart",
                        Name = "RestartHybridMuleServer",
                        Description = "Restart the Mule server.",
                        Method = "POST",
                        Fields = new List<Field>()
                    });

                    actions.Where(o => o.Name == "RestartHybridMuleServer").FirstOrDefault().Fields.AddRange(new[]
                    {
                        resourceName,
                        categoryName,
                        applicationName
                    });

                    actions.Add(new Action
                    {
                        ActionId = Guid.Parse("EB2723D2-1CBE-4B21-AFA7-88D5AEEA94C2"),
                        DisplayName = "Stop",
                        Name = "StopHybridMuleServer",
                        Description = "Stop the Mule server",
                        Method = "POST",
                        Fields = new List<Field>()
                    });

                    actions.Where(o => o.Name == "StopHybridMuleServer").FirstOrDefault().Fields.AddRange(new[]
                    {
                        resourceName,
                        categoryName,
                        applicationName
                    });

                    actions.Add(new Action
                    {
                        ActionId = Guid.Parse("6F3A2C91-4E7B-4D58-9B1A-2C7E5D0F8A36"),
                        DisplayName = "Details",
                        Name = "DetailsHybridMuleServer",
                        Description = "Display the Mule server details.",
                        Method = "GET",
                        Fields = new List<Field>()
                    });

                    actions.Where(o => o.Name == "DetailsHybridMuleServer")
                        .FirstOrDefault()
                        .Fields.AddRange(new[] { resourceName, categoryName, applicationName });
                    break;

                // Flow actions. The start and stop methods read the flow's DesiredStatus first and
                // answer with a Conflict, without calling the helper, when the flow is already in
                // the requested state.
                case "Mule Flow":
                    actions.Add(new Action
                    {
                        ActionId = Guid.Parse("18EC754B-B3AE-4155-850F-57A93B22F3EA"),
                        DisplayName = "Start",
                        Name = "StartHybridMuleFlow",
                        Description = "Start Mule application flow",
                        Method = "POST",
                        Fields = new List<Field>()
                    });

                    actions.Where(o => o.Name == "StartHybridMuleFlow").FirstOrDefault().Fields.AddRange(new[]
                    {
                        resourceName,
                        categoryName,
                        applicationName
                    });

                    actions.Add(new Action
                    {
                        ActionId = Guid.Parse("B915B586-58A9-4517-A533-B934B6671CCF"),
                        DisplayName = "Stop",
                        Name = "StopHybridMuleFlow",
                        Description = "Stop Mule application flow",
                        Method = "POST",
                        Fields = new List<Field>()
                    });

                    actions.Where(o => o.Name == "StopHybridMuleFlow").FirstOrDefault().Fields.AddRange(new[]
                    {
                        resourceName,
                        categoryName,
                        applicationName
                    });

                    actions.Add(new Action
                    {
                        ActionId = Guid.Parse("13C8FA57-954E-4594-95F1-DBC1E2FD9A02"),
                        DisplayName = "Details",
                        Name = "DetailsHybridMuleFlow",
                        Description = "Display the Mule application details.",
                        Method = "GET",
                        Fields = new List<Field>()
                    });

                    actions.Where(o => o.Name == "DetailsHybridMuleFlow")
                        .FirstOrDefault()
                        .Fields.AddRange(new[] { resourceName, categoryName, applicationName });
                    break;

                // Endpoint actions list endPointName as a fourth field, but ConnectMuleEndPoint
                // and DisconnectMuleEndPoint take only the three standard parameters and read the
                // endpoint from resourceName.
                case "Endpoint":
                    actions.Add(new Action
                    {
                        ActionId = Guid.Parse("82DDBF0B-7309-1234-A1A5-0604248E7B7F"),
                        DisplayName = "Connect",
                        Name = "ConnectMuleEndPoint",
                        Description = "Connect the Mule endpoint",
                        Method = "POST",
                        Fields = new List<Field>()
                    });

                    actions.Where(o => o.Name == "ConnectMuleEndPoint").FirstOrDefault().Fields.AddRange(new[]
                    {
                        resourceName,
                        categoryName,
                        applicationName,
                        endPointName
                    });

                    actions.Add(new Action
                    {
                        ActionId = Guid.Parse("82DDBF0B-7309-5678-A1A5-0604248E7B7F"),
                        DisplayName = "Disconnect",
                        Name = "DisconnectMuleEndPoint",
                        Description = "Disconnect the Mule endpoint",
                        Method = "POST",
                        Fields = new List<Field>()
                    });

                    actions.Where(o => o.Name == "DisconnectMuleEndPoint").FirstOrDefault().Fields.AddRange(new[]
                    {
                        resourceName,
                        categoryName,
                        applicationName,
                        endPointName
                    });
                    break;

                // From here on the Fields list is filled in the initializer instead of by a later
                // lookup. The result is the same three shared fields.
                case "Connector":

                    actions.Add(new Action
                    {
                        ActionId = Guid.Parse("82DDBF0B-7309-9999-A1A5-0604248E7B7F"),
                        DisplayName = "Start",
                        Name = "StartMuleConnector",
                        Description = "Start the Mule connector",
                        Method = "POST",
                        Fields = new List<Field>
                        {
                            resourceName,
                            categoryName,
                            applicationName
                        }
                    });

                    actions.Add(new Action
                    {
                        ActionId = Guid.Parse("82DDBF0B-7309-9990-A1A5-0604248E7B7F"),
                        DisplayName = "Stop",
                        Name = "StopMuleConnector",
                        Description = "Stop the Mule connector",
                        Method = "POST",
                        Fields = new List<Field>
                        {
                            resourceName,
                            categoryName,
                            applicationName
                        }
                    });

                    break;

                // 'Server' maps to RestartMuleServer, which takes the server name directly as
                // resourceName and needs no application path.
                case "Server":

                    actions.Add(new Action
                    {
                        ActionId = Guid.Parse("82DDBF0B-7309-AABB-A1A5-0604248E7B7F"),
                        DisplayName = "Restart",
                        Name = "RestartMuleServer",
                        Description = "Restart of the Mule Server",
                        Method = "POST",
                        Fields = new List<Field>
                        {
                            resourceName,
                            categoryName,
                            applicationName
                        }
                    });

                    break;

                // The Flow category offers only ClearFlowStatistics, which reads the flow name
                // from resourceName.
                case "Flow":

                    actions.Add(new Action
                    {
                        ActionId = Guid.Parse("3C5A8B8D-5B23-41C0-987F-1F6329F3DB9C"),
                        DisplayName = "Clear Statistics",
                        Name = "ClearFlowStatistics",
                        Description = "Clear Flow Statistics",
                        Method = "POST",
                        Fields = new List<Field>
                        {
                            resourceName,
                            categoryName,
                            applicationName
                        }
                    });

                    break;
            }

            // Every call builds new Action and Field objects, so a caller that edits the returned
            // list doesn't change what the next call returns.
            return actions;
        }
        #region "Actions"

        /// <summary>
        /// The API method to start a Mule application
        /// http://localhost:8085/Mule/StartMuleApplication?resourceName=Cloud%20Hub&categoryName=Application&applicationName=AccessHub%2FDevelopment%2FGallerel.MonitoringAgent.Mule.Tests.CloudHub
        /// </summary>
        public ApiCollection StartMuleApplication(string resourceName, string categoryName, string applicationName)
        {
            // Authentication is checked before any argument handling, so an unauthenticated call
            // gets the unauthorized response even when arguments are missing.
            if (!IsAuthenticated())
            {
                return Response_Unauthorized();
            }

            // StandardUrlEncoded rewrites the three arguments in place through ref, and everything
            // below works on the rewritten values.
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            var collection = new Collection { Items = new List<Item>() };

            // MuleManagementHelper extracts both the application name and the server name from
            // applicationName. The server part selects the entry in _settings.Mules.
            var currentApplicatioName = MuleManagementHelper.GetApplicatioName(applicationName);
            var serverName = MuleManagementHelper.GetServerName(applicationName);

            // SingleOrDefault returns null when no configured Mule matches and throws
            // InvalidOperationException when more than one does, so configured Mule names must not
            // collide.
            var currentMule = _settings.Mules.SingleOrDefault(m => Strings.Compare(m.Name, serverName, true));

            var mule = new MuleManagementHelper(default, currentMule);

            // The result of StartApplication isn't inspected. The reply below reports success
            // unless the call throws.
            mule.StartApplication(currentApplicatioName);

            // Error serves here as a generic Title/Message carrier, and the 'Execute' template
            // renders it.
            var returnError = new Error
            {
                Title = "Success",
                Message = $"The Mule application '{currentApplicatioName}' is now started"
            };

            collection.Items.Add(new Item { Data = returnError });

            collection.Template = GetTemplate("Execute");

            return Response_Ok(collection);
        }

        /// <summary>
        /// The API method to stop a Mule application
        /// http://localhost:8085/Mule/StopMuleApplication?resourceName=Cloud%20Hub&categoryName=Application&applicationName=AccessHub%2FDevelopment%2FGallerel.MonitoringAgent.Mule.Tests.CloudHub
        /// </summary>
        public ApiCollection StopMuleApplication(string resourceName, string categoryName, string applicationName)
        {
            if (!IsAuthenticated())
            {
                return Response_Unauthorized();
            }

            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            var collection = new Collection { Items = new List<Item>() };

            var currentApplicatioName = MuleManagementHelper.GetApplicatioName(applicationName);
            var serverName = MuleManagementHelper.GetServerName(applicationName);

            var currentMule = _settings.Mules.SingleOrDefault(m => Strings.Compare(m.Name, serverName, true));

            var mule = new MuleManagementHelper(default, currentMule);

            // Same flow as StartMuleApplication; only the helper call and the message wording
            // differ.
            mule.StopApplication(currentApplicatioName);

            var returnError = new Error
            {
                Title = "Success",
                Message = $"The Mule application '{currentApplicatioName}' is now stopped"
            };

            collection.Items.Add(new Item { Data = returnError });

            collection.Template = GetTemplate("Execute");

            return Response_Ok(collection);
        }

        /// <summary>
        /// The API method to display the details of a Mule application
        /// http://localhost:8085/Mule/DetailsMuleApplications?resourceName=Cloud%20Hub&categoryName=Application&applicationName=AccessHub%2FDevelopment%2FGallerel.MonitoringAgent.Mule.Tests.CloudHub
        /// </summary>
        public ApiCollection DetailsMuleApplications(string resourceName, string categoryName, string applicationName)
        {
            // Validation runs on copies of the arguments, so the rewrite inside
            // ValidateArgsAndConnection doesn't reach these variables. The explicit
            // StandardUrlEncoded call below is what changes them.
            var response = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

            if (response != null)
            {
                return response;
            }

            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            var collection = new Collection { Items = new List<Item>() };

            var muleApplicationName = MuleManagementHelper.GetApplicatioName(applicationName);
            var serverName = MuleManagementHelper.GetServerName(applicationName);
            var currentMule = _settings.Mules.SingleOrDefault(m => Strings.Compare(m.Name, serverName, true));
            var mule = new MuleManagementHelper(default, currentMule);
            // Flows are fetched before the application record. An empty flow list leads to the
            // Information reply even when the application exists.
            var flows = mule.GetFlows(muleApplicationName);

            // This is an exact, case-sensitive string match, unlike the configured-Mule lookup.
            // app can be null and is handed to the view model as it is whenever flows exist.
            var app = mule.GetApplications().FirstOrDefault(a => a.Name == muleApplicationName);

            if (flows.Count > 0)
            {
                collection.Items.Add(new Item
                {
                    Data = new MuleApplicationDetailsViewModel(app, serverName, flows)
                });

                collection.Template = GetTemplate("ApplicationDetails");
            }
            else
            {
                var returnError = new Error
                {
                    Title = "Information",
                    Message = $"The Mule application '{muleApplicationName}' on server '{serverName}' has no flows."
                };

                collection.Items.Add(new Item { Data = returnError });

                collection.Template = GetTemplate("Information");
            }

            return Response_Ok(collection);
        }

        /// <summary>
        /// Connect the Mule EndPoint
        /// http://localhost:8085/Mule/ConnectMuleEndPoint?resourceName=mule-endpoint&categoryName=Endpoint&applicationName=ApplicationWithIdoc%2FDevelopment%2F04.Mule.42.42
        /// </summary>
        public ApiCollection ConnectMuleEndPoint(string resourceName, string categoryName, string applicationName)
        {
            if (!IsAuthenticated())
            {
                return Response_Unauthorized();
            }

            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            var collection = new Collection { Items = new List<Item>() };

            var currentApplicatioName = MuleManagementHelper.GetApplicatioName(applicationName);
            var serverName = MuleManagementHelper.GetServerName(applicationName);

            var currentMule = _settings.Mules.SingleOrDefault(m => Strings.Compare(m.Name, serverName, true));

            var mule = new MuleManagementHelper(default, currentMule);

            // Only resourceName, the endpoint name, is percent-encoded with Flurl's Url.Encode
            // before the call; for example 'my endpoint' becomes 'my%20endpoint'. The application
            // name goes through unchanged.
            mule.ConnectEndPoint(currentApplicatioName, Url.Encode(resourceName));

            // The message names the application, not the endpoint given in resourceName.
            var returnError = new Error
            {
                Title = "Success",
                Message = $"The Mule application '{currentApplicatioName}' is now connected"
            };

            collection.Items.Add(new Item { Data = returnError });

            collection.Template = GetTemplate("Execute");

            return Response_Ok(collection);
        }

        /// <summary>
        /// Disconnect the Mule EndPoint
        /// http://localhost:8085/Mule/DisconnectMuleEndPoint?resourceName=mule-endpoint&categoryName=Endpoint&applicationName=ApplicationWithIdoc%2FDevelopment%2F04.Mule.42.42
        /// </summary>
        public ApiCollection DisconnectMuleEndPoint(string resourceName, string categoryName, string applicationName)
        {
            if (!IsAuthenticated())
            {
                return Response_Unauthorized();
            }

            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            var collection = new Collection { Items = new List<Item>() };

            var currentApplicatioName = MuleManagementHelper.GetApplicatioName(applicationName);
            var serverName = MuleManagementHelper.GetServerName(applicationName);

            var currentMule = _settings.Mules.SingleOrDefault(m => Strings.Compare(m.Name, serverName, true));

            var mule = new MuleManagementHelper(default, currentMule);

            // Mirrors ConnectMuleEndPoint, with the same encoding of the endpoint name.
            mule.DisconnectEndPoint(currentApplicatioName, Url.Encode(resourceName));

            var returnError = new Error
            {
                Title = "Success",
                Message = $"The Mule application '{currentApplicatioName}' is now disconnected"
            };

            collection.Items.Add(new Item { Data = returnError });

            collection.Template = GetTemplate("Execute");

            return Response_Ok(collection);
        }

        /// <summary>
        /// The API method to start a Mule Connector
        /// http://localhost:8085/Mule/StartMuleConnector?resourceName=Salesforce%20EU&categoryName=Connector&applicationName=ApplicationWithSAP/Development/24.Mule.42.Demoer.GetAccounts
        /// </summary>
        public ApiCollection StartMuleConnector(string resourceName, string categoryName, string applicationName)
        {
            if (!IsAuthenticated())
            {
                return Response_Unauthorized();
            }

            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            var collection = new Collection { Items = new List<Item>() };

            var currentApplicatioName = MuleManagementHelper.GetApplicatioName(applicationName);
            var serverName = MuleManagementHelper.GetServerName(applicationName);

            var currentMule = _settings.Mules.SingleOrDefault(m => Strings.Compare(m.Name, serverName, true));

            var mule = new MuleManagementHelper(default, currentMule);

            // Unlike the endpoint methods, this passes the connector name in resourceName without
            // Url.Encode.
            mule.StartConnector(currentApplicatioName, resourceName);

            // This message names the connector taken from resourceName, not the application.
            var returnError = new Error
            {
                Title = "Success",
                Message = $"The Mule connector '{resourceName}' is now started"
            };

            collection.Items.Add(new Item { Data = returnError });

            collection.Template = GetTemplate("Execute");

            return Response_Ok(collection);
        }

        /// <summary>
        /// The API method to stop a Mule Connector
        /// http://localhost:8085/Mule/StopMuleConnector?resourceName=Salesforce%20EU&categoryName=Connector&applicationName=ApplicationWithSAP/Development/24.Mule.42.Demoer.GetAccounts
        /// </summary>
        public ApiCollection StopMuleConnector(string resourceName, string categoryName, string applicationName)
        {
            if (!IsAuthenticated())
            {
                return Response_Unauthorized();
            }

            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            var collection = new Collection { Items = new List<Item>() };

            var currentApplicatioName = MuleManagementHelper.GetApplicatioName(applicationName);
            var serverName = MuleManagementHelper.GetServerName(applicationName);

            var currentMule = _settings.Mules.SingleOrDefault(m => Strings.Compare(m.Name, serverName, true));

            var mule = new MuleManagementHelper(default, currentMule);

            // Same flow as StartMuleConnector, with the stop call and wording.
            mule.StopConnector(currentApplicatioName, resourceName);

            var returnError = new Error
            {
                Title = "Success",
                Message = $"The Mule connector '{resourceName}' is now stopped"
            };

            collection.Items.Add(new Item { Data = returnError });

            collection.Template = GetTemplate("Execute");

            return Response_Ok(collection);
        }

        /// <summary>
        /// The API method to restart a Mule Server
        /// http://localhost:8085/Mule/RestartMuleServer?resourceName=SE-MULE-V2&categoryName=Server
        /// </summary>
        public ApiCollection RestartMuleServer(string resourceName, string categoryName, string application)
        {
            // This method skips StandardUrlEncoded and application parsing, so resourceName is
            // used as the server name exactly as received.
            if (!IsAuthenticated())
            {
                return Response_Unauthorized();
            }

            var collection = new Collection { Items = new List<Item>() };

            // The settings passed here come from the SourceManager's own _settings field, not from
            // this class's _settings.
            MuleManagementHelper.RestartServer(resourceName, _sourceManager._settings);

            var returnError = new Error
            {
                Title = "Success",
                Message = $"The Mule Server '{resourceName}' is now being restarted"
            };

            collection.Items.Add(new Item { Data = returnError });

            collection.Template = GetTemplate("Execute");

            return Response_Ok(collection);
        }

        /// <summary>
        /// The API method to clear flow statistics
        /// http://localhost:8085/Mule/ClearFlowStatistics?resourceName=accounts-eu-interface-Flow&categoryName=Flow&applicationName=AccessHub%2FDevelopment%2FGallerel.MonitoringAgent.Mule.Tests.CloudHub
        /// </summary>
        public ApiCollection ClearFlowStatistics(string resourceName, string categoryName, string applicationName)
        {
            if (!IsAuthenticated())
            {
                return Response_Unauthorized();
            }

            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            var collection = new Collection { Items = new List<Item>() };

            // In this method resourceName names the flow, after the in-place rewrite above.
            var flowName = resourceName;

            var currentApplicatioName = MuleManagementHelper.GetApplicatioName(applicationName);
            var muleServerName = MuleManagementHelper.GetServerName(applicationName);

            var currentMule = _settings.Mules.SingleOrDefault(m => Strings.Compare(m.Name, muleServerName, true));

            var mule = new MuleManagementHelper(default, currentMule);
            // Both the flow name and the parsed application name are percent-encoded before the
            // call. The helper's bool result decides between the success reply and a 500 response.
            if (mule.ClearFlowStatistics(Url.Encode(flowName), Url.Encode(currentApplicatioName)))
            {
                // The message shows the full applicationName path, not the parsed application
                // name.
                var returnError = new Error
                {
                    Title = "Success",
                    Message =
                        $"Successfully cleared statistics for flow '{flowName}' on '{applicationName}'"
                };

                collection.Items.Add(new Item { Data = returnError });
                collection.Template = GetTemplate("Execute");

                return Response_Ok(collection);
            }

            // A false result becomes an Internal Server Error built from a new Exception with a
            // fixed message. No detail from the helper is carried into it.
            return Response_Exception(new Exception("Could not clear flow statistics."), "Internal Server Error", "500");
        }

        /// <summary>
        /// The API method to clear flow statistics
        /// http://localhost:8085/Mule/ClearFlowStatisticsFromApplication?resourceName=SE-MULE-V2&CategoryName=Flow&ApplicationName=AccessHub%2FDevelopment%2FGallerel.MonitoringAgent.Mule.Tests.CloudHub&communication
        /// </summary>
        public ApiCollection ClearFlowStatisticsFromApplication(string resourceName, string categoryName, string applicationName, string flowName)
        {
            if (!IsAuthenticated())
            {
                return Response_Unauthorized();
            }

            // flowName is outside the StandardUrlEncoded call, so it reaches Url.Encode exactly as
            // received, while the other three arguments are rewritten first.
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            var collection = new Collection { Items = new List<Item>() };

            var currentFlowName = flowName;

            var currentApplicatioName = MuleManagementHelper.GetApplicatioName(applicationName);
            var muleServerName = MuleManagementHelper.GetServerName(applicationName);

            var currentMule = _settings.Mules.SingleOrDefault(m => Strings.Compare(m.Name, muleServerName, true));

            var mule = new MuleManagementHelper(default, currentMule);
            // Same encoding and success test as ClearFlowStatistics, but the flow comes from the
            // separate flowName parameter instead of resourceName.
            if (mule.ClearFlowStatistics(Url.Encode(currentFlowName), Url.Encode(currentApplicatioName)))
            {
                var returnError = new Error
                {
                    Title = "Success",
                    Message =
                        $"Successfully cleared statistics for flow '{currentFlowName}' on '{applicationName}'"
                };

                collection.Items.Add(new Item { Data = returnError });
                collection.Template = GetTemplate("Execute");

                return Response_Ok(collection);
            }

            return Response_Exception(new Exception("Could not clear flow statistics."), "Internal Server Error", "500");
        }
        #endregion

        /// <summary>
        /// Gets the embedded Html Template. All Templates must start with:
        /// Gallerel.MonitoringAgent.Mule.Templates package
        /// </summary>
        private static Template GetTemplate(string name)
        {
            // Builds the manifest resource name from the fixed namespace prefix, so 'Execute'
            // becomes 'Gallerel.MonitoringAgent.Mule.Templates.Execute.html', and loads it from
            // the assembly that contains ServiceApi. Every template name used in this class must
            // exist there as an embedded resource.
            return EmbeddedResources.GetTemplate("Gallerel.MonitoringAgent.Mule.Templates." + name + ".html", Assembly.GetAssembly(typeof(ServiceApi)));
        }

        /// <summary>
        /// Validate arguments
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <returns></returns>
        private ApiCollection ValidateArgsAndConnection(string resourceName, string categoryName, string applicationName)
        {
            // Returns a ready error response, or null when the call may go ahead; callers test for
            // null and otherwise return the response unchanged. The checks run in order:
            // authentication, then resourceName, then applicationName, so only the first failure
            // is reported.
            if (!IsAuthenticated())
            {
                return Response_Unauthorized();
            }

            // The ref rewrite affects only this method's parameters, which are copies of the
            // caller's strings. The checks below see rewritten values, while callers keep their
            // originals.
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);
            if (string.IsNullOrWhiteSpace(resourceName))
            {
                return Response_BadRequest("-1", "Argument for 'resourceName' is missing.", "The name of the resource must be provided.");
            }

            // Category 'Mule Server' waives the applicationName requirement, because the server
            // actions find their target by resourceName alone. For example, 'Mule Server' with an
            // empty applicationName passes, while 'Flow' with an empty one gets a 400.
            if (!Strings.Compare(categoryName, "Mule Server") &&
                string.IsNullOrWhiteSpace(applicationName))
            {
                return Response_BadRequest("-1", "Argument for 'applicationName' is missing.", "The name of the application must be provided.");
            }

            // Null means every check passed and the caller should continue.
            return null;
        }
        #region "Settings and Configuration"

        /// <summary>
        /// Details
        /// http://localhost:8085/Mule/Mule/DetailsMuleApplications?resourceName=Cloud%20Hub&categoryName=Application&applicationName=AccessHub/Development/Gallerel.MonitoringAgent.Mule.Tests.CloudHub
        /// </summary>
        public ApiCollection Details(string resourceName, string categoryName, string applicationName)
        {
            // Dispatch happens before any authentication. CheckIfCloudHub throws on an empty
            // resourceName, and only the chosen method authenticates and validates. For example,
            // 'Org/Test/Cloud Hub' goes to the cloud-hub branch and 'Org/Test/srv01' to the hybrid
            // one.
            return CheckIfCloudHub(resourceName) ? DetailsCloudHubMuleApplications(resourceName, categoryName, applicationName) : DetailsHybridMuleApplications(resourceName, categoryName, applicationName);
        }

        /// <summary>
        /// Shows one hybrid application. The configured hybrid object that lists applicationName
        /// supplies the connection, and the second '/' segment of resourceName picks its
        /// environment. The configured MuleApplicationId, 0 when the application isn't listed, keys
        /// the flow, application and performance lookups.
        /// </summary>
        public ApiCollection DetailsHybridMuleApplications(string resourceName, string categoryName, string applicationName)
        {
            var response = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

            if (response != null)
            {
                return response;
            }

            var collection = new Collection { Items = new List<Item>() };

            // FirstOrDefault, unlike the SingleOrDefault lookups elsewhere, tolerates several
            // hybrid objects listing the same application and takes the first configured one.
            var currentMule4 = _settings.MuleHybrids.FirstOrDefault(m => m.Applications.Any(muA => Strings.Compare(muA.Name, applicationName, true)));
            var environment = GetMuleEnvironment(resourceName, currentMule4);
            var hybriadApplicationId = GetMuleApplicationId(applicationName, currentMule4);
            var helper = new HybridsManagementHelper(default, currentMule4, environment);
            var flows = helper.GetFlows(hybriadApplicationId);

            // The server name shown is derived from resourceName, not from the application record.
            var serverName = HybridsManagementHelper.GetServerName(resourceName);
            var app = helper.GetApplications().FirstOrDefault(application => application.Id == hybriadApplicationId);
            var performance = helper.GetApplicationPerformance(hybriadApplicationId);
            // appMetrics stays null when no performance data or no application entry came back,
            // and the view model receives it either way.
            ExtractApplicationMetricsFromMonitoringInfo(performance, out var appMetrics);

            // The branch tests only the application record, so an application with an empty flow
            // list is still shown.
            if (app != null)
            {
                collection.Items.Add(new Item
                {
                    Data = new MuleHybridApplicationDetailsViewModel(app, serverName, flows, appMetrics)
                });

                collection.Template = GetTemplate("HybridMuleApplicationDetails");
            }
            else
            {
                var returnError = new Error
                {
                    Title = "Information",
                    Message = $"The Mule application '{applicationName}' on server '{serverName}' is not exists."
                };

                collection.Items.Add(new Item { Data = returnError });

                collection.Template = GetTemplate("Information");
            }

            return Response_Ok(collection);
        }

        /// <summary>
        /// Takes the Metrics of the first entry in Applications and ignores any further entries. A
        /// null performance object gives null. So does a null Applications list, where ?.Count &gt;
        /// 0 compares null with 0 and yields false. An empty list also gives null.
        /// </summary>
        private void ExtractApplicationMetricsFromMonitoringInfo(HybridMonitoringPerformance applicationPerformance, out Metrics appMetrics)
        {
            if (applicationPerformance != null)
            {
                if (applicationPerformance.Applications?.Count > 0)
                {
                    var anApp = applicationPerformance.Applications.FirstOrDefault();
                    appMetrics = anApp.Metrics;
                }
                else
                {
                    appMetrics = null;
                }
            }
            else
            {
                appMetrics = null;
            }
        }

        /// <summary>
        /// The settings file is read first only for its CultureInfo, which formats every timestamp
        /// in the reply. This read happens even when validation then rejects the call.
        /// </summary>
        public ApiCollection DetailsCloudHubMuleApplications(string resourceName, string categoryName, string applicationName)
        {
            var currentSettings = ReadFromSettingsFileJson<RemoteConfigurationSettingsModel>();
            var cloudHubLogsList = new List<CloudHubLogs>();

            var response = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

            if (response != null)
            {
                return response;
            }

            var collection = new Collection { Items = new List<Item>() };
            // Looks the application up among MuleCloudHubs by its configured name. If more than
            // one cloud-hub object lists it, SingleOrDefault throws.
            var currentMuleObject = GetMuleObjectByApplicationName(applicationName);
            var environment = GetMuleEnvironment(resourceName, currentMuleObject);

            // A missing environment isn't turned into a response here. The exception leaves this
            // method and goes to whatever called it.
            if (environment == null)
            {
                throw new Exception("Failed to match resource name with one of the configured environments.");
            }

            var helper = new CloudHubsManagementHelper(default, currentMuleObject, environment);

            // A null result means the helper found no application of that name in the selected
            // environment, and the Information reply is returned at once.
            var app = helper.GetApplicationsByName(applicationName);

            if (app == null)
            {
                collection.Items.Add(new Item
                {
                    Data = new Error
                    {
                        Title = "Information",
                        Message = $"The Mule application '{applicationName}' on cloud Hub is not exists."
                    }
                });

                collection.Template = GetTemplate("Information");

                return Response_Ok(collection);
            }

            // Each timestamp is formatted twice from the same DateTimeOffset, once from its
            // LocalDateTime in the machine's zone and once from the offset value itself, both with
            // the configured culture.
            app.FormattedLocalLastUpdateTime = app.LastUpdateDateTimeOffset.LocalDateTime.ToFormattedDateTime(currentSettings.CultureInfo);
            app.FormattedUTCLastUpdateTime = app.LastUpdateDateTimeOffset.ToFormattedDateTime(currentSettings.CultureInfo);
            // Logs are fetched only after the application is confirmed to exist, and each log
            // entry contributes one event.
            cloudHubLogsList = helper.GetApplicationLogs(applicationName);
            var events = GetEventsFromLogs(cloudHubLogsList);
            foreach (var ev in events)
            {
                ev.FormattedLocalTimeStamp = ev.DateTimeOffsetStamp.LocalDateTime.ToFormattedDateTime(currentSettings.CultureInfo);
                ev.FormattedUTCTimeStamp = ev.DateTimeOffsetStamp.ToFormattedDateTime(currentSettings.CultureInfo);
            }
            // Sorts newest first by TimeStamp. The formatting loop runs before the sort, so the
            // order doesn't affect it.
            events = events.OrderByDescending(e => e.TimeStamp).ToList();
            collection.Items.Add(new Item
            {
                Data = new MuleCloudHubApplicationDetailsViewModel(app, events)
            });

            collection.Template = GetTemplate("CloudHubMuleApplicationDetails");

            return Response_Ok(collection);
        }

        /// <summary>
        /// SingleOrDefault over the hybrid objects by server name returns null when none lists the
        /// server and throws InvalidOperationException when two or more do.
        /// </summary>
        private Mule4Object GetMuleObjectByServerName(string resourceName) => _settings.MuleHybrids.SingleOrDefault(m => m.Servers.Any(muA => Strings.Compare(muA.Name, resourceName, true)));

        /// <summary>
        /// Searches only MuleCloudHubs, with the same rule for duplicates, here applied to
        /// application names.
        /// </summary>
        private Mule4Object GetMuleObjectByApplicationName(string applicationName) => _settings.MuleCloudHubs.SingleOrDefault(m => m.Applications.Any(muA => Strings.Compare(muA.Name, applicationName, true)));

        /// <summary>
        /// Maps logs to events one to one: each CloudHubLogs entry contributes its single Events
        /// value, so three logs yield three events and an empty list yields an empty list. logs
        /// must not be null.
        /// </summary>
        private List<Event> GetEventsFromLogs(List<CloudHubLogs> logs)
        {
            var ev = new List<Event>();
            foreach (var log in logs)
            {
                ev.Add(log.Events);
            }

            return ev;
        }

        /// <summary>
        /// Shows one hybrid server. The hybrid object listing a server named resourceName supplies
        /// the connection, and its configured MuleResourceId, 0 when the server isn't listed, is
        /// matched against the Id of each server the helper returns.
        /// </summary>
        public ApiCollection DetailsHybridMuleServer(string resourceName, string categoryName, string applicationName)
        {
            var currentSettings = ReadFromSettingsFileJson<RemoteConfigurationSettingsModel>();

            var response = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

            if (response != null)
            {
                return response;
            }

            var collection = new Collection { Items = new List<Item>() };

            // resourceName does double duty: it is matched as the server name here, and
            // GetMuleEnvironment below reads its second '/' segment.
            var currentMule4 = GetMuleObjectByServerName(resourceName);
            var serverId = GetMuleServerId(resourceName, currentMule4);
            var environment = GetMuleEnvironment(resourceName, currentMule4);
            var helper = new HybridsManagementHelper(default, currentMule4, environment);

            // Only a server whose Id equals the configured id is shown. With serverId 0, a match
            // happens only if the helper returns a server with Id 0.
            var app = helper.GetServers().FirstOrDefault(ser => ser.Id == serverId);

            if (app != null)
            {
                app.FormattedLocalTimeCreated = app.TimeCreatedDateTimeOffset.LocalDateTime.ToFormattedDateTime(currentSettings.CultureInfo);
                app.FormattedUTCTimeCreated = app.TimeCreatedDateTimeOffset.ToFormattedDateTime(currentSettings.CultureInfo);
                app.FormattedLocalTimeUpdated = app.TimeUpdatedDateTimeOffset.LocalDateTime.ToFormattedDateTime(currentSettings.CultureInfo);
                app.FormattedUTCTimeUpdated = app.TimeUpdatedDateTimeOffset.ToFormattedDateTime(currentSettings.CultureInfo);
                collection.Items.Add(new Item
                {
                    Data = new MuleHybridServerDetailsViewModel(app)
                });

                collection.Template = GetTemplate("HybridMuleServerDetails");
            }
            else
            {
                var returnError = new Error
                {
                    Title = "Information",
                    Message = $"The Mule server '{resourceName}' does not match with any of the deployed server."
                };

                collection.Items.Add(new Item { Data = returnError });

                collection.Template = GetTemplate("Information");
            }

            return Response_Ok(collection);
        }

        /// <summary>
        /// Shows one flow, with resourceName as the flow name and applicationName as the owning
        /// application.
        /// </summary>
        public ApiCollection DetailsHybridMuleFlow(string resourceName, string categoryName, string applicationName)
        {
            var currentSettings = ReadFromSettingsFileJson<RemoteConfigurationSettingsModel>();

            var response = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

            if (response != null)
            {
                return response;
            }

            var mules = _settings.MuleHybrids;
            // The application id comes from the hybrid object that lists applicationName.
            // FlowDetailsHelper separately finds the object that lists the flow named resourceName
            // and builds the helper and flow id from it. Both lookups use SingleOrDefault, so both
            // throw on duplicates.
            var currentMule4 = mules.SingleOrDefault(m => m.Applications.Any(muA => Strings.Compare(muA.Name, applicationName, true)));
            var applicationId = GetMuleApplicationId(applicationName, currentMule4);

            // FlowDetailsHelper also creates the empty collection that this method fills.
            FlowDetailsHelper(resourceName, applicationName, out var collection, out var flowId, out var helper);

            // The flows are fetched by applicationId, and a flow is kept only if its Id equals the
            // configured flowId.
            var flow = helper.GetFlows(applicationId).FirstOrDefault(flo => flo.Id == flowId);

            if (flow != null)
            {
                flow.FormattedLocalTimeCreated = flow.TimeCreatedDateTimeOffset.LocalDateTime.ToFormattedDateTime(currentSettings.CultureInfo);
                flow.FormattedUTCTimeCreated = flow.TimeCreatedDateTimeOffset.ToFormattedDateTime(currentSettings.CultureInfo);
                flow.FormattedLocalTimeUpdated = flow.TimeUpdatedDateTimeOffset.LocalDateTime.ToFormattedDateTime(currentSettings.CultureInfo);
                flow.FormattedUTCTimeUpdated = flow.TimeUpdatedDateTimeOffset.ToFormattedDateTime(currentSettings.CultureInfo);
                collection.Items.Add(new Item
                {
                    Data = new MuleHybridFlowDetailsViewModel(flow, applicationName)
                });

                collection.Template = GetTemplate("HybridMuleFlowDetails");
            }
            else
            {
                var returnError = new Error
                {
                    Title = "Information",
                    Message = $"The Mule server '{resourceName}' does not match with any of the deployed server."
                };

                collection.Items.Add(new Item { Data = returnError });

                collection.Template = GetTemplate("Information");
            }

            return Response_Ok(collection);
        }

        /// <summary>
        /// Applies the same cloud-hub test as Details before authentication, with switchOn true.
        /// </summary>
        public ApiCollection StartAction(string resourceName, string categoryName, string applicationName)
        {
            return CheckIfCloudHub(resourceName) ? ActionCloudHubMuleApplication(resourceName, categoryName, applicationName, true) : ActionHybridMuleApplication(resourceName, categoryName, applicationName, true);
        }

        /// <summary>
        /// Same dispatch as StartAction with switchOn false.
        /// </summary>
        public ApiCollection StopAction(string resourceName, string categoryName, string applicationName)
        {
            return CheckIfCloudHub(resourceName) ? ActionCloudHubMuleApplication(resourceName, categoryName, applicationName, false) : ActionHybridMuleApplication(resourceName, categoryName, applicationName, false);
        }

        /// <summary>
        /// Starts the cloud-hub application named by applicationName when switchOn is true, or
        /// stops it when false, in the environment from resourceName's second segment. The helper's
        /// return value isn't examined, so the reply is a success whenever no call throws.
        /// </summary>
        private ApiCollection ActionCloudHubMuleApplication(string resourceName, string categoryName, string applicationName, bool switchOn)
        {
            var response = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

            if (response != null)
            {
                return response;
            }

            var currentMuleObject = GetMuleObjectByApplicationName(applicationName);
            var environment = GetMuleEnvironment(resourceName, currentMuleObject);
            var helper = new CloudHubsManagementHelper(default, currentMuleObject, environment);

            var collection = new Collection { Items = new List<Item>() };

            if (switchOn)
            {
                helper.StartApplication(applicationName);
                var returnError1 = new Error
                {
                    Title = "Success",
                    Message = $"The Mule application '{applicationName}' is now started"
                };
                collection.Items.Add(new Item { Data = returnError1 });
                collection.Template = GetTemplate("Execute");
                return Response_Ok(collection);
            }

            helper.StopApplication(applicationName);
            var returnError2 = new Error
            {
                Title = "Success",
                Message = $"The Mule application '{applicationName}' is now stopped"
            };
            collection.Items.Add(new Item { Data = returnError2 });
            collection.Template = GetTemplate("Execute");
            return Response_Ok(collection);
        }

        /// <summary>
        /// The hybrid counterpart does check the outcome. The helper's ApiResponse goes through
        /// GetHybridStandardErrors, which can replace the success title, message and template. The
        /// application is addressed by its configured MuleApplicationId, which is 0 when
        /// applicationName isn't listed.
        /// </summary>
        public ApiCollection ActionHybridMuleApplication(string resourceName, string categoryName, string applicationName, bool switchOn)
        {
            var collection = new Collection { Items = new List<Item>() };
            // template starts as 'Execute' and is passed by ref, so a failed call can switch it to
            // 'InfoAlert'.
            var template = "Execute";

            var response = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

            if (response != null)
            {
                return response;
            }

            // FirstOrDefault, as in DetailsHybridMuleApplications, so the first hybrid object
            // listing the application is used.
            var condition = _settings.MuleHybrids.FirstOrDefault(m => m.Applications.Any(muA => Strings.Compare(muA.Name, applicationName, true)));
            var environment = GetMuleEnvironment(resourceName, condition);
            var applicationId = GetMuleApplicationId(applicationName, condition);
            var helper = new HybridsManagementHelper(default, condition, environment);

            string title;
            string message;
            if (switchOn)
            {
                var response1 = helper.StartApplication(applicationId);
                title = "Success";
                message = $"The Mule application '{applicationName}' is now started";
                // For example, a 404 response changes the reply to Title 'NotFound', the response
                // body as Message, and the 'InfoAlert' template, while a 200 keeps the success
                // text.
                GetHybridStandardErrors(response1, ref title, ref message, ref template);
                var returnError3 = new Error { Title = title, Message = message };
                collection.Items.Add(new Item { Data = returnError3 });
                collection.Template = GetTemplate(template);
                return Response_Ok(collection);
            }

            var response2 = helper.StopApplication(applicationId);
            var title2 = "Success";
            var message2 = $"The Mule application '{applicationName}' is now stopped";
            GetHybridStandardErrors(response2, ref title2, ref message2, ref template);
            var returnError4 = new Error { Title = title2, Message = message2 };
            collection.Items.Add(new Item { Data = returnError4 });
            collection.Template = GetTemplate(template);
            return Response_Ok(collection);
        }

        /// <summary>
        /// Restart entry point; the true flag selects RestartServer in ActionHybridMuleServer.
        /// </summary>
        public ApiCollection RestartHybridMuleServer(string resourceName, string categoryName, string applicationName)
        {
            return ActionHybridMuleServer(resourceName, categoryName, applicationName, true);
        }

        public ApiCollection StopHybridMuleServer(string resourceName, string categoryName, string applicationName)
        {
            return ActionHybridMuleServer(resourceName, categoryName, applicationName, false);
        }

        /// <summary>
        /// Restarts the hybrid server named by resourceName when switchOn is true, or stops it when
        /// false. The server is addressed by its configured MuleResourceId, which is 0 when the
        /// server isn't listed. An empty applicationName passes validation only when categoryName
        /// is 'Mule Server'.
        /// </summary>
        public ApiCollection ActionHybridMuleServer(string resourceName, string categoryName, string applicationName, bool switchOn)
        {
            var template = "Execute";

            var response = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

            if (response != null)
            {
                return response;
            }

            var collection = new Collection { Items = new List<Item>() };

            var condition = GetMuleObjectByServerName(resourceName);
            var serverId = GetMuleServerId(resourceName, condition);
            var environment = GetMuleEnvironment(resourceName, condition);
            var helper = new HybridsManagementHelper(default, condition, environment);

            if (switchOn)
            {
                var title1 = "Success";
                var message1 = "The Mule server is now restarted";
                // The ApiResponse from RestartServer is mapped in place, and a non-OK status
                // replaces the fixed success text.
                GetHybridStandardErrors(helper.RestartServer(serverId), ref title1, ref message1, ref template);
                var returnError1 = new Error { Title = title1, Message = message1 };
                collection.Items.Add(new Item { Data = returnError1 });
                collection.Template = GetTemplate(template);
                return Response_Ok(collection);
            }

            var title2 = "Success";
            var message2 = "The Mule server is now stopped";
            GetHybridStandardErrors(helper.StopServer(serverId), ref title2, ref message2, ref template);
            var returnError2 = new Error { Title = title2, Message = message2 };
            collection.Items.Add(new Item { Data = returnError2 });
            collection.Template = GetTemplate(template);
            return Response_Ok(collection);
        }

        public ApiCollection StartHybridMuleFlow(string resourceName, string categoryName, string applicationName)
        {
            return ActionHybridMuleFlow(resourceName, categoryName, applicationName, true);
        }

        public ApiCollection StopHybridMuleFlow(string resourceName, string categoryName, string applicationName)
        {
            return ActionHybridMuleFlow(resourceName, categoryName, applicationName, false);
        }

        /// <summary>
        /// Starts or stops a hybrid flow after reading its DesiredStatus. A request for the state
        /// the flow is already meant to be in gets a Conflict reply and no remote call.
        /// </summary>
        public ApiCollection ActionHybridMuleFlow(string resourceName, string categoryName, string applicationName, bool switchOn)
        {
            var template = "Execute";

            var response = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

            if (response != null)
            {
                return response;
            }

            // Uses the same split lookup as DetailsHybridMuleFlow: the application id comes from
            // this SingleOrDefault, and the flow id and helper come from FlowDetailsHelper.
            var currentMule4Object = _settings.MuleHybrids.SingleOrDefault(m => m.Applications.Any(muA => Strings.Compare(muA.Name, applicationName, true)));
            var applicationId = GetMuleApplicationId(applicationName, currentMule4Object);

            FlowDetailsHelper(resourceName, applicationName, out var collection, out var flowId, out var helper);
            // status is compared against the literals 'STARTED' and 'STOPPED' below. Any other
            // value lets the start or stop call go ahead.
            var status = helper.GetFlowById(applicationId, flowId).DesiredStatus;

            string title;
            string message;
            if (switchOn)
            {
                title = "Success";
                message = $"The Mule flow {resourceName} in application {applicationName} is now started";
                // For example, switchOn true with status 'STARTED' gives Title 'Conflict' and
                // template 'InfoAlert'. With status 'STOPPED' it calls StartFlow and keeps
                // 'Success' unless the response is not OK.
                if (Strings.Compare(status, "STARTED", true))
                {
                    title = "Conflict";
                    message = "The Mule flow must be stopped to perform this operation";
                    template = "InfoAlert";
                }
                else
                {
                    var response1 = helper.StartFlow(applicationId, flowId);
                    GetHybridStandardErrors(response1, ref title, ref message, ref template);
                }

                var returnError1 = new Error { Title = title, Message = message };
                collection.Items.Add(new Item { Data = returnError1 });
                collection.Template = GetTemplate(template);
                return Response_Ok(collection);
            }

            var title2 = "Success";
            var message2 = "The Mule flow is now stopped";
            // This is the mirror of the start branch: a flow whose DesiredStatus is already
            // 'STOPPED' gets the Conflict reply instead of a StopFlow call.
            if (Strings.Compare(status, "STOPPED", true))
            {
                title2 = "Conflict";
                message2 = "The Mule flow must be in the started state to perform this operation";
                template = "InfoAlert";
            }
            else
            {
                var response2 = helper.StopFlow(applicationId, flowId);
                GetHybridStandardErrors(response2, ref title2, ref message2, ref template);
            }

            var returnError2 = new Error { Title = title2, Message = message2 };
            collection.Items.Add(new Item { Data = returnError2 });
            collection.Template = GetTemplate(template);
            return Response_Ok(collection);
        }

        /// <summary>
        /// Leaves the three values untouched only for HttpStatusCode.OK. Any other status,
        /// including other 2xx codes such as 204, puts the enum name ('NoContent') in the title and
        /// the body in the message, and sets the template to 'InfoAlert'.
        /// </summary>
        private static void GetHybridStandardErrors(ApiResponse response, ref string title, ref string message, ref string templatename)
        {
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return;
            }

            title = response.StatusCode.ToString();
            message = response.Body;
            templatename = "InfoAlert";
        }

        /// <summary>
        /// Picks the environment whose name equals the second '/' segment of resourceName; for
        /// example, 'Org/Test/Cloud Hub' selects 'Test'. A name without '/' yields an empty
        /// segment, and a missing match gives null. muleObject must not be null.
        /// </summary>
        private AnypointEnvironment GetMuleEnvironment(string resourceName, Mule4Object muleObject)
        {
            var splittedName = SplitApplicationNameOn(resourceName, '/');
            var environment = splittedName.secondPart;

            return muleObject.Environments.FirstOrDefault(env => Strings.Compare(env.Environment, environment, true));
        }

        /// <summary>
        /// Returns the first three segments and pads missing ones with empty strings: 'a/b' gives
        /// ('a','b',''), and 'a/b/c/d' gives ('a','b','c') with 'd' dropped. A string without the
        /// separator gives three empty strings rather than the whole name in the first part, and
        /// null or empty input throws.
        /// </summary>
        private (string firstPart, string secondPart, string thirdPart) SplitApplicationNameOn(string applicationName, char splitOn)
        {
            if (string.IsNullOrEmpty(applicationName))
            {
                throw new Exception("Application name can not be empty or null.");
            }

            if (!applicationName.Contains(splitOn))
            {
                return ("", "", "");
            }

            var split = applicationName.Split(splitOn);

            return (split.Length > 0 ? split[0] : "", split.Length > 1 ? split[1] : "", split.Length > 2 ? split[2] : "");
        }

        /// <summary>
        /// Returns the configured MuleApplicationId of the first application whose name matches, or
        /// 0 when none does. Unlike GetMuleServerId, it requires a non-null muleObject.
        /// </summary>
        private static int GetMuleApplicationId(string applicationName, MuleObjectBase muleObject)
        {
            var app = muleObject.Applications.FirstOrDefault(application => Strings.Compare(application.Name, applicationName, true));

            var appId = 0;

            if (app != null)
            {
                appId = app.MuleApplicationId;
            }

            return appId;
        }

        /// <summary>
        /// Returns the configured MuleResourceId of the first server named resourceName, or 0 when
        /// muleObject is null or lists no such server.
        /// </summary>
        private int GetMuleServerId(string resourceName, Mule4Object muleObject)
        {
            var serverId = 0;

            if (muleObject == null)
            {
                return serverId;
            }

            var server = muleObject.Servers.FirstOrDefault(app => Strings.Compare(app.Name, resourceName, true));

            if (server != null)
            {
                serverId = server.MuleResourceId;
            }

            return serverId;
        }

        /// <summary>
        /// resourceName must have at least three '/' segments, because the third is compared with
        /// 'Cloud Hub'. For example, 'Org/Test/Cloud Hub' gives true, 'Org/Test/srv01' gives false,
        /// and 'Org/Test' throws IndexOutOfRangeException. Null or empty input throws
        /// NullReferenceException explicitly.
        /// </summary>
        private bool CheckIfCloudHub(string resourceName)
        {
            if (string.IsNullOrEmpty(resourceName))
            {
                throw new NullReferenceException("Resource should not be empty");
            }

            return Strings.Compare(resourceName.Split('/')[2], "Cloud Hub", true);
        }

        /// <summary>
        /// Bundles the three values the flow methods need: a new empty collection, the configured
        /// flow id, and a helper built from the hybrid object that lists a flow named resourceName.
        /// That object is found by flow name alone, with SingleOrDefault.
        /// </summary>
        private void FlowDetailsHelper(string resourceName, string applicationName, out Collection collection, out int flowId, out HybridsManagementHelper managementHelper)
        {
            collection = new Collection { Items = new List<Item>() };
            var condition = _settings.MuleHybrids.SingleOrDefault(m => m.Flows.Any(muA => Strings.Compare(muA.Name, resourceName, true)));
            flowId = GetMuleFlowId(resourceName, condition);
            var environment = GetMuleEnvironment(resourceName, condition);
            managementHelper = new HybridsManagementHelper(default, condition, environment);
        }

        /// <summary>
        /// Mirrors GetMuleServerId over Flows: returns the MuleResourceId of the first matching
        /// flow, or 0 for a null object or no match.
        /// </summary>
        private int GetMuleFlowId(string resourceName, Mule4Object muleObject)
        {
            var flowId = 0;

            if (muleObject == null)
            {
                return flowId;
            }

            var flow = muleObject.Flows.FirstOrDefault(app => Strings.Compare(app.Name, resourceName, true));

            if (flow != null)
            {
                flowId = flow.MuleResourceId;
            }

            return flowId;
        }

        /// <summary>
        /// Constructor accepts API Version as first parameter
        /// </summary>
        /// <param name="sourceManager"></param>
        /// <param name="version">The short version of the API</param>
        /// <param name="apiConnection"></param>
        /// <param name="currentUser"></param>
        /// <param name="settings"></param>
        public ServiceApi(ref SourceManager sourceManager, string version, ref ApiConnection apiConnection, string currentUser, ref IServiceSettings settings) : base(version, ref apiConnection, currentUser, ref settings, typeof(ServiceApi))
        {
            // The cast throws InvalidCastException unless the settings passed in are an
            // ExtendedServiceSettings.
            _settings = (ExtendedServiceSettings)settings;
            _sourceManager = sourceManager;
            // Generated once here and reused by GetCollectionConfiguration and SaveConfiguration
            // for the life of this instance.
            _cacheKeyConfiguration = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Read from Settings.json
        /// </summary>
        /// <returns></returns>
        public static string ReadFromSettingsFileDisk()
        {
            // Static pass-through to ReadFromSettingsFile, usable without an instance.
            return ReadFromSettingsFile();
        }

        /// <summary>
        /// Returns the SourceManager's current source with an ETag after the authentication check.
        /// </summary>
        public override Source Source()
        {
            if (!IsAuthenticated())
            {
                return Source_Unauthorized();
            }

            var source = _sourceManager.GetSource();
            return Source_Ok_WithEtag(source);
        }

        public override ApiCollection Actions(string filter = "")
        {
            if (!IsAuthenticated())
            {
                return Response_Unauthorized();
            }

            // The collection carries _version and one Item per action, in GetActions order. An
            // unknown filter gives an empty but successful collection.
            var collection = new Collection { Version = _version, Items = new List<Item>() };

            var actions = GetActions(filter);

            foreach (var action in actions)
            {
                var itm = new Item { Data = action };
                collection.Items.Add(itm);
            }

            return Response_Ok_WithEtag(collection);
        }

        /// <summary>
        /// Copies a validated model into the live settings object, changing it in place rather than
        /// replacing it, even though it arrives by ref.
        /// </summary>
        public static void UpdateServiceSettingsFromModel(ref ExtendedServiceSettings settings, SettingsModel settingsModel)
        {
            // The debug flag is written to the static DebugFlag as well as the settings, so it
            // applies to all code reading DebugFlag, not only to these settings.
            DebugFlag.DebugMode = settingsModel.Debug;
            settings.EnableDebugOutput = settingsModel.Debug;
            settings.Environment = settingsModel.Environment;

            // Runtime entries are matched by Name and Address. The Mules4 probes built in
            // UpdateMule4Settings carry only Name.
            Mule3(settings, settingsModel, new MuleObject.MuleObjectComparer());
            Mule4(settings, settingsModel, new Mule4ObjectComparer());
        }

        /// <summary>
        /// Reconciles settings.Mules with the model: entries without a match in the model are
        /// dropped, matches are updated and new entries added. A null model list clears the whole
        /// list. PollingInterval is forced to 15 in both paths, whatever value was stored.
        /// </summary>
        private static void Mule3(ExtendedServiceSettings settings, SettingsModel settingsModel, MuleObject.MuleObjectComparer muleComparer)
        {
            if (settingsModel.Mules == null)
            {
                settings.Mules = new List<MuleObject>();
                return;
            }

            // The probe copies only Name and Address from the stored entry, so no other stored
            // field can affect the match.
            settings.Mules = settings.Mules.Where(s => settingsModel.Mules.Any(m => muleComparer.Equals(new MuleObject { Name = s.Name, Address = s.Address }, m))).ToList();

            foreach (var muleFromSettingsModel in settingsModel.Mules)
            {
                // SingleOrDefault throws if two stored entries match one model entry. On the save
                // path, IsValideConfiguration's duplicate check on the model runs before this.
                var currentMuleSetting = settings.Mules.SingleOrDefault(s => muleComparer.Equals(new MuleObject { Name = s.Name, Address = s.Address }, muleFromSettingsModel));

                if (currentMuleSetting != null)
                {
                    currentMuleSetting.Enabled = muleFromSettingsModel.Enabled;
                    currentMuleSetting.Name = muleFromSettingsModel.Name;
                    currentMuleSetting.Address = muleFromSettingsModel.Address;
                    currentMuleSetting.PollingInterval = 15;
                }
                else
                {
                    currentMuleSetting = new MuleObject
                    {
                        Enabled = muleFromSettingsModel.Enabled,
                        Name = muleFromSettingsModel.Name,
                        Address = muleFromSettingsModel.Address,
                        PollingInterval = 15
                    };

                    settings.Mules.Add(currentMuleSetting);
                }
            }
        }

        /// <summary>
        /// A null Mules4 clears both the hybrid and the cloud-hub lists. Otherwise each list is
        /// reconciled against the same Mules4 entries, cloud hubs first.
        /// </summary>
        private static void Mule4(ExtendedServiceSettings settings, SettingsModel settingsModel, Mule4ObjectComparer muleComparer)
        {
            if (settingsModel.Mules4 == null)
            {
                settings.MuleHybrids = new List<Mule4Object>();
                settings.MuleCloudHubs = new List<Mule4Object>();
                return;
            }

            UpdateMule4Settings(settings, settingsModel, muleComparer, false);
            UpdateMule4Settings(settings, settingsModel, muleComparer, true);
        }

        /// <summary>
        /// isHybrid selects which list is reconciled. The filtered copy is written back to the
        /// settings before the loop, so entries added in the loop land in the list the settings now
        /// hold.
        /// </summary>
        private static void UpdateMule4Settings(ExtendedServiceSettings settings, SettingsModel settingsModel, Mule4ObjectComparer muleComparer, bool isHybrid)
        {
            var currentMules = isHybrid ? settings.MuleHybrids : settings.MuleCloudHubs;

            // Only Name is copied into the probe, so the match ignores every other stored field.
            // ToList makes a new list, which is why the assignment back to settings is required.
            currentMules = currentMules.Where(s => settingsModel.Mules4.Any(m => muleComparer.Equals(new Mule4Object { Name = s.Name }, m)))
                                        .ToList();

            // The sources no longer in the model leave the settings, so the SourceManager stops them.
            if (isHybrid) settings.MuleHybrids = currentMules; else settings.MuleCloudHubs = currentMules;

            foreach (var muleFromSettingsModel in settingsModel.Mules4)
            {
                var currentMuleSetting = currentMules.SingleOrDefault(s => muleComparer.Equals(new Mule4Object { Name = s.Name }, muleFromSettingsModel));
                // The update or creation runs once per environment of the model entry. The first
                // pass creates the object when it is missing, and later passes overwrite it with
                // the same values. A model entry with an empty Environments list is neither
                // created nor updated, though an existing match survives the filter with its old
                // values.
                foreach (var environment in muleFromSettingsModel.Environments)
                {
                    if (currentMuleSetting != null)
                    {
                        currentMuleSetting.Enabled = muleFromSettingsModel.Enabled;
                        currentMuleSetting.IsEUPanel = muleFromSettingsModel.IsEUPanel;
                        currentMuleSetting.Name = muleFromSettingsModel.Name;
                        currentMuleSetting.Address = muleFromSettingsModel.Address;
                        currentMuleSetting.UserName = muleFromSettingsModel.UserName;
                        currentMuleSetting.Password = muleFromSettingsModel.Password;
                        currentMuleSetting.UseConnectedAppsAuth = muleFromSettingsModel.UseConnectedAppsAuth;
                        currentMuleSetting.UseProxy = muleFromSettingsModel.UseProxy;
                        currentMuleSetting.ProxyUri = muleFromSettingsModel.ProxyUri;
                        currentMuleSetting.ProxyPort = muleFromSettingsModel.ProxyPort;
                        currentMuleSetting.ProxyUsername = muleFromSettingsModel.ProxyUsername;
                        currentMuleSetting.ProxyPassword = muleFromSettingsModel.ProxyPassword;
                        currentMuleSetting.PollingInterval = 15;
                        // Environments is assigned by reference, so the stored object and the
                        // model share one list.
                        currentMuleSetting.Environments = muleFromSettingsModel.Environments;
                        currentMuleSetting.OrganizationId = muleFromSettingsModel.OrganizationId;
                    }
                    else
                    {
                        currentMuleSetting = new Mule4Object
                        {
                            Enabled = muleFromSettingsModel.Enabled,
                            IsEUPanel = muleFromSettingsModel.IsEUPanel,
                            Name = muleFromSettingsModel.Name,
                            Address = muleFromSettingsModel.Address,
                            UserName = muleFromSettingsModel.UserName,
                            Password = muleFromSettingsModel.Password,
                            UseConnectedAppsAuth = muleFromSettingsModel.UseConnectedAppsAuth,
                            UseProxy = muleFromSettingsModel.UseProxy,
                            ProxyUri = muleFromSettingsModel.ProxyUri,
                            ProxyPort = muleFromSettingsModel.ProxyPort,
                            ProxyUsername = muleFromSettingsModel.ProxyUsername,
                            ProxyPassword = muleFromSettingsModel.ProxyPassword,
                            PollingInterval = 15,
                            Environments = muleFromSettingsModel.Environments,
                            OrganizationId = muleFromSettingsModel.OrganizationId
                        };

                        currentMules.Add(currentMuleSetting);
                    }
                }
            }
        }

        /// <summary>
        /// The authentication check sits inside the try, so any exception, from it or from building
        /// the collection, becomes a 500 that carries only the exception message.
        /// </summary>
        public override ApiCollection Configuration()
        {
            try
            {
                if (!IsAuthenticated())
                {
                    return Response_Unauthorized();
                }

                return Response_Ok_WithEtag(GetCollectionConfiguration());
            }
            catch (Exception e)
            {
                return Response_InternalServerError("500", "Error", e.Message);
            }
        }

        /// <summary>
        /// Parses the posted JSON with protected-string conversion, upgrades it to the latest
        /// settings version and validates it before anything changes. A failed validation returns
        /// 400 with every error found and leaves memory, file and sources untouched.
        /// </summary>
        public override ApiCollection SaveConfiguration(string settings)
        {
            try
            {
                if (!IsAuthenticated())
                {
                    return Response_Unauthorized();
                }

                var settingsConfiguration = JsonToSettings<RemoteConfigurationSettingsModel>(settings, ProtectedStringConverterSettings.All);
                // RefreshToLatestVersion's result is cast to SettingsModel. If it is of another
                // type, the InvalidCastException is caught below and becomes a 500.
                var releasedModel = (SettingsModel)Core.RefreshToLatestVersion(settingsConfiguration);

                if (!IsValideConfiguration(releasedModel, out var errors))
                {
                    return Response_BadRequest("", "Configuration error", "The configuration contains errors and was not saved, " +
                                                                          "update the configuration and retry save operation.", errors);
                }

                // In-memory settings are updated before the file write and the source reload, so
                // the reloaded sources see the new values.
                UpdateServiceSettingsFromModel(ref _settings, releasedModel);

                // Writes the upgraded model, not the posted JSON, so the file is kept at the
                // latest version.
                WriteToSettingsFileJson(releasedModel);

                // Restart sources to get changed settings.
                _sourceManager.Reload();

                // Reset Configuration in cache
                var cache = new Cache();
                // Only this instance's key is removed. The GetCollectionConfiguration call below
                // then reads the file just written instead of a stale copy.
                cache.Remove(_cacheKeyConfiguration);

                return Response_Ok(GetCollectionConfiguration());
            }
            catch (Exception e)
            {
                return Response_InternalServerError("500", "Error", e.Message);
            }
        }

        /// <summary>
        /// Collects every problem rather than stopping at the first, and returns true only when the
        /// list stays empty. For example, three Mules sharing Name and Address form one group and
        /// add one error, not two; a Mules4 entry with UseProxy and ProxyPort 0 adds one proxy
        /// error.
        /// </summary>
        private bool IsValideConfiguration(SettingsModel settingsModel, out List<Error> errors)
        {
            errors = new List<Error>();
            var muleComparer = new MuleObject.MuleObjectComparer();

            // The ?. operator makes duplicateMules null when Mules is null, and the test below
            // treats that as no duplicates. Grouping uses MuleObjectComparer as the key equality.
            var duplicateMules = settingsModel.Mules?.Select(ws => ws).GroupBy(ws => ws, muleComparer).Where(wsg => wsg.Count() > 1).ToList();

            if (duplicateMules != null && duplicateMules.Any())
            {
                // Duplicates found
                foreach (var duplicate in duplicateMules)
                {
                    var key = duplicate.Key;

                    errors.Add(new Error
                    {
                        Title = "Name and Address must be unique",
                        Message = $"Mules are unique by Name and Address there are one or more Mules with Name: '{key.Name}' and Address: '{key.Address}'."
                    });
                }
            }

            if (settingsModel.Mules4 != null)
            {
                // Proxy fields are checked only for entries with UseProxy set. A port of 0 or an
                // empty URI fails the check.
                foreach (var mule in settingsModel.Mules4.Where(m => m.UseProxy))
                {
                    if (mule.ProxyPort == 0 || string.IsNullOrEmpty(mule.ProxyUri))
                    {
                        errors.Add(new Error
                        {
                            Title = "Invalid Proxy",
                            Message = $"Please make sure proxy port is greater than '0' and proxy Uri is not empty for '{mule.Name}'"
                        });
                    }
                }
            }

            return errors.Count == 0;
        }

        /// <summary>
        /// Serves the configuration from the cache under this instance's key. On a miss it reads
        /// the settings file, upgrades it, serializes it unindented with protected strings
        /// converted, attaches the schema, and caches the result for DefaultCacheTime.
        /// </summary>
        private Collection GetCollectionConfiguration()
        {
            var cache = new Cache();
            // The null check below treats a null result from Get as a cache miss.
            var fromCache = (RemoteConfiguration)cache.Get(_cacheKeyConfiguration);

            if (fromCache == null)
            {
                fromCache = new RemoteConfiguration();
                var readFromSettingsFileJson = (RemoteConfigurationSettingsModel)Core.RefreshToLatestVersion(ReadFromSettingsFileJson<RemoteConfigurationSettingsModel>());
                fromCache.Settings = SettingsToJson(readFromSettingsFileJson, Formatting.None, ProtectedStringConverterSettings.All);
                fromCache.Schema = RemoteConfigSchemaJsonHelper.GetSchema();
                cache.Add(_cacheKeyConfiguration, fromCache, CachePriority.Default, _settings.DefaultCacheTime);
            }

            return CreateCollection_SingleOk(fromCache);
        }

        /// <summary>
        /// Delegates export to the base class, typed by SettingsModel.
        /// </summary>
        public override ApiCollection ExportConfiguration()
        {
            return ExportConfiguration<SettingsModel>();
        }

        /// <summary>
        /// Delegates import to the base class, typed by SettingsModel.
        /// </summary>
        public override ApiCollection ImportConfiguration(string settings)
        {
            return ImportConfiguration<SettingsModel>(settings);
        }
        #endregion
    }
}
