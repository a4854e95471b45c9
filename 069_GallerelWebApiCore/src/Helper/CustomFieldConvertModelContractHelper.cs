/*
 * Lets custom-field plugins recompute the values of custom fields in three contexts: a flow event,
 * a monitor view and a repository item. Each public entry point walks a list of fields. For every
 * field whose value type names a plugin GUID, it loads the plugin DLLs from a "plugins" folder
 * beside the executing assembly and reports any load failures to the logger and the audit manager.
 * It then picks the plugin with that GUID and checks that its direct base class fits the context.
 * The field's stored values and the context object are converted into plugin contract types and
 * sent to the plugin, and the results are converted back into model values that replace the
 * field's CustomValues in place. Errors during extraction are logged and swallowed, and the same
 * field instance is returned.
 */
namespace Gallerel.WebAPICore.Helper
{
    #region using

    using Microsoft.Extensions.Logging;

    using Gallerel.Libraries.Core;
    using Gallerel.Libraries.Model.Api.v4.FlowEventDetails;
    using Gallerel.Libraries.Model.Config;
    using Gallerel.Libraries.Common.Assemblies;
    using Gallerel.Libraries.Plugins.Core.CustomFieldPlugin;
    using Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces;
    using Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Models;

    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;

    using static System.IO.Path;

    #endregion using

    /// <summary>
    /// Stateless static helper: it has no fields, and every conversion builds new contract or model
    /// objects per call.
    /// </summary>
    internal static class CustomFieldConvertModelContractHelper
    {
        /// <summary>
        /// Extract values from plugins for Custom Fields (list).
        /// </summary>
        /// <param name="customFields">Custom Fields to parse.</param>
        /// <returns>CustomField List</returns>
        internal static List<CustomField> ExtractCustomValuesFromPlugins(List<CustomField> customFields, FlowEventDetailsEvent flowEvent, AuditManager auditManager, Libraries.Utils.Helpers.LogAuditHelper logAuditHelper)
        {
            // A null or empty list is returned as is. The ToList copy is only what gets iterated;
            // each element is changed in place, so the caller's list holds the new values and the
            // same list instance is returned.
            if (customFields != null && customFields.Count > 0)
            {
                customFields.ToList().ForEach(cf => cf.ExtractCustomValuesFromPlugin(flowEvent, auditManager, logAuditHelper));
            }

            return customFields;
        }

        /// <summary>
        /// Extract values from plugins for Custom Fields.
        /// </summary>
        /// <param name="customField">Custom Field to parse.</param>
        /// <returns>CustomField</returns>
        internal static CustomField ExtractCustomValuesFromPlugin(this CustomField customField, FlowEventDetailsEvent flowEvent, AuditManager auditManager, Libraries.Utils.Helpers.LogAuditHelper logAuditHelper)
        {
            // Null fields pass through unchanged, and so do fields whose value type names no
            // plugin GUID; their stored values are kept.
            if (customField != null)
            {
                // DataType Plugin, they can become stale if changed.                    
                if (customField.ValueType.PluginGUID != null)
                {
                    // ExtractFromPlugin returns the same instance it was given, so this
                    // reassignment never swaps the field for another object.
                    customField = ExtractFromPlugin(customField, flowEvent, auditManager, logAuditHelper);
                }
            }

            return customField;
        }

