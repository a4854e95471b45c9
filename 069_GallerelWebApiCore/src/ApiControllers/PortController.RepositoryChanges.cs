/*
 * Builds, for each kind of repository item in an import parcel, the list of add and edit entries
 * an import would cause, by deserializing the parcel, looking each item up in the stored
 * repository and comparing the two. An unmatched item becomes a TYPE_ADD entry. A matched item
 * first gets its custom fields, metadata and related lists loaded.
 * UpdateFileValuesForCustomValuesOnRepositoryItem then rewrites its file values as Base64, and a
 * content comparer decides whether a TYPE_EDIT entry is added. Endpoints resolve their log agent
 * through LookupLogAgentForEndpoint, which fills the shared logAgentsFetched cache, and message
 * types and endpoints keep the stored encoding when the raw parcel item omits it, as checked by
 * ParcelItemHasProperty. Articles are gathered from several parcels and matched through the
 * article manager's own target resolution.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Comparers;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Parcels;
using Gallerel.Libraries.Model.Parcels.Types;
using Gallerel.WebAPICore.Extensions;

namespace Gallerel.WebApiCore.ApiControllers
{
    public partial class PortController : ControllerBase
    {
        /// <summary>
        /// Get Integration Changes
        /// </summary>
        /// <param name="parcel">IntegrationParcel</param> 
        /// <returns>Changes</returns> 
        private List<AffectedParcel> GetIntegrationChanges(Parcel parcel)
        {
            // Integrations are matched to stored ones by name alone, so an integration whose name
            // changed shows up as an add, not an edit.
            List<Integration> parcelIntegrations = parcel.ToObject<List<Integration>>();
            var comparer = new Standard_UniqueName_Comparer();
            var contentComparer = new Integration_Data_Comparer(false);
            List<AffectedParcel> affectedParcels = [];

            foreach (var integration in parcelIntegrations)
            {
                // Set all NULL values.
                integration.CompleteAndWarnForValuesNull();

                var existingIntegration = _integrationManager.GetByName(integration.Name);
                if (existingIntegration == null)
                {
                    // OldData is an empty anonymous object rather than null, as on every add entry
                    // built in this file.
                    affectedParcels.Add(new AffectedParcel { Type = TYPE_ADD, Icon = GetIcon(ParcelType.Integration), DisplayName = integration.Name, NewData = integration, OldData = new { }, ParcelTypeId = ParcelType.Integration });
                }
                else
                {
                    // Contracts are loaded only when _useContracts is set; otherwise the stored
                    // object keeps whatever Contracts GetByName returned.
                    if (_useContracts)
                    {
                        existingIntegration.Contracts = _contractManager.GetLightByIntegration(existingIntegration.IntegrationId.Value);
                    }

                    // Custom fields and metadata must be set before the file conversion below,
                    // which iterates both lists and would throw on a null list.
                    existingIntegration.CustomFields = _customFieldManager.GetCustomFieldsByIntegrationId(existingIntegration.IntegrationId.Value);
                    existingIntegration.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasByIntegrationId(existingIntegration.IntegrationId.Value);

                    UpdateFileValuesForCustomValuesOnRepositoryItem(existingIntegration);

                    // Null contract lists on either side are replaced by empty lists, so a missing
                    // list is compared as an empty one.
                    if (existingIntegration.Contracts == null)
                    {
                        existingIntegration.Contracts = [];
                    }

                    if (integration.Contracts == null)
                    {
                        integration.Contracts = [];
                    }

                    // An edit is added only when the comparer reports a difference; OldData is the
                    // stored object as altered above, with file values in Base64 and their bytes
                    // cleared.
                    if (!contentComparer.Equals(existingIntegration, integration))
                    {
                        affectedParcels.Add(new AffectedParcel { Type = TYPE_EDIT, Icon = GetIcon(ParcelType.Integration), DisplayName = integration.Name, NewData = integration, OldData = existingIntegration, ParcelTypeId = ParcelType.Integration });
                    }
                }
            }

            return affectedParcels;
        }

        /// <summary>
        /// Update file values for custom values
        /// <para>When uploading files we cannot de-serialize byte[]. Therefore we are using Base64 over the wire and converting that to and from byte[]</para>
        /// </summary>
        private void UpdateFileValuesForCustomValuesOnRepositoryItem(IRepositoryItem oldRepositoryItem)
        {
            // Convert byte[] to Base64 String for Compare.
            foreach (var item in oldRepositoryItem.CustomFields)
            {
                // Only values of file-type custom fields are converted; values of other field
                // types are left as loaded.
                if (item.ValueType.CustomFieldTypeId == (int)Gallerel.Libraries.Model.Config.CustomFieldType.File)
                {
                    foreach (var customValueFromCompare in item.CustomValues)
                    {
                        // Every file value of the stored item is marked as changed, including
                        // values whose stored file turns out to be missing.
                        customValueFromCompare.FileChanged = true;

                        // Each file value costs one lookup by id, and CustomValueId must have a
                        // value, since .Value throws on an empty nullable.
                        var oldCustomValue = _customValueManager.GetCustomValueById(customValueFromCompare.CustomValueId.Value);

                        // A stored value without bytes is logged as corrupt and compared with a
                        // null Base64 string instead of stopping the whole change list.
                        if (oldCustomValue.File == null)
                        {
                            _logger.LogWarning("The old Custom Field '{oldCustomFieldName}' with file '{cvValue}' is corrupt", item.Name, oldCustomValue.Value);

                            customValueFromCompare.FileBase64 = null;
                        }
                        else
                        {
                            // For example, stored bytes {1, 2, 3} become the string "AQID".
                            customValueFromCompare.FileBase64 = Convert.ToBase64String(oldCustomValue.File);
                        }

                        // The bytes are cleared so that only the Base64 form takes part in the
                        // comparison.
                        customValueFromCompare.File = null; // Remove byte[]
                    }
                }
            }

            // Convert byte[] to Base64 String for Compare.
            foreach (var item in oldRepositoryItem.CustomMetaDatas)
            {
                // Custom metadata repeats the same conversion, but it selects file entries by the
                // DataType enum rather than a numeric type id.
                if (item.DataType == CustomMetaDataType.File)
                {
                    foreach (var customValueFromCompare in item.CustomValues)
                    {
                        customValueFromCompare.FileChanged = true;

                        // As with custom fields, this is one lookup per file value and needs
                        // CustomValueId to have a value.
                        var oldCustomValue = _customValueManager.GetCustomValueById(customValueFromCompare.CustomValueId.Value);

                        if (oldCustomValue.File == null)
                        {
                            _logger.LogWarning("The old Custom Metadata '{oldCustomMetaDataName}' with file '{cvValue}' is corrupt", item.Name, oldCustomValue.Value);

                            customValueFromCompare.FileBase64 = null;
                        }
                        else
                        {
                            customValueFromCompare.FileBase64 = Convert.ToBase64String(oldCustomValue.File);
                        }

                        // The bytes are cleared here as well, so metadata files are compared by
                        // their Base64 string only.
                        customValueFromCompare.File = null; // Remove byte[]
                    }
                }
            }
        }

        /// <summary>
        /// Get Service Changes
        /// </summary>
        /// <param name="parcel">ServiceParcel</param> 
        /// <returns>Changes</returns> 
        private List<AffectedParcel> GetServiceChanges(Parcel parcel)
        {
            // Services are matched by name alone, as integrations are.
            List<Service> parcelServices = parcel.ToObject<List<Service>>();
            List<AffectedParcel> affectedParcels = [];
            var comparer = new Standard_UniqueName_Comparer();
            var contentComparer = new Service_Data_Comparer(false);

            foreach (var service in parcelServices)
            {
                // Set all NULL values.
                service.CompleteAndWarnForValuesNull();

                var existingService = _serviceManager.GetByName(service.Name);
                if (existingService == null)
                {
                    affectedParcels.Add(new AffectedParcel { Type = TYPE_ADD, Icon = GetIcon(ParcelType.Service), DisplayName = service.Name, NewData = service, OldData = new { }, ParcelTypeId = ParcelType.Service });
                }
                else
                {
                    // Custom fields, metadata, transport contracts and both relation lists are
                    // loaded so the comparer sees the stored state next to what the parcel
                    // carries.
                    existingService.CustomFields = _customFieldManager.GetCustomFieldsByServiceId(existingService.ServiceId.Value);
                    existingService.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasByServiceId(existingService.ServiceId.Value);
                    existingService.TransportContracts = _transportContractManager.GetByServiceId(existingService.ServiceId.Value).ToList();
                    // Inbound and outbound relations are fetched using the stored service's own
                    // within-system flags.
                    existingService.ServiceRelationsInbound = _serviceManager.GetAllServiceRelations(existingService, existingService.IsInboundWithinSystem);
                    existingService.ServiceRelationsOutbound = _serviceManager.GetAllServiceRelations(existingService, existingService.IsOutboundWithinSystem);

                    UpdateFileValuesForCustomValuesOnRepositoryItem(existingService);

                    // As elsewhere, equal content produces no entry for this service.
                    if (!contentComparer.Equals(existingService, service))
                    {
                        affectedParcels.Add(new AffectedParcel { Type = TYPE_EDIT, Icon = GetIcon(ParcelType.Service), DisplayName = service.Name, NewData = service, OldData = existingService, ParcelTypeId = ParcelType.Service });
                    }
                }
            }

            return affectedParcels;
        }

        /// <summary>
        /// Checks if item field was provided
        /// </summary>
        private static bool ParcelItemHasProperty(Parcel parcel, int index, string propertyName)
        {
            // Returns false when Items is null, the index is out of range or the item is null, and
            // the && chain stops before serializing in those cases. Otherwise it serializes the
            // raw item to a JObject and looks the key up by exact name, so an item {"Name":"A"}
            // asked for "MessageEncodingType" gives false. The index must point at the same item
            // as in the list produced by ToObject.
            return parcel.Items != null && index < parcel.Items.Count && parcel.Items[index] != null && JObject.FromObject(parcel.Items[index]).ContainsKey(propertyName);
        }

        /// <summary>
        /// Get MessageType Changes
        /// </summary>
        /// <param name="parcel">MessageTypeParcel</param> 
        /// <returns>Changes</returns> 
        private List<AffectedParcel> GetMessageTypeChanges(Parcel parcel)
        {
            // Message types are matched by name alone.
            var parcelMessageTypes = parcel.ToObject<List<MessageType>>();
            var comparer = new Standard_UniqueName_Comparer();
            var contentComparer = new Repository_Data_Comparer(false);
            List<AffectedParcel> affectedParcels = [];

            // An index loop is used because ParcelItemHasProperty needs the item's position in the
            // raw parcel.
            for (int i = 0; i < parcelMessageTypes.Count; i++)
            {
                var messageType = parcelMessageTypes[i];

                // Set all NULL values.
                messageType.CompleteAndWarnForValuesNull();

                var existingMessageType = _messageTypeManager.GetByName(messageType.Name);
                if (existingMessageType != null)
                {
                    // Use existing encoding if not provided by client.
                    if (!ParcelItemHasProperty(parcel, i, nameof(Gallerel.Libraries.Model.Config.MessageType.MessageEncodingType)))
                    {
                        // The encoding is copied only for a matched message type whose raw item
                        // has no such property; a new message type keeps the deserialized value.
                        messageType.MessageEncodingType = existingMessageType.MessageEncodingType;
                    }
                }

                if (existingMessageType == null)
                {
                    affectedParcels.Add(new AffectedParcel { Type = TYPE_ADD, Icon = GetIcon(ParcelType.MessageType), DisplayName = messageType.Name, NewData = messageType, OldData = new { }, ParcelTypeId = ParcelType.MessageType });
                }
                else
                {
                    existingMessageType.CustomFields = _customFieldManager.GetCustomFieldsByMessageTypeId(existingMessageType.MessageTypeId.Value);
                    existingMessageType.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasByMessageTypeId(existingMessageType.MessageTypeId.Value);

                    UpdateFileValuesForCustomValuesOnRepositoryItem(existingMessageType);

                    // The encoding is compared on its own as well, so a change in encoding alone
                    // is reported as an edit whatever the content comparer covers.
                    if (!contentComparer.Equals(existingMessageType, messageType) || existingMessageType.MessageEncodingType != messageType.MessageEncodingType)
                    {
                        affectedParcels.Add(new AffectedParcel { Type = TYPE_EDIT, Icon = GetIcon(ParcelType.MessageType), DisplayName = messageType.Name, NewData = messageType, OldData = existingMessageType, ParcelTypeId = ParcelType.MessageType });
                    }
                }
            }

            return affectedParcels;
        }

        /// <summary>
        /// Get EndPoint Changes
        /// </summary>
        /// <param name="parcel">EndPointParcel</param> 
        /// <returns>Changes</returns> 
        private List<AffectedParcel> GetEndPointChanges(Parcel parcel)
        {
            // Get all available LogAgents.
            List<LogAgent> logAgents = [.. _logAgentManager
                .GetAllActive()
                .Where(la => la.BizTalkLogAgent != null && !la.BizTalkLogAgent.IsDeleted)
                .Cast<LogAgent>()];

            // The logAgents list above holds only active agents whose BizTalk agent exists and is
            // not deleted; it is used solely for the IsActive rule below.
            var parcelEndPoints = parcel.ToObject<List<EndPoint>>();
            var comparer = new EndPoint_Unique_Comparer();
            var contentComparer = new Repository_Data_Comparer(false);
            List<AffectedParcel> affectedParcels = [];

            // An index loop is used for the same reason as with message types:
            // ParcelItemHasProperty needs the position.
            for (var i = 0; i < parcelEndPoints.Count; i++)
            {
                var endPoint = parcelEndPoints[i];

                // Set all NULL values.
                endPoint.CompleteAndWarnForValuesNull();

                // Fix references inside EndPoint
                var logAgentName = endPoint.LogAgent?.Name;

                // logAgentId stays null when the endpoint carries no log agent.
                int? logAgentId = default;

                try
                {
                    // The lookup may replace endPoint.LogAgent with a stored or cached instance,
                    // which is why the agent name is captured beforehand for the message.
                    logAgentId = LookupLogAgentForEndpoint(endPoint);
                }
                catch (Exception _)
                {
                    // Handle any exceptions that might have been thrown by LookupLogAgentForEndpoint
                    var message = $"Log agent '{logAgentName}' does not exist. Import Log Agent before importing Endpoint '{endPoint.Name}'.";

                    // Any exception from the lookup is rethrown as a plain Exception naming the
                    // agent and the endpoint, which ends building the whole change list.
                    throw new Exception(message);
                }

                // An endpoint's identity is five values: name, URI, direction, type and log agent
                // id. An endpoint whose URI changed therefore appears as an add.
                var existingEndPoint = _endPointManager.GetByNameUriDirectionTypeAgent(endPoint.Name, endPoint.URI, endPoint.DirectionId, endPoint.EndPointType.EndPointTypeId, logAgentId);

                if (existingEndPoint == null)
                {
                    affectedParcels.Add(new AffectedParcel { Type = TYPE_ADD, Icon = GetIcon(ParcelType.Endpoint), DisplayName = endPoint.Name, NewData = endPoint, OldData = new { }, ParcelTypeId = ParcelType.Endpoint });
                }
                else
                {
                    // Restore IsActive, because we do not allow the client to activate/deactivate endpoints if connected certain logAgents.
                    if (endPoint.LogAgent != null && (int)endPoint.EndPointType.EndPointTypeId >= (int)EndPointTypeEnum.File && (int)endPoint.EndPointType.EndPointTypeId <= (int)EndPointTypeEnum.MQ && logAgents.Any(la => la.LogAgentId == logAgentId && la.BizTalkLogAgent.IsActive && la.BizTalkLogAgent.SyncEndPointsTracking))
                    {
                        // For example, if the type lies between File and MQ inclusive by enum
                        // value and the agent id matches an agent whose BizTalk agent is active
                        // with SyncEndPointsTracking set, the incoming IsActive is overwritten by
                        // the stored one.
                        endPoint.IsActive = existingEndPoint.IsActive;
                    }

                    // Custom fields and metadata are loaded onto the stored endpoint before the
                    // file conversion, which walks both lists.
                    existingEndPoint.CustomFields = _customFieldManager.GetCustomFieldsByEndPointId(existingEndPoint.EndPointId.Value);
                    existingEndPoint.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasByEndPointId(existingEndPoint.EndPointId.Value);

                    UpdateFileValuesForCustomValuesOnRepositoryItem(existingEndPoint);

                    // Use existing encoding if not provided by client.
                    if (!ParcelItemHasProperty(parcel, i, nameof(Gallerel.Libraries.Model.Config.EndPoint.MessageEncodingType)))
                    {
                        // Unlike message types, the encoding is defaulted only after a stored
                        // endpoint has been found, using the same position-based check.
                        endPoint.MessageEncodingType = existingEndPoint.MessageEncodingType;
                    }

                    // As with message types, an encoding difference alone is enough to report an
                    // edit.
                    if (!contentComparer.Equals(existingEndPoint, endPoint) || existingEndPoint.MessageEncodingType != endPoint.MessageEncodingType)
                    {
                        affectedParcels.Add(new AffectedParcel { Type = TYPE_EDIT, Icon = GetIcon(ParcelType.Endpoint), DisplayName = endPoint.Name, NewData = endPoint, OldData = existingEndPoint, ParcelTypeId = ParcelType.Endpoint });
                    }
                }
            }

            return affectedParcels;
        }

        /// <summary>
        /// Finds LogAgent in database
        /// </summary>
        /// <param name="newEndPoint">EndPoint to find log agent for</param>
        /// <returns>Integer representing `LogAgentId` in database</returns>
        private int? LookupLogAgentForEndpoint(EndPoint newEndPoint)
        {
            // An endpoint without a log agent returns null and leaves the cache untouched.
            if (newEndPoint.LogAgent is not null)
            {
                // The cache is a field keyed by LogAgentValueId, so endpoints sharing a value id
                // get the same agent instance and a single database lookup.
                if (logAgentsFetched.TryGetValue(newEndPoint.LogAgent.LogAgentValueId, out var valueFetched))
                {
                    newEndPoint.LogAgent = valueFetched;
                }
                else
                {
                    var logAgent = newEndPoint.LogAgent;

                    // The client's agent is kept in a local first so it can be restored if the
                    // stored lookup finds nothing.
                    newEndPoint.LogAgent = _logAgentManager.GetByLogAgentValueId(newEndPoint.LogAgent.LogAgentValueId);

                    if (newEndPoint.LogAgent is null)
                    {
                        // When nothing is stored, the client's agent is kept but its id is reset
                        // to the default, so a client-supplied id is not used in the endpoint
                        // lookup.
                        newEndPoint.LogAgent = logAgent;
                        logAgent.LogAgentId = default;
                    }

                    // Found and not-found agents are both cached, so later endpoints with the same
                    // value id skip the database.
                    logAgentsFetched.Add(newEndPoint.LogAgent.LogAgentValueId, newEndPoint.LogAgent);
                }
            }

            // The returned id comes from the cached, stored or reset agent assigned above, not
            // from what the client sent.
            return newEndPoint.LogAgent?.LogAgentId;
        }

        /// <summary>
        /// Get System Changes
        /// </summary>
        /// <param name="parcel">SystemParcel</param> 
        /// <returns>Changes</returns> 
        private List<AffectedParcel> GetSystemChanges(Parcel parcel)
        {
            // Systems are matched by name alone.
            var parcelSystems = parcel.ToObject<List<Gallerel.Libraries.Model.Config.System>>();
            var comparer = new Standard_UniqueName_Comparer();
            var contentComparer = new Repository_Data_Comparer(false);
            List<AffectedParcel> affectedParcels = [];

            foreach (var system in parcelSystems)
            {
                // Set all NULL values.
                system.CompleteAndWarnForValuesNull();

                // As with the other name-matched types, a renamed system appears as an add.
                var existingSystem = _systemManager.GetByName(system.Name);
                if (existingSystem == null)
                {
                    affectedParcels.Add(new AffectedParcel { Type = TYPE_ADD, Icon = GetIcon(ParcelType.System), DisplayName = system.Name, NewData = system, OldData = new { }, ParcelTypeId = ParcelType.System });
                }
                else
                {
                    // Custom fields and metadata are loaded before the file conversion, which
                    // iterates both lists.
                    existingSystem.CustomFields = _customFieldManager.GetCustomFieldsBySystemId(existingSystem.SystemId.Value);
                    existingSystem.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasBySystemId(existingSystem.SystemId.Value);

                    UpdateFileValuesForCustomValuesOnRepositoryItem(existingSystem);

                    // An edit is added only when the comparer finds a difference.
                    if (!contentComparer.Equals(existingSystem, system))
                    {
                        affectedParcels.Add(new AffectedParcel { Type = TYPE_EDIT, Icon = GetIcon(ParcelType.System), DisplayName = system.Name, NewData = system, OldData = existingSystem, ParcelTypeId = ParcelType.System });
                    }
                }
            }

            return affectedParcels;
        }

        /// <summary>
        /// Get Article Changes
        /// </summary>
        /// <param name="parcels">List of Parcels</param>
        /// <returns>Changes</returns>
        private List<AffectedParcel> GetArticleChanges(List<Parcel> parcels)
        {
            // Articles from all parcels are flattened into one list, and a parcel that
            // deserializes to null contributes nothing.
            var parcelArticles = parcels
                .SelectMany(parcel => parcel.ToObject<List<Article>>() ?? new List<Article>())
                .ToList();
            var contentComparer = new Article_Data_Comparer();
            // The competing groups are flattened into a set using reference equality, so Contains
            // below matches the same article instance from parcelArticles, not an article with
            // equal values.
            var competingImportClaims = _articleManager
                .FindCompetingImportClaims(parcelArticles)
                .SelectMany(group => group)
                .ToHashSet(ReferenceEqualityComparer.Instance);
            List<AffectedParcel> affectedParcels = [];

            foreach (var article in parcelArticles)
            {
                // Each article is resolved on its own; a resolution without a destination means no
                // stored target exists.
                var resolution = _articleManager.ResolveImportTarget(article);

                // With no destination the article is an add, and continue skips the edit checks.
                if (resolution.Destination == null)
                {
                    affectedParcels.Add(new AffectedParcel
                    {
                        Type = TYPE_ADD,
                        Icon = GetIcon(ParcelType.Article),
                        DisplayName = article.Title,
                        NewData = article,
                        OldData = new { },
                        ParcelTypeId = ParcelType.Article,
                    });
                    continue;
                }

                // Three cases yield an edit: a conflicting resolution, a competing claim on the
                // article, or a destination that differs from the candidate built from the article
                // and its resolution. Unlike the other types, an article with equal content is
                // still an edit when it conflicts.
                if (resolution.IsConflict
                    || competingImportClaims.Contains(article)
                    || !contentComparer.Equals(resolution.Destination, _articleManager.BuildImportComparisonCandidate(article, resolution)))
                {
                    // OldData is the resolved destination, not an object looked up by name.
                    affectedParcels.Add(new AffectedParcel
                    {
                        Type = TYPE_EDIT,
                        Icon = GetIcon(ParcelType.Article),
                        DisplayName = article.Title,
                        NewData = article,
                        OldData = resolution.Destination,
                        ParcelTypeId = ParcelType.Article,
                    });
                }
            }

            return affectedParcels;
        }

        /// <summary>
        /// Get Contract Changes
        /// </summary>
        /// <param name="parcel">ContractParcel</param> 
        /// <returns>Changes</returns> 
        private List<AffectedParcel> GetContractChanges(Parcel parcel)
        {
            // Contracts are matched by name alone.
            var parcelContracts = parcel.ToObject<List<Contract>>();
            var comparer = new Standard_UniqueName_Comparer();
            var contentComparer = new Contract_Data_Comparer(false);
            List<AffectedParcel> affectedParcels = [];

            foreach (var contract in parcelContracts)
            {
                // Set all NULL values.
                contract.CompleteAndWarnForValuesNull();

                // An unmatched contract becomes an add entry with the same empty OldData as the
                // other types.
                var existingContract = _contractManager.GetByName(contract.Name);
                if (existingContract == null)
                {
                    affectedParcels.Add(new AffectedParcel { Type = TYPE_ADD, Icon = GetIcon(ParcelType.Contract), DisplayName = contract.Name, NewData = contract, OldData = new { }, ParcelTypeId = ParcelType.Contract });
                }
                else
                {
                    // Custom fields and metadata are loaded before the file conversion, which
                    // iterates both lists.
                    existingContract.CustomFields = _customFieldManager.GetCustomFieldsByContractId(existingContract.ContractId.Value);
                    existingContract.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasByContractId(existingContract.ContractId.Value);

                    UpdateFileValuesForCustomValuesOnRepositoryItem(existingContract);

                    // An edit is added only when the comparer finds a difference; OldData carries
                    // the converted file values.
                    if (!contentComparer.Equals(existingContract, contract))
                    {
                        affectedParcels.Add(new AffectedParcel { Type = TYPE_EDIT, Icon = GetIcon(ParcelType.Contract), DisplayName = contract.Name, NewData = contract, OldData = existingContract, ParcelTypeId = ParcelType.Contract });
                    }
                }
            }

            return affectedParcels;
        }
    }
}
