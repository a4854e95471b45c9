using Microsoft.BizTalk.ExplorerOM;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Models.BizTalk;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Actions = Gallerel.MonitoringAgent.BizTalk.Models.Actions;
using Resource = Gallerel.Libraries.Contracts.DataContracts.Resource;
using Pipeline = Microsoft.BizTalk.ExplorerOM.Pipeline;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    internal static class PortHelper
    {
        /// <summary>
        /// Gets the filter list from XML.
        /// </summary>
        /// <param name="filter">The filter.</param>
        internal static List<FilterProperty> GetFilterListFromXML(string filter, ReceivePortCollection rps)
        {
            // Entries are appended in document order, group by group. The GroupBy values only make
            // sense in that order.
            var filters = new List<FilterProperty>();
            // A blank filter yields an empty list rather than null, so callers can count it
            // directly.
            if (string.IsNullOrWhiteSpace(filter)) return filters;

            // Any parse or lookup failure is swallowed. The caller gets whatever entries were
            // added before the failure, which may be an empty list.
            try
            {
                var doc = new XmlDocument();
                doc.LoadXml(filter);

                //// Filter properties are ALWAYS inside a Group element in the XML
                var groups = doc.GetElementsByTagName("Group");

                // Entries from all groups go into one flat list. The group boundaries survive only
                // through the "Or" on each group's last entry.
                for (var i = 0; i < groups.Count; i++)
                {
                    ProcessFilterGroup(groups[i], i, groups.Count, filters, rps);
                }
            }
            catch
            {
                // Ignore any this error
            }

            return filters;
        }

        /// <summary>
        /// Processes a single filter group, adding all valid filter entries to the provided list.
        /// </summary>
        private static void ProcessFilterGroup(
            XmlNode group,
            int groupIndex,
            int totalGroups,
            List<FilterProperty> filters,
            ReceivePortCollection rps)
        {
            var groupBy = "And";

            for (var j = 0; j < group.ChildNodes.Count; j++)
            {
                // The value of the 'GroupBy' attribute is determined by the position of the Property element inside the Group element 
                // Change From XML: <Group><Statement Property="BTS.MessageType" Operator="0" Value="..." GroupBy="Or"/><Statement Property="BTS.Operation" Operator="0" Value="..."/></Group>
                // into:            ((     Property = BTS.MessageType Operator == X                       )OR(                 Property = BTS.Operation       )) 
                //
                // NOTE: The last property element inside a Group element has no GroupBy attribute.

                if (j == group.ChildNodes.Count - 1 && groupIndex != totalGroups - 1)
                {
                    groupBy = "Or";
                }

                var filterEntry = CreateFilterEntry(group.ChildNodes[j], groupBy);
                ValidateFilterEntry(filterEntry, rps);

                filters.Add(filterEntry);
            }
        }

        /// <summary>
        /// Creates a FilterProperty entry from the provided XML node, with the specified grouping attribute.
        /// </summary>
        private static FilterProperty CreateFilterEntry(XmlNode node, string groupBy)
        {
            // A missing or non-numeric Operator attribute throws here. So does an index past the
            // end of FilterOperators. Either exception reaches the catch in GetFilterListFromXML,
            // which returns the entries built before the failure.
            var operatorIndex = int.Parse(node.Attributes["Operator"].Value);
            return new FilterProperty
            {
                Property = node.Attributes["Property"].Value,
                Operator = FilterOperators[operatorIndex],
                Value = node.Attributes["Value"] != null ? node.Attributes["Value"].Value : string.Empty,
                GroupBy = groupBy,
                IsValid = true,
                Id = Guid.NewGuid()
            };
        }

        /// <summary>
        /// Validates the filter entry, specifically checking for BTS.ReceivePortName validation.
        /// </summary>
        private static void ValidateFilterEntry(FilterProperty filterEntry, ReceivePortCollection rps)
        {
            // When the collection is null or empty, every entry stays valid. No receive port can
            // be checked, so no warning is raised.
            if (rps != null
                && rps.Count > 0
                && filterEntry.Property.Contains("BTS.ReceivePortName"))
            {
                // The receive port collection is looked up by name, and a null result marks the
                // filter entry invalid; that flag is what later turns into a misconfiguration
                // warning.
                var rp = rps[filterEntry.Value];

                // Keep track of the fact the Send Port references a Receive Port that doesn't exist
                filterEntry.IsValid = rp != null;
            }
        }

        /// <summary>
        /// Updates SendPorts (or SendPort Groups) evaluation according to referenced Receive Port filters.
        /// Send Ports and Send Port Groups can have filters for Receive Ports.
        /// These methods validate if these Receive Ports exist, and warn the user if they do not.
        /// </summary>
        /// <param name="resources">The resources to validate (Send Ports or Send Port Groups).</param>
        /// <param name="settings">The service settings containing the connection string.</param>
        /// <param name="isGroup">True to validate Send Port Groups; false for Send Ports.</param>
        internal static void UpdateSendPortsEvaluationAccordingToReceivePortFilters(
            List<Resource> resources,
            Libraries.Service.Contracts.IServiceSettings settings,
            bool isGroup = false)
        {
            // A null or empty list returns before any catalog connection is opened.
            if (resources == null || resources.Count == 0)
                return;

            // One catalog connection and one receive port collection serve every resource in the
            // list. The catalog is disposed once all of them are processed.
            using (var catalog = new BtsCatalogExplorer { ConnectionString = settings.ConnectionString })
            {
                var rps = catalog.ReceivePorts;

                // Only resources with ErrorCode below 2 are checked. The others keep their current
                // status and log text.
                foreach (var resource in resources.Where(c => c.ErrorCode < 2))
                {
                    ProcessSendPortResource(resource, catalog, rps, isGroup);
                }
            }
        }

        /// <summary>
        /// Processes a single Send Port resource and validates its filter.
        /// </summary>
        private static void ProcessSendPortResource(
            Resource resource,
            BtsCatalogExplorer catalog,
            ReceivePortCollection rps,
            bool isGroup)
        {
            var filter = GetSendPortFilter(resource, catalog, isGroup);

            // The plain text check skips the XML parse for filters that cannot name a receive
            // port.
            if (!string.IsNullOrWhiteSpace(filter) && filter.Contains("BTS.ReceivePortName"))
            {
                // Filters that contain the receive port name text are the only ones parsed and
                // checked.
                ValidateReceivePortFilter(resource, filter, rps, isGroup);
            }
        }

        /// <summary>
        /// Gets the filter string for a Send Port or Send Port Group.
        /// </summary>
        private static string GetSendPortFilter(
            Resource resource,
            BtsCatalogExplorer catalog,
            bool isGroup)
        {
            // The null-conditional yields null when no port or group has this name. The caller's
            // blank check then skips the resource.
            return isGroup
                ? catalog.SendPortGroups[resource.Name]?.Filter
                : catalog.SendPorts[resource.Name]?.Filter;
        }

        /// <summary>
        /// Validates a filter containing Receive Port references and logs warnings for non-existent ports.
        /// </summary>
        private static void ValidateReceivePortFilter(
            Resource resource,
            string filter,
            ReceivePortCollection rps,
            bool isGroup)
        {
            var filterProperties = GetFilterListFromXML(filter, rps);

            // An empty result also covers filters that failed to parse, so those resources get no
            // warning.
            if (filterProperties == null || filterProperties.Count == 0)
                return;

            // Only an exact property name match is reported here. ValidateFilterEntry checks with
            // Contains, but a property that only contains the text is flagged and never warned
            // about.
            var invalidReceivePortFilters = filterProperties
                .Where(f => f.Property == "BTS.ReceivePortName");

            foreach (var invalidFilter in invalidReceivePortFilters)
            {
                // One warning is added for each missing receive port reference, so a filter with
                // two bad names adds two lines.
                if (!invalidFilter.IsValid)
                {
                    AddMisconfigurationWarning(resource, invalidFilter.Value, isGroup);
                }
            }
        }

        /// <summary>
        /// Adds a misconfiguration warning to the resource's log text.
        /// </summary>
        private static void AddMisconfigurationWarning(
            Resource resource,
            string missingPortName,
            bool isGroup)
        {
            var portType = isGroup ? "send port group" : "send port";
            var warningMessage = "Misconfiguration: The " + portType + " has a filter with a Receive Port that does not exist: '" + missingPortName + "'";

            // The first warning replaces blank log text. Later warnings are appended on new lines,
            // so existing text is kept.
            if (string.IsNullOrWhiteSpace(resource.LogText))
            {
                resource.LogText = warningMessage;
            }
            else
            {
                resource.LogText = resource.LogText + "\r\n" + warningMessage;
            }

            // The status becomes Warning even if the resource had another status before. This
            // happens again for each missing port.
            resource.StatusCode = ResourceStatusCode.Warning;
        }

        /// <summary>
        /// Gets the tracking types.
        /// </summary>
        /// <param name="t">The t.</param>
        internal static TrackingTypes GetTrackingTypes(Models.Tracking t)
        {
            // Each true option adds its flag with a bitwise OR. When every option is false, the
            // result is None.
            var definition = TrackingTypes.None;

            if (t.AfterReceivePipeline)
                definition = definition | TrackingTypes.AfterReceivePipeline;

            if (t.BeforeReceivePipeline)
                definition = definition | TrackingTypes.BeforeReceivePipeline;

            if (t.AfterSendPipeline)
                definition = definition | TrackingTypes.AfterSendPipeline;

            if (t.BeforeSendPipeline)
                definition = definition | TrackingTypes.BeforeSendPipeline;

            if (t.TrackPropertiesAfterReceivePipeline)
                definition = definition | TrackingTypes.TrackPropertiesAfterReceivePipeline;

            if (t.TrackPropertiesBeforeReceivePipeline)
                definition = definition | TrackingTypes.TrackPropertiesBeforeReceivePipeline;

            if (t.TrackPropertiesAfterSendPipeline)
                definition = definition | TrackingTypes.TrackPropertiesAfterSendPipeline;

            if (t.TrackPropertiesBeforeSendPipeline)
                definition = definition | TrackingTypes.TrackPropertiesBeforeSendPipeline;

            return definition;
        }

        /// <summary>
        /// Gets the orchestration tracking types.
        /// </summary>
        /// <param name="t">The t.</param>
        internal static OrchestrationTrackingTypes GetOrchestrationTrackingTypes(Models.Tracking t)
        {
            // Same scheme as GetTrackingTypes. The model property names differ from the flag
            // names, for example ShapeStartAndEnd sets OrchestrationEvents.
            var orchestrationTrackingType = OrchestrationTrackingTypes.None;

            if (t.OrchestrationStartAndEnd)
                orchestrationTrackingType = orchestrationTrackingType | OrchestrationTrackingTypes.ServiceStartEnd;

            if (t.MessageSendAndReceive)
                orchestrationTrackingType = orchestrationTrackingType | OrchestrationTrackingTypes.MessageSendReceive;

            if (t.ShapeStartAndEnd)
                orchestrationTrackingType = orchestrationTrackingType | OrchestrationTrackingTypes.OrchestrationEvents;

            if (t.IncomingMessages)
                orchestrationTrackingType = orchestrationTrackingType | OrchestrationTrackingTypes.TrackPropertiesForIncomingMessages;

            if (t.OutgoingMessages)
                orchestrationTrackingType = orchestrationTrackingType | OrchestrationTrackingTypes.TrackPropertiesForOutgoingMessages;

            if (t.BeforeOrchestrationProcessing)
                orchestrationTrackingType = orchestrationTrackingType | OrchestrationTrackingTypes.InboundMessageBody;

            if (t.AfterOrchestrationProcessing)
                orchestrationTrackingType = orchestrationTrackingType | OrchestrationTrackingTypes.OutboundMessageBody;

            return orchestrationTrackingType;
        }

        /// <summary>
        /// Gets the receive location configuration.
        /// </summary>
        /// <param name="rl">The rl.</param>
        /// <param name="detailedInformation">The detailed information.</param>
        internal static void GetReceiveLocationConfiguration(ReceiveLocation rl, List<PropertyObject> detailedInformation)
        {
            // Certificate entries come first in the list, and only when a certificate is set.
            if (rl.EncryptionCert != null)
            {
                GetEncryptionCertConfiguration(rl.EncryptionCert, detailedInformation);
            }

            // Enum.GetName returns null for a value that is not a named member, and that null is
            // stored as the Value.
            detailedInformation.Add(new PropertyObject { Name = "Fragment messages", Value = Enum.GetName(typeof(Fragmentation), rl.FragmentMessages) });
            detailedInformation.Add(new PropertyObject { Name = "Is primary", Value = rl.IsPrimary.ToString() });
            detailedInformation.Add(new PropertyObject { Name = "Public address", Value = rl.PublicAddress });
            detailedInformation.Add(new PropertyObject { Name = "Custom data", Value = rl.CustomData });
            detailedInformation.Add(new PropertyObject { Name = "Start date enabled", Value = rl.StartDateEnabled.ToString() });
            detailedInformation.Add(new PropertyObject { Name = "Start date", Value = rl.StartDate.ToString() });
            detailedInformation.Add(new PropertyObject { Name = "End date enabled", Value = rl.EndDateEnabled.ToString() });
            detailedInformation.Add(new PropertyObject { Name = "End date", Value = rl.EndDate.ToString() });
            detailedInformation.Add(new PropertyObject { Name = "Service window enabled", Value = rl.ServiceWindowEnabled.ToString() });
            detailedInformation.Add(new PropertyObject { Name = "From time", Value = rl.FromTime.ToString() });
            detailedInformation.Add(new PropertyObject { Name = "To time", Value = rl.ToTime.ToString() });
        }

        /// <summary>
        /// Gets the pipe line configuration.
        /// </summary>
        /// <param name="bizTalkPipeline">The biz talk pipeline.</param>
        /// <param name="details">The details.</param>
        internal static void GetPipeLineConfiguration(Pipeline bizTalkPipeline, List<PropertyObject> details)
        {
            // A null pipeline adds nothing to the list.
            if (bizTalkPipeline == null) return;

            // The enum name gets "Pipeline" appended. For example, a member named Send gives
            // "SendPipeline".
            var bizTalkPipeLineType = Enum.GetName(typeof(PipelineType), bizTalkPipeline.Type) + "Pipeline";

            details.Add(new PropertyObject { Name = "Full name ", Value = bizTalkPipeline.FullName });
            details.Add(new PropertyObject { Name = "Description", Value = bizTalkPipeline.Description });
            details.Add(new PropertyObject { Name = "Tracking flags", Value = bizTalkPipeline.Tracking.ToString() });
            details.Add(new PropertyObject { Name = "Type", Value = bizTalkPipeLineType });
            details.Add(new PropertyObject { Name = "BizTalk assembly", Value = bizTalkPipeline.BtsAssembly.Name });
        }
        /// <summary>
        /// Gets the encryption cert configuration.
        /// </summary>
        /// <param name="encryptionCert">The encryption cert.</param>
        /// <param name="detailedInformation">The detailed information.</param>
        private static void GetEncryptionCertConfiguration(Microsoft.BizTalk.ExplorerOM.CertificateInfo encryptionCert, List<PropertyObject> detailedInformation)
        {
            detailedInformation.Add(new PropertyObject { Name = "EncryptionCert.ShortName)", Value = encryptionCert.ShortName });
            detailedInformation.Add(new PropertyObject { Name = "EncryptionCert.LongName)", Value = encryptionCert.LongName });
            detailedInformation.Add(new PropertyObject { Name = "EncryptionCert.ThumbPrint)", Value = encryptionCert.ThumbPrint });
            detailedInformation.Add(new PropertyObject { Name = "EncryptionCert.UsageType)", Value = Enum.GetName(typeof(CertUsageType), encryptionCert.UsageType) });
        }

        /// <summary>
        /// Gets the send port configuration.
        /// </summary>
        /// <param name="sp">The sp.</param>
        /// <param name="detailedInformation">The detailed information.</param>
        internal static void GetSendPortConfiguration(SendPort sp, List<PropertyObject> detailedInformation)
        {
            detailedInformation.Add(new PropertyObject { Name = "Custom data", Value = sp.CustomData });

            // Certificate entries are added only when a certificate is set, and they follow
            // "Custom data".
            if (sp.EncryptionCert != null)
            {
                GetEncryptionCertConfiguration(sp.EncryptionCert, detailedInformation);
            }

            ProcessInboundTransforms(sp.InboundTransforms, detailedInformation);
            ProcessOutboundTransforms(sp.OutboundTransforms, detailedInformation);
            ProcessPrimaryTransport(sp.PrimaryTransport, detailedInformation);

            detailedInformation.Add(new PropertyObject { Name = "Priority", Value = sp.Priority.ToString() });
            detailedInformation.Add(new PropertyObject { Name = "Route failed message", Value = sp.RouteFailedMessage.ToString() });

            ProcessSecondaryTransport(sp.SecondaryTransport, detailedInformation);

            detailedInformation.Add(new PropertyObject { Name = "Status", Value = Enum.GetName(typeof(PortStatus), sp.Status) });
            detailedInformation.Add(new PropertyObject { Name = "Stop sending on failure", Value = sp.StopSendingOnFailure.ToString() });
        }

        /// <summary>
        /// Processes the inbound transforms, extracting configuration details for transforms in SendPort
        /// </summary>
        /// <param name="inboundTransforms">List of inbound transforms to process</param>
        /// <param name="detailedInformation">List to which transform details will be added</param>
        private static void ProcessInboundTransforms(IList inboundTransforms, List<PropertyObject> detailedInformation)
        {
            // A null collection adds nothing. Items that are not Transform objects are skipped
            // without error.
            if (inboundTransforms == null) return;

            foreach (var item in inboundTransforms)
            {
                var transform = item as Transform;
                if (transform != null)
                {
                    AddTransformConfiguration(transform, "InboundTransform", detailedInformation);
                }
            }
        }

        /// <summary>
        /// Processes the outbound transforms, extracting configuration details for transforms in SendPort
        /// </summary>
        /// <param name="outboundTransforms">List of outbound transforms to process</param>
        /// <param name="detailedInformation">List to which transform details will be added</param>
        private static void ProcessOutboundTransforms(IList outboundTransforms, List<PropertyObject> detailedInformation)
        {
            // A null collection adds nothing. Items that are not Transform objects are skipped
            // without error.
            if (outboundTransforms == null) return;

            foreach (var item in outboundTransforms)
            {
                var transform = item as Transform;
                if (transform != null)
                {
                    AddTransformConfiguration(transform, "OutboundTransform", detailedInformation);
                }
            }
        }

        /// <summary>
        /// Adds transform configuration details to the output, extracting FullName, Description, and schema configurations
        /// </summary>
        /// <param name="transform">Transform object to extract details from</param>
        /// <param name="prefix">Prefix for configuration property names (e.g., "InboundTransform" or "OutboundTransform")</param>
        /// <param name="detailedInformation">List to which transform configuration details will be added</param>
        private static void AddTransformConfiguration(Transform transform, string prefix, List<PropertyObject> detailedInformation)
        {
            // The prefix keeps inbound and outbound map entries apart in the same list, for
            // example "InboundTransform.FullName".
            detailedInformation.Add(new PropertyObject { Name = $"{prefix}.FullName", Value = transform.FullName });
            detailedInformation.Add(new PropertyObject { Name = $"{prefix}.Description", Value = transform.Description });

            // Schema entries are added only for schemas that are present, using a nested prefix
            // such as "OutboundTransform.SourceSchema".
            if (transform.SourceSchema != null)
            {
                AddSchemaConfiguration(transform.SourceSchema, $"{prefix}.SourceSchema", detailedInformation);
            }

            if (transform.TargetSchema != null)
            {
                AddSchemaConfiguration(transform.TargetSchema, $"{prefix}.TargetSchema", detailedInformation);
            }
        }

        /// <summary>
        /// Adds schema configuration details to the output, extracting FullName, Description, TargetNameSpace, RootName, Type, and XmlContent
        /// </summary>
        /// <param name="schema">Schema object to extract details from</param>
        /// <param name="prefix">Prefix for configuration property names (e.g., "InboundTransform.SourceSchema")</param>
        /// <param name="detailedInformation">List to which schema configuration details will be added</param>
        private static void AddSchemaConfiguration(Microsoft.BizTalk.ExplorerOM.Schema schema, string prefix, List<PropertyObject> detailedInformation)
        {
            detailedInformation.Add(new PropertyObject { Name = $"{prefix}.FullName", Value = schema.FullName });
            detailedInformation.Add(new PropertyObject { Name = $"{prefix}.Description", Value = schema.Description });
            detailedInformation.Add(new PropertyObject { Name = $"{prefix}.TargetNameSpace", Value = schema.TargetNameSpace });
            detailedInformation.Add(new PropertyObject { Name = $"{prefix}.RootName", Value = schema.RootName });
            detailedInformation.Add(new PropertyObject { Name = $"{prefix}.SchemaType", Value = Enum.GetName(typeof(SchemaType), schema.Type) });
            // The whole schema XML is stored as one value, so it can be large.
            detailedInformation.Add(new PropertyObject { Name = $"{prefix}.XmlContent", Value = schema.XmlContent });
        }

        /// <summary>
        /// Processes the primary transport, extracting configuration details from the transport information in SendPort
        /// </summary>
        /// <param name="primaryTransport">Primary transport information to process</param>
        /// <param name="detailedInformation">List to which primary transport details will be added</param>
        private static void ProcessPrimaryTransport(TransportInfo primaryTransport, List<PropertyObject> detailedInformation)
        {
            // A null transport adds no entries.
            if (primaryTransport == null) return;

            detailedInformation.Add(new PropertyObject { Name = "PrimaryTransport.Address", Value = primaryTransport.Address });
            detailedInformation.Add(new PropertyObject { Name = "PrimaryTransport.NotificationType", Value = Enum.GetName(typeof(NotificationTypes), primaryTransport.DeliveryNotification) });
            detailedInformation.Add(new PropertyObject { Name = "PrimaryTransport.FromTime", Value = primaryTransport.FromTime.ToString() });
            detailedInformation.Add(new PropertyObject { Name = "PrimaryTransport.ToTime", Value = primaryTransport.ToTime.ToString() });
            detailedInformation.Add(new PropertyObject { Name = "PrimaryTransport.Primary", Value = primaryTransport.Primary.ToString() });
            detailedInformation.Add(new PropertyObject { Name = "PrimaryTransport.RetryCount", Value = primaryTransport.RetryCount.ToString() });
            detailedInformation.Add(new PropertyObject { Name = "PrimaryTransport.RetryInterval", Value = primaryTransport.RetryInterval.ToString() });

            // Handler entries appear only when a send handler is assigned.
            if (primaryTransport.SendHandler != null)
            {
                detailedInformation.Add(new PropertyObject { Name = "PrimaryTransport.SendHandler.Name", Value = primaryTransport.SendHandler.Name });
                detailedInformation.Add(new PropertyObject { Name = "PrimaryTransport.SendHandler.IsDefault", Value = primaryTransport.SendHandler.IsDefault.ToString() });
            }

            detailedInformation.Add(new PropertyObject { Name = "PrimaryTransport.ServiceWindowEnabled", Value = primaryTransport.ServiceWindowEnabled.ToString() });
            detailedInformation.Add(new PropertyObject { Name = "PrimaryTransport.TransportTypeData", Value = primaryTransport.TransportTypeData });
        }

        /// <summary>
        /// Processes the secondary transport, extracting configuration details from the secondary transport information in SendPort
        /// </summary>
        /// <param name="secondaryTransport">Secondary transport information to process</param>
        /// <param name="detailedInformation">List to which secondary transport details will be added</param>
        private static void ProcessSecondaryTransport(TransportInfo secondaryTransport, List<PropertyObject> detailedInformation)
        {
            // A null secondary transport adds no entries.
            if (secondaryTransport == null) return;

            // The transport type data is listed only when a transport type is set, and it sits
            // next to the type name.
            if (secondaryTransport.TransportType != null)
            {
                detailedInformation.Add(new PropertyObject { Name = "SecondaryTransport.TransportType.Name", Value = secondaryTransport.TransportType.Name });
                detailedInformation.Add(new PropertyObject { Name = "SecondaryTransport.TransportTypeData", Value = secondaryTransport.TransportTypeData });
            }

            detailedInformation.Add(new PropertyObject { Name = "SecondaryTransport.Address", Value = secondaryTransport.Address });
            detailedInformation.Add(new PropertyObject { Name = "SecondaryTransport.DeliveryNotification", Value = secondaryTransport.DeliveryNotification.ToString() });
            detailedInformation.Add(new PropertyObject { Name = "SecondaryTransport.FromTime", Value = secondaryTransport.FromTime.ToString() });
            detailedInformation.Add(new PropertyObject { Name = "SecondaryTransport.ToTime", Value = secondaryTransport.ToTime.ToString() });
            detailedInformation.Add(new PropertyObject { Name = "SecondaryTransport.OrderedDelivery", Value = secondaryTransport.OrderedDelivery.ToString() });
            detailedInformation.Add(new PropertyObject { Name = "SecondaryTransport.Primary", Value = secondaryTransport.Primary.ToString() });
            detailedInformation.Add(new PropertyObject { Name = "SecondaryTransport.RetryCount", Value = secondaryTransport.RetryCount.ToString() });
            detailedInformation.Add(new PropertyObject { Name = "SecondaryTransport.RetryInterval", Value = secondaryTransport.RetryInterval.ToString() });

            if (secondaryTransport.SendHandler != null)
            {
                detailedInformation.Add(new PropertyObject { Name = "SecondaryTransport.SendHandler.Name", Value = secondaryTransport.SendHandler.Name });
            }

            detailedInformation.Add(new PropertyObject { Name = "SecondaryTransport.ServiceWindowEnabled", Value = secondaryTransport.ServiceWindowEnabled.ToString() });
        }

        /// <summary>
        /// Parses the tracking.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="tracking">The tracking.</param>
        internal static void ParseTracking(string input, ref Models.Tracking tracking)
        {
            // Null or empty input leaves the tracking model unchanged.
            if (string.IsNullOrEmpty(input))
                return;

            // "0" means nothing is tracked, so no flag is set.
            if (input.Equals("0"))
                return;

            // The input is a comma-separated list of names. Each name is trimmed, so "A, B"
            // matches the same as "A,B". Unknown names are ignored.
            var split = input.Split(',');

            // Flags are only ever set to true and never cleared. The model passed in must start
            // with every flag false to reflect this input alone.
            foreach (var item in split)
            {
                switch (item.Trim())
                {
                    case "BeforeSendPipeline": tracking.BeforeSendPipeline = true; break;
                    case "AfterSendPipeline": tracking.AfterSendPipeline = true; break;
                    case "BeforeReceivePipeline": tracking.BeforeReceivePipeline = true; break;
                    case "AfterReceivePipeline": tracking.AfterReceivePipeline = true; break;
                    case "TrackPropertiesBeforeSendPipeline": tracking.TrackPropertiesBeforeSendPipeline = true; break;
                    case "TrackPropertiesAfterSendPipeline": tracking.TrackPropertiesAfterSendPipeline = true; break;
                    case "TrackPropertiesBeforeReceivePipeline": tracking.TrackPropertiesBeforeReceivePipeline = true; break;
                    case "TrackPropertiesAfterReceivePipeline": tracking.TrackPropertiesAfterReceivePipeline = true; break;
                    default: break;
                }
            }

            // The same names are scanned again for the orchestration options. A single input can
            // therefore set both pipeline and orchestration flags.
            var split2 = input.Split(',');

            foreach (var item in split2)
            {
                switch (item.Trim())
                {
                    case "ServiceStartEnd": tracking.OrchestrationStartAndEnd = true; break;
                    case "MessageSendReceive": tracking.MessageSendAndReceive = true; break;
                    case "OrchestrationEvents": tracking.ShapeStartAndEnd = true; break;
                    case "InboundMessageBody": tracking.BeforeOrchestrationProcessing = true; break;
                    case "OutboundMessageBody": tracking.AfterOrchestrationProcessing = true; break;
                    case "TrackPropertiesForIncomingMessages": tracking.IncomingMessages = true; break;
                    case "TrackPropertiesForOutgoingMessages": tracking.OutgoingMessages = true; break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// Gets the pipeline data configuration from string XML.
        /// </summary>
        /// <param name="pipelineDataXml">The pipeline data XML.</param>
        /// <exception cref="System.InvalidOperationException">Get Pipeline Data configuration.Check the Receive|Send Pipeline Data" + pipelineDataXml</exception>
        internal static List<PropertyObject> GetPipelineDataConfigFromStringXml(string pipelineDataXml)
        {
            var returnValues = new List<PropertyObject>();
            // Null or empty XML returns an empty list without deserializing.
            if (string.IsNullOrEmpty(pipelineDataXml))
                return returnValues;
            try
            {
                // Receive and send pipeline data are both read with this one serializer type.
                var objXmlSerializer = new XmlSerializer(typeof(Actions.ReceivePipeLineDataConfig));
                Actions.ReceivePipeLineDataConfig pipelineDataConfig;
                using (var objStageXmlReader = new StringReader(pipelineDataXml))
                {
                    pipelineDataConfig = (Actions.ReceivePipeLineDataConfig)objXmlSerializer.Deserialize(objStageXmlReader);
                }

                if (pipelineDataConfig != null && pipelineDataConfig.Stages != null)
                {
                    // Properties from every stage and component are flattened into one list in
                    // document order. Names from different components can repeat.
                    foreach (var descriptorCategory in pipelineDataConfig.Stages.stages.SelectMany(b => b.Components.components).SelectMany(b => b.Properties.properties).ToList())
                    {
                        var descriptorValue = descriptorCategory.Value;
                        var elementValueType = GetXmlElementValueType(descriptorCategory);
                        // Only the value shown is changed. The property's own name is kept as its
                        // Name.
                        descriptorValue = ProcessBooleanInput(descriptorValue, elementValueType);

                        returnValues.Add(new PropertyObject { Name = descriptorCategory.Name.ToString(), Value = descriptorValue });
                    }
                }

                return returnValues;
            }
            catch (Exception ex)
            {
                // Any failure, in deserializing or in walking the stages, is rethrown with the raw
                // XML in the message and the original exception as the inner exception.
                throw new InvalidOperationException("Get Pipeline Data configuration." +
                                                    "Check the Receive|Send Pipeline Data" + pipelineDataXml, ex);
            }
        }

        /// <summary>
        /// Gets the XML element value type.
        /// </summary>
        /// <param name="item">The item.</param>
        private static string GetXmlElementValueType(XElement item)
        {
            var elementValueType = string.Empty;
            // A missing or empty "vt" attribute gives an empty type. Empty types are never treated
            // as boolean.
            if (!string.IsNullOrEmpty((string)item.Attribute("vt")))
            {
                elementValueType = item.Attribute("vt").Value;
            }
            return elementValueType;
        }

        /// <summary>
        /// Processes the boolean input.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="elementDataType">Type of the element data.</param>
        private static string ProcessBooleanInput(string value, string elementDataType)
        {
            // The type check ignores case. Only values of type "11" that parse as integers are
            // changed: -1 becomes "True" and 0 becomes "False". Any other number, or text that
            // does not parse, is returned unchanged.
            if (string.Compare(elementDataType, "11", true) == 0 && int.TryParse(value, out int intVal))
            {
                switch (intVal)
                {
                    case -1:
                        value = "True";
                        break;
                    case 0:
                        value = "False";
                        break;
                }
            }

            return value;
        }

        /// <summary>
        /// The filter operators
        /// </summary>
        internal static readonly string[] FilterOperators = new string[] { "==", "<", "<=", ">", ">=", "!=", "Exists", "&" };
    }
}