        /// <summary>
        /// Extracts from extension plugin.
        /// </summary>
        /// <param name="customField">The custom field.</param>
        /// <returns></returns>
        private static CustomField ExtractFromPlugin(CustomField customField, FlowEventDetailsEvent flowEvent, AuditManager auditManager, Libraries.Utils.Helpers.LogAuditHelper logAuditHelper)
        {
            // Any failure in the block is logged and swallowed. CustomValues is assigned only
            // after the whole loop completes, so an exception partway through leaves the field's
            // previous values in place.
            try
            {
                // Plugins
                var plugins = Libraries.Common.Assemblies.Plugins.GetPluginsSafe<ICustomFieldPluginBase>(GetAssemblyDirectory + "\\plugins\\", out var notLoadedPluginInstances, "*.dll");
                // Load failures are reported before any matching, whether or not the wanted plugin
                // is among the ones that loaded.
                LogNotLoadedPlugins(auditManager, logAuditHelper, notLoadedPluginInstances);

                // If several loaded plugins share the GUID, the first one returned by the loader
                // is used.
                var plugin = plugins.
                                    Where(p => p.PluginGUID == customField.ValueType.PluginGUID).
                                    FirstOrDefault();

                // Only the direct base class is compared, so a plugin that reaches
                // CustomFieldPluginLogView or CustomFieldPluginFull through an intermediate class
                // is treated as no match.
                if (plugin != null && (plugin.GetType().BaseType == typeof(CustomFieldPluginLogView) || plugin.GetType().BaseType == typeof(CustomFieldPluginFull)))
                {
                    List<Libraries.Plugins.Core.CustomFieldPlugin.Models.CustomValue> customValues = new List<Libraries.Plugins.Core.CustomFieldPlugin.Models.CustomValue>();

                    // Each stored value is sent separately, with the same event and the value
                    // type's Settings. A plugin may return zero, one or many values per input, and
                    // the results are concatenated in input order: two stored values for which the
                    // plugin returns 1 and 3 values give the field 4 values.
                    foreach (Gallerel.Libraries.Model.Config.CustomValue customValue in customField.CustomValues)
                    {
                        // If the plugin does not implement ICustomFieldPluginLogView, the cast
                        // throws and the catch below logs it. The event contract is rebuilt for
                        // every stored value.
                        customValues.AddRange(((ICustomFieldPluginLogView)plugin).ExtractCustomValues(ConvertToContract(customValue), ConvertToContract(flowEvent), customField.ValueType.Settings));
                    }

                    customField.CustomValues = ConvertToModel(customValues, customField);
                }
                else
                {
                    // In this event context, an unknown GUID or a plugin of another kind clears
                    // the field's values to an empty list. The monitor-view and repository paths
                    // keep the stored values in that case.
                    customField.CustomValues = new List<Gallerel.Libraries.Model.Config.CustomValue>();
                }
            }
            catch (Exception ex)
            {
                // The logger is created only when an error occurs. The null-conditional lets the
                // error still be logged, with a null correlation id, when no logAuditHelper is
                // given.
                ILogger logger = Libraries.StaticLoggerFactory.GallerelLoggerFactory.CreateLogger(typeof(CustomFieldConvertModelContractHelper));
                logger.LogError(
                    ex,
                    "logAuditHelper.CorrelationId: {logAuditHelper.CorrelationId}, Error: {error}",
                    logAuditHelper?.CorrelationId,
                    ex.Message);
            }

            return customField;
        }

        /// <summary>
        /// Gets the assembly directory.
        /// </summary>
        /// <value>
        /// The assembly directory.
        /// </value>
        private static string GetAssemblyDirectory
        {
            get
            {
                // CodeBase gives the assembly location as a file URI, so it is turned into a local
                // path, and UnescapeDataString decodes escapes such as "%20" back into spaces.
                string codeBase = Assembly.GetExecutingAssembly().CodeBase;

                // Make the file location a URI path.

                UriBuilder uri = new UriBuilder(codeBase);
                string path = Uri.UnescapeDataString(uri.Path);

                // When nothing exists at the decoded path, a directory is created there. The
                // parent folder of that path is then returned, which for the assembly file is the
                // folder that contains it.
                if (!global::System.IO.Directory.Exists(path) && !global::System.IO.File.Exists(path))
                {
                    global::System.IO.Directory.CreateDirectory(path);
                }

                return global::System.IO.Path.GetDirectoryName(path);
            }
        }

        #region Convert Plugin Contracts to Gallerel.Libraries.Model.Config

        /// <summary>
        /// Converts plugin results back into model values and keeps their order; an empty input
        /// gives an empty list.
        /// </summary>
        private static List<Gallerel.Libraries.Model.Config.CustomValue> ConvertToModel(this List<Libraries.Plugins.Core.CustomFieldPlugin.Models.CustomValue> customValues, CustomField customField)
        {
            List<Gallerel.Libraries.Model.Config.CustomValue> conversion = new List<Gallerel.Libraries.Model.Config.CustomValue>();

            foreach (var customValue in customValues)
            {
                conversion.Add(ConvertToModel(customValue, customField));
            }

            return conversion;
        }

        private static Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Models.CustomValue ConvertToContract(this Gallerel.Libraries.Model.Config.CustomValue customValue)
        {
            // Only Value, Description and WebSite reach the plugin; no other property of the model
            // value is passed.
            Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Models.CustomValue cv = new Libraries.Plugins.Core.CustomFieldPlugin.Models.CustomValue()
            {
                Value = customValue.Value,
                Description = customValue.Description,
                WebSite = customValue.WebSite,
            };
            return cv;
        }

        private static Gallerel.Libraries.Model.Config.CustomValue ConvertToModel(this Libraries.Plugins.Core.CustomFieldPlugin.Models.CustomValue customValue, CustomField customField)
        {
            // The plugin contract carries no value type, so each result is stamped with the owning
            // field's ValueType, and all results share that same reference.
            Gallerel.Libraries.Model.Config.CustomValue cv = new Libraries.Model.Config.CustomValue()
            {
                ValueType = customField.ValueType,
                Value = customValue.Value,
                Description = customValue.Description,
                WebSite = customValue.WebSite,
            };
            return cv;
        }

        #region EventMessage

        private static EventMessage ConvertToContract(this FlowEventDetailsEvent flowEvent)
        {
            // A null event still yields a non-null EventMessage, so the plugin receives an object
            // whose Event, Context and SearchFieldValues keep their defaults.
            EventMessage eventMessage = new EventMessage();

            if (flowEvent != null)
            {
                eventMessage.Event = MapEventToContract(flowEvent);
                eventMessage.Context = flowEvent.Context;

                // SearchFieldValues keeps its default when the event has no search fields.
                if (flowEvent.EventDetailsSearchFields != null)
                {
                    eventMessage.SearchFieldValues = ConvertToContract(flowEvent.EventDetailsSearchFields);
                }
            }

            return eventMessage;
        }

        private static Event MapEventToContract(this FlowEventDetailsEvent flowEvent)
        {
            // As with the message, a null event gives an Event contract with default values, not
            // null.
            Event eventContract = new Event();

            // Map Event
            if (flowEvent != null)
            {
                eventContract.EventId = flowEvent.EventId;
                // The offset timestamp is converted to its UTC DateTime: 10:00 at +02:00 becomes
                // 08:00 UTC.
                eventContract.LogDateTime = flowEvent.LogDateTime.UtcDateTime;
                eventContract.SequenceNo = flowEvent.SequenceNo;
                eventContract.AgentCategoryId = flowEvent.AgentCategoryId;
                eventContract.EventNumber = flowEvent.EventNumber;
                // A missing GUID is sent as Guid.Empty, so a plugin sees the same value for a
                // missing id and an empty one; LocalInterchangeId below is handled the same way.
                eventContract.MessageGuid = flowEvent.MessageGuid ?? Guid.Empty;
                eventContract.MessageTypeId = flowEvent.MessageTypeId;
                eventContract.OriginalMessageTypeName = flowEvent.OriginalMessageTypeName;
                // Size is narrowed to a nullable int with an explicit cast.
                eventContract.Size = (int?)flowEvent.Size;
                eventContract.LogText = flowEvent.LogText;
                // The two ProcessingState enums are matched by numeric value, not by name, so both
                // must keep the same underlying numbers.
                eventContract.ProcessingState = (Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Models.ProcessingState)flowEvent.ProcessingState;
                eventContract.LogStatusId = flowEvent.LogStatusId;
                eventContract.ReceiptStatusId = flowEvent.ReceiptStatusId;
                eventContract.ServiceInstanceActivityId = flowEvent.ServiceInstanceActivityId;
                eventContract.ServiceInstanceSequenceNo = flowEvent.ServiceInstanceSequenceNo;
                eventContract.ProcessingMachineName = flowEvent.ProcessingMachineName;
                eventContract.ProcessName = flowEvent.ProcessName;
                eventContract.ProcessingModuleName = flowEvent.ProcessingModuleName;
                eventContract.ProcessingModuleType = flowEvent.ProcessingModuleType;
                eventContract.ProcessingTime = flowEvent.ProcessingTime;
                eventContract.ApplicationInterchangeId = flowEvent.ApplicationInterchangeId;
                eventContract.LocalInterchangeId = flowEvent.LocalInterchangeId ?? Guid.Empty;
                eventContract.EndpointUri = flowEvent.EndpointUri;
                eventContract.EndpointName = flowEvent.EndpointName;
                eventContract.EndpointDirection = flowEvent.EndpointDirection;
                eventContract.EndpointId = flowEvent.EndpointId;
            }

            return eventContract;
        }

        private static IList<Libraries.Plugins.Core.CustomFieldPlugin.Models.SearchFieldValue> ConvertToContract(this List<Libraries.Model.Api.v4.FlowEventDetails.FlowEventDetailsSearchField> eventDetailsSearchFields)
        {
            // Flattens the event's search fields into one list of name/value pairs; a null input
            // gives an empty list.
            List<Libraries.Plugins.Core.CustomFieldPlugin.Models.SearchFieldValue> searchFields = new List<Libraries.Plugins.Core.CustomFieldPlugin.Models.SearchFieldValue>();

            if (eventDetailsSearchFields != null)
            {
                foreach (var eventDetailsSearchField in eventDetailsSearchFields)
                {
                    // Each value becomes its own entry and repeats its parent field's Name and
                    // SearchFieldId. A field with values "A" and "B" yields two entries with the
                    // same SearchFieldId, and a field with no values yields none.
                    foreach (var eventDetailsSearchFieldValue in eventDetailsSearchField.SearchFieldValues)
                    {
                        Libraries.Plugins.Core.CustomFieldPlugin.Models.SearchFieldValue sfv = new Libraries.Plugins.Core.CustomFieldPlugin.Models.SearchFieldValue()
                        {
                            Name = eventDetailsSearchField.Name,
                            SearchFieldId = eventDetailsSearchField.SearchFieldId,
                            Value = eventDetailsSearchFieldValue.Value,
                            SearchFieldValueId = eventDetailsSearchFieldValue.SearchFieldValueId
                        };

                        searchFields.Add(sfv);
                    }
                }
            }

            return searchFields;
        }

        #endregion EventMessage

        #region Monitor Views

        /// <summary>
        /// Extract values from plugins for Custom Fields (list).
        /// </summary>
        /// <param name="customFields">Custom Fields to parse.</param>
        /// <returns>CustomField List</returns>
        internal static List<CustomField> ExtractCustomValuesFromPlugins(List<CustomField> customFields, Gallerel.Libraries.Model.Config.MonitorView monitorView, AuditManager auditManager, Libraries.Utils.Helpers.LogAuditHelper logAuditHelper)
        {
            // Same contract as the event overload: null or empty lists are returned unchanged, and
            // elements are updated in place.
            if (customFields != null && customFields.Count > 0)
            {
                customFields.ToList().ForEach(cf => cf.ExtractCustomValuesFromPlugin(monitorView, auditManager, logAuditHelper));
            }

            return customFields;
        }

        /// <summary>
        /// Extract values from plugins for Custom Fields.
        /// </summary>
        /// <param name="customField">Custom Field to parse.</param>
        /// <returns>CustomField</returns>
        internal static CustomField ExtractCustomValuesFromPlugin(this CustomField customField, Gallerel.Libraries.Model.Config.MonitorView monitorView, AuditManager auditManager, Libraries.Utils.Helpers.LogAuditHelper logAuditHelper)
        {
            // Null fields, and fields without a plugin GUID, are returned with their stored values
            // untouched.
            if (customField != null)
            {
                // DataType Plugin, they can become stale if changed.
                if (customField.ValueType.PluginGUID != null)
                {
                    customField = ExtractFromPlugin(customField, monitorView, auditManager, logAuditHelper);
                }
            }

            return customField;
        }

        /// <summary>
        /// Extracts from extension plugin.
        /// </summary>
        /// <param name="customField">The custom field.</param>
        /// <returns></returns>
        private static CustomField ExtractFromPlugin(CustomField customField, Gallerel.Libraries.Model.Config.MonitorView monitorView, AuditManager auditManager, Libraries.Utils.Helpers.LogAuditHelper logAuditHelper)
        {
            // As in the event path, errors are logged and swallowed, and CustomValues changes only
            // if every stored value was processed.
            try
            {
                // Plugins
                var plugins = Libraries.Common.Assemblies.Plugins.GetPluginsSafe<ICustomFieldPluginBase>(GetAssemblyDirectory + "\\plugins\\", out var notLoadedPluginInstances, "*.dll");
                LogNotLoadedPlugins(auditManager, logAuditHelper, notLoadedPluginInstances);

                var plugin = plugins.
                                    Where(p => p.PluginGUID == customField.ValueType.PluginGUID).
                                    FirstOrDefault();

                // Unlike the event path, a missing or non-matching plugin leaves the stored values
                // unchanged; there is no else branch.
                if (plugin != null)
                {
                    // Monitor-view and full plugins qualify, judged by direct base class only.
                    if (plugin.GetType().BaseType == typeof(CustomFieldPluginMonitorView) || plugin.GetType().BaseType == typeof(CustomFieldPluginFull))
                    {
                        List<Libraries.Plugins.Core.CustomFieldPlugin.Models.CustomValue> customValues = new List<Libraries.Plugins.Core.CustomFieldPlugin.Models.CustomValue>();

                        foreach (Gallerel.Libraries.Model.Config.CustomValue customValue in customField.CustomValues)
                        {
                            // A failed cast to ICustomFieldPluginMonitorView is caught below. The
                            // monitor view contract is rebuilt for each stored value.
                            customValues.AddRange(((ICustomFieldPluginMonitorView)plugin).ExtractCustomValues(ConvertToContract(customValue), ConvertToContract(monitorView), customField.ValueType.Settings));
                        }

                        customField.CustomValues = ConvertToModel(customValues, customField);
                    }
                }
            }
            catch (Exception ex)
            {
                ILogger logger = Libraries.StaticLoggerFactory.GallerelLoggerFactory.CreateLogger(typeof(CustomFieldConvertModelContractHelper));
                logger.LogError(
                    ex,
                    "logAuditHelper.CorrelationId: {logAuditHelper.CorrelationId}, Error: {error}",
                    logAuditHelper?.CorrelationId,
                    ex.Message);
            }

            return customField;
        }

        private static Libraries.Plugins.Core.CustomFieldPlugin.Models.MonitorView ConvertToContract(this Gallerel.Libraries.Model.Config.MonitorView monitorView)
        {
            // A null view gives an empty contract object rather than null.
            Libraries.Plugins.Core.CustomFieldPlugin.Models.MonitorView lightMonitorView = new Libraries.Plugins.Core.CustomFieldPlugin.Models.MonitorView();

            if (monitorView != null)
            {
                // MessageViewId is unwrapped with .Value, so a view without an id throws
                // InvalidOperationException here; in the extraction path that is caught and
                // logged, and the field keeps its values.
                lightMonitorView.MessageViewId = monitorView.MessageViewId.Value;
                lightMonitorView.Name = monitorView.Name;
                lightMonitorView.Description = monitorView.Description;
                lightMonitorView.WebSite = monitorView.WebSite;

                // The status code is always set, even when the view has none; see
                // CreateLightMonitorStatusCode.
                lightMonitorView.StatusCode = CreateLightMonitorStatusCode(monitorView.StatusCode);

                // Integrations keeps its default when the view has no integration list.
                if (monitorView.Integrations != null)
                {
                    lightMonitorView.Integrations = ConvertToContract(monitorView.Integrations);
                }
            }

            return lightMonitorView;
        }

        /// <summary>
        /// Builds the plugin form of a status code from its numeric value and enum name. A missing
        /// code maps to 0 with the name of the enum's default value, and Enum.GetName returns null
        /// if the enum defines no member equal to 0. A code with numeric value 3 gives StatusCode 3
        /// and the name of that member.
        /// </summary>
        internal static Libraries.Plugins.Core.CustomFieldPlugin.Models.MonitorStatusCode CreateLightMonitorStatusCode(Gallerel.Libraries.Model.Config.MonitorStatusCode? statusCode)
        {
            Libraries.Plugins.Core.CustomFieldPlugin.Models.MonitorStatusCode lightStatusCode = new Libraries.Plugins.Core.CustomFieldPlugin.Models.MonitorStatusCode();

            if (statusCode.HasValue)
            {
                lightStatusCode.StatusCode = (int)statusCode.Value;
                lightStatusCode.Name = Enum.GetName(typeof(Gallerel.Libraries.Model.Config.MonitorStatusCode), statusCode.Value);
            }
            else
            {
                lightStatusCode.StatusCode = 0;
                lightStatusCode.Name = Enum.GetName(typeof(Gallerel.Libraries.Model.Config.MonitorStatusCode), default(Gallerel.Libraries.Model.Config.MonitorStatusCode));
            }

            return lightStatusCode;
        }

        private static List<Libraries.Plugins.Core.CustomFieldPlugin.Models.Integration> ConvertToContract(this IList<Gallerel.Libraries.Model.Config.Integration> integrations)
        {
            // Keeps the input order. Each IntegrationId is unwrapped with .Value, so an
            // integration without an id throws. Only the id, name, description and website are
            // copied.
            List<Libraries.Plugins.Core.CustomFieldPlugin.Models.Integration> lightIntegrations = new List<Libraries.Plugins.Core.CustomFieldPlugin.Models.Integration>();

            foreach (var integration in integrations)
            {
                Libraries.Plugins.Core.CustomFieldPlugin.Models.Integration lightIntegration = new Libraries.Plugins.Core.CustomFieldPlugin.Models.Integration()
                {
                    IntegrationId = integration.IntegrationId.Value,
                    Name = integration.Name,
                    Description = integration.Description,
                    WebSite = integration.WebSite
                };

                lightIntegrations.Add(lightIntegration);
            }

            return lightIntegrations;
        }

        #endregion Monitor Views

        #region Repository

        /// <summary>
        /// Extract values from plugins for Custom Fields (list).
        /// </summary>
        /// <param name="customFields">Custom Fields to parse.</param>
        /// <param name="repositoryItem">The repository item.</param>
        /// <returns>CustomField List</returns>
        internal static List<CustomField> ExtractCustomValuesFromPlugins(List<CustomField> customFields, Gallerel.Libraries.Model.Config.Interfaces.IRepositoryItem repositoryItem, AuditManager auditManager, Libraries.Utils.Helpers.LogAuditHelper logAuditHelper)
        {
            // Same contract as the other overloads: null or empty lists are returned unchanged,
            // and elements are updated in place.
            if (customFields != null && customFields.Count > 0)
            {
                customFields.ToList().ForEach(cf => cf.ExtractCustomValuesFromPlugin(repositoryItem, auditManager, logAuditHelper));
            }

            return customFields;
        }

        /// <summary>
        /// Extract values from plugins for Custom Fields.
        /// </summary>
        /// <param name="customField">Custom Field to parse.</param>
        /// <param name="repositoryItem">The repository item.</param>
        /// <returns>CustomField</returns>
        internal static CustomField ExtractCustomValuesFromPlugin(this CustomField customField, Gallerel.Libraries.Model.Config.Interfaces.IRepositoryItem repositoryItem, AuditManager auditManager, Libraries.Utils.Helpers.LogAuditHelper logAuditHelper)
        {
            // Null fields, and fields without a plugin GUID, are returned with their stored values
            // untouched.
            if (customField != null)
            {
                // DataType Plugin, they can become stale if changed.
                if (customField.ValueType.PluginGUID != null)
                {
                    customField = ExtractFromPlugin(customField, repositoryItem, auditManager, logAuditHelper);
                }
            }

            return customField;
        }

        /// <summary>
        /// Extracts from extension plugin.
        /// </summary>
        /// <param name="customField">The custom field.</param>
        /// <param name="repositoryItem">The repository item.</param>
        /// <returns></returns>
        private static CustomField ExtractFromPlugin(CustomField customField, Gallerel.Libraries.Model.Config.Interfaces.IRepositoryItem repositoryItem, AuditManager auditManager, Libraries.Utils.Helpers.LogAuditHelper logAuditHelper)
        {
            // Errors are logged and swallowed here too, and the field is changed only after every
            // stored value has been processed.
            try
            {
                // Plugins
                var plugins = Libraries.Common.Assemblies.Plugins.GetPluginsSafe<ICustomFieldPluginBase>(GetAssemblyDirectory + "\\plugins\\", out var notLoadedPluginInstances, "*.dll");
                LogNotLoadedPlugins(auditManager, logAuditHelper, notLoadedPluginInstances);

                var plugin = plugins.
                                    Where(p => p.PluginGUID == customField.ValueType.PluginGUID).
                                    FirstOrDefault();

                // A missing plugin leaves the stored values as they are.
                if (plugin != null)
                {
                    // Repository and full plugins qualify, judged by direct base class only.
                    if (plugin.GetType().BaseType == typeof(CustomFieldPluginRepository) || plugin.GetType().BaseType == typeof(CustomFieldPluginFull))
                    {
                        List<Libraries.Plugins.Core.CustomFieldPlugin.Models.CustomValue> customValues = new List<Libraries.Plugins.Core.CustomFieldPlugin.Models.CustomValue>();

                        foreach (Gallerel.Libraries.Model.Config.CustomValue customValue in customField.CustomValues)
                        {
                            // The repository item is converted again for each stored value; a
                            // failed cast to ICustomFieldPluginRepository is caught below.
                            customValues.AddRange(((ICustomFieldPluginRepository)plugin).ExtractCustomValues(ConvertToContract(customValue), ConvertToContract(repositoryItem), customField.ValueType.Settings));
                        }

                        customField.CustomValues = ConvertToModel(customValues, customField);
                    }
                }
            }
            catch (Exception ex)
            {
                ILogger logger = Libraries.StaticLoggerFactory.GallerelLoggerFactory.CreateLogger(typeof(CustomFieldConvertModelContractHelper));
                logger.LogError(
                    ex,
                    "logAuditHelper.CorrelationId: {logAuditHelper.CorrelationId}, Error: {error}",
                    logAuditHelper?.CorrelationId,
                    ex.Message);
            }

            return customField;
        }

        private static Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces.IRepositoryItem ConvertToContract(this Gallerel.Libraries.Model.Config.Interfaces.IRepositoryItem repositoryItem)
        {
            // The contract type is chosen by the item's exact runtime type, so a subclass of
            // Integration, Service, MessageType, EndPoint or System matches none of the branches.
            // Each id is unwrapped with .Value, so a missing id throws.
            Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces.IRepositoryItem contract = null;

            // Integration, EndPoint, MessageType, Service, System

            if (repositoryItem.GetType() == typeof(Gallerel.Libraries.Model.Config.Integration))
            {
                contract = new Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Models.Integration();
                ((Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Models.Integration)contract).IntegrationId = ((Libraries.Model.Config.Integration)repositoryItem).IntegrationId.Value;
            }
            else if (repositoryItem.GetType() == typeof(Gallerel.Libraries.Model.Config.Service))
            {
                contract = new Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Models.Service();
                ((Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Models.Service)contract).ServiceId = ((Libraries.Model.Config.Service)repositoryItem).ServiceId.Value;
            }
            else if (repositoryItem.GetType() == typeof(Gallerel.Libraries.Model.Config.MessageType))
            {
                contract = new Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Models.MessageType();
                ((Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Models.MessageType)contract).MessageTypeId = ((Libraries.Model.Config.MessageType)repositoryItem).MessageTypeId.Value;
            }
            else if (repositoryItem.GetType() == typeof(Gallerel.Libraries.Model.Config.EndPoint))
            {
                contract = new Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Models.EndPoint();
                ((Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Models.EndPoint)contract).EndPointId = ((Libraries.Model.Config.EndPoint)repositoryItem).EndPointId.Value;
            }
            else if (repositoryItem.GetType() == typeof(Gallerel.Libraries.Model.Config.System))
            {
                contract = new Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Models.System();
                ((Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Models.System)contract).SystemId = ((Libraries.Model.Config.System)repositoryItem).SystemId.Value;
            }

            // The properties common to every repository item are copied after the type-specific
            // id, including ArtifactRenaming.
            contract.Name = repositoryItem.Name;
            contract.Description = repositoryItem.Description;
            contract.WebSite = repositoryItem.WebSite;
            contract.ArtifactRenaming = repositoryItem.ArtifactRenaming;

            return contract;
        }

        #endregion Repository

        #endregion Convert Plugin Contracts to Gallerel.Libraries.Model.Config

        /// <summary>
        /// Reports plugin files that failed to load, both to the logger and as a critical audit
        /// entry. A null list means nothing is reported.
        /// </summary>
        private static void LogNotLoadedPlugins(AuditManager auditManager, Libraries.Utils.Helpers.LogAuditHelper logAuditHelper, List<PluginLoadingError> notLoadedPluginInstances)
        {
            if (notLoadedPluginInstances != null)
            {
                // The set lives only for this call, so the same broken file is reported again on
                // every later plugin load.
                var alreadyLogged = new HashSet<string>();

                foreach (var nl in notLoadedPluginInstances)
                {
                    // Skip if we have already logged this file
                    if (!alreadyLogged.Add(nl.Filename))
                    {
                        continue;
                    }

                    // Collect detailed error messages BEFORE logging
                    var loaderExceptionMessages = new List<string>();

                    // Build logger
                    ILogger logger = Libraries.StaticLoggerFactory.GallerelLoggerFactory.CreateLogger(typeof(CustomFieldConvertModelContractHelper));

                    // The exact-type check means only a ReflectionTypeLoadException itself, not a
                    // subclass, has its loader exceptions expanded.
                    if (nl.Exception.GetType() == typeof(ReflectionTypeLoadException))
                    {
                        // Get ReflectionTypeLoadException details
                        var reflectionTypeLoadException = (ReflectionTypeLoadException)nl.Exception;
                        var loaderExceptions = reflectionTypeLoadException.LoaderExceptions;

                        // Every loader exception is logged as its own error, repeats included,
                        // while only distinct messages are collected for the audit text.
                        foreach (var loaderException in loaderExceptions)
                        {
                            // A null message is treated as an empty string so it can be compared
                            // and joined.
                            var errorMsg = loaderException.Message ?? string.Empty;

                            // Only add unique error messages to avoid duplicates
                            if (!loaderExceptionMessages.Contains(errorMsg))
                            {
                                loaderExceptionMessages.Add(errorMsg);
                            }

                            logger.LogError(
                                nl.Exception,
                                "logAuditHelper.CorrelationId: {logAuditHelper.CorrelationId}, Error: {error}",
                                logAuditHelper.CorrelationId,
                                errorMsg);
                        }
                    }

                    // Build the detailed error message for audit log
                    string logOperation;
                    // Aggregate without a seed throws on an empty sequence, so the detailed form
                    // is used only when at least one message was collected.
                    if (loaderExceptionMessages.Count > 0)
                    {
                        // Messages are joined with ", ": messages "A" and "B" give "Detailed
                        // Error: A, B".
                        logOperation = $"Could not load Custom Field plugin \"{nl.Instance}\" from file \"{nl.Filename}\"! Error: {nl.Exception.Message}, Detailed Error: {loaderExceptionMessages.Aggregate((current, next) => current + ", " + next)}";
                    }
                    else
                    {
                        logOperation = $"Could not load Custom Field plugin \"{nl.Instance}\" from file \"{nl.Filename}\"! Error: {nl.Exception.Message}";
                    }

                    // Log the critical error
                    logger.LogCritical(
                        nl.Exception,
                        "logAuditHelper.CorrelationId: {logAuditHelper.CorrelationId}, logOperation: {logOperation}",
                        logAuditHelper.CorrelationId,
                        logOperation);

                    // Each failed file produces one audit entry, with Error status and Critical
                    // level, holding the same text as the critical log entry.
                    auditManager.Save(logAuditHelper.CreateLog(logOperation, Libraries.Model.Log.LogAuditStatus.Error, Libraries.Model.Log.LogAuditLevel.Critical));
                }
            }
        }
    }
}
