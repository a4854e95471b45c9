/*
 * Matches entities arriving in an import against what is already stored and returns the stored
 * object in place of each incoming one, so stored ids replace incoming ids. Most lookups go by
 * name, end points by a five-part key and log agents by value id. Most methods throw an Exception
 * naming the first missing item, which ends the conversion. A related service that is not yet
 * stored is instead handed to ServiceRelation.Update with a pending list;
 * UpdateServiceRelationships walks such a list, attaches related services that now exist, logs the
 * rest and saves only services it changed. Custom fields and metadata keep their stored
 * definitions but take their values from the import, and choice types must match the stored
 * choices.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Comparers;
using Gallerel.Libraries.Utils.Extensions;
using Gallerel.Libraries.Utils.Helpers;
using Gallerel.WebApiCore.Extensions;
using Gallerel.WebAPICore.Models.Port;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using EndPoint = Gallerel.Libraries.Model.Config.EndPoint;

namespace Gallerel.WebApiCore.ApiControllers
{
    public partial class PortController : ControllerBase
    {
        /// <summary>
        /// Returns the stored services that newService's inbound or outbound relations name,
        /// choosing the side by isInbound. A name with no stored service is left out of the result
        /// and is passed, with serviceRelationsToUpdate and the same direction, to
        /// ServiceRelation.Update. Example: relations A and B where only A is stored gives [stored
        /// A], and B goes to ServiceRelation.Update.
        /// </summary>
        private ICollection<Service> UpdateServiceRelationServiceIdsOrAddToUpdate(List<ServiceRelation> serviceRelationsToUpdate, Service newService, bool isInbound = true)
        {
            List<Service> relations;
            if (isInbound)
            {
                // ToList makes a separate list to loop over, so the loop does not run over the
                // service's own relation collection.
                relations = newService.ServiceRelationsInbound.ToList();
            }
            else
            {
                relations = newService.ServiceRelationsOutbound.ToList();
            }

            var serviceBounds = new List<Service>();
            foreach (var serviceRelation in relations)
            {
                // The incoming relation supplies only a name; the stored service found by that
                // name is what gets returned, with its stored ServiceId.
                var serviceBound = _serviceManager.GetByName(serviceRelation.Name);

                if (serviceBound != null)
                {
                    serviceBounds.Add(serviceBound);
                }
                else
                {
                    // Not an error here: the related service may not exist yet, for example when
                    // it comes later in the same import.
                    ServiceRelation.Update(serviceRelationsToUpdate, newService, serviceRelation, isInbound);
                }
            }

            return serviceBounds;
        }
        /// <summary>
        /// Second pass over pending relations. Each entry names a service and the inbound and
        /// outbound services it should be linked to. Names that still resolve to nothing are logged
        /// and skipped rather than thrown, so one bad name does not stop the other entries.
        /// </summary>
        private void UpdateServiceRelationships(List<ServiceRelation> serviceRelationsToUpdate, Guid correlationId)
        {
            foreach (var serviceRelation in serviceRelationsToUpdate)
            {
                // Set only when a relation is actually added, so a service whose links all exist
                // already is not saved again.
                var save = false;

                // The entry's service is looked up again by name so the stored copy is the one
                // that is edited and saved.
                var _service = _serviceManager.GetByName(serviceRelation.Service.Name);

                // Load complete service with necessary child data.
                SetCustomFieldsAndCustomMetaDatas(_service);

                foreach (var inboundService in serviceRelation.Inbound)
                {
                    var serviceBound = _serviceManager.GetByName(inboundService.Name);

                    if (serviceBound != null)
                    {
                        // Duplicates are detected by ServiceId, not by name, so linking A to B
                        // twice adds B only once.
                        if (!_service.ServiceRelationsInbound.Any(s => s.ServiceId == serviceBound.ServiceId))
                        {
                            _service.ServiceRelationsInbound.Add(serviceBound);
                            save = true;
                        }
                    }
                    else
                    {
                        _logger.LogError("Did not find any service with name ({boundName}) for inbound relation to service ({serviceName}) with id: {serviceServiceId}", inboundService.Name, _service.Name, _service.ServiceId);
                    }
                }

                // Same steps as the inbound loop, applied to the outbound collection.
                foreach (var outboundService in serviceRelation.Outbound)
                {
                    var serviceBound = _serviceManager.GetByName(outboundService.Name);

                    if (serviceBound != null)
                    {
                        if (!_service.ServiceRelationsOutbound.Any(s => s.ServiceId == serviceBound.ServiceId))
                        {
                            _service.ServiceRelationsOutbound.Add(serviceBound);
                            save = true;
                        }
                    }
                    else
                    {
                        _logger.LogError("Did not find any service with name ({boundName}) for inbound relation to service ({serviceName}) with id: {serviceServiceId}", outboundService.Name, _service.Name, _service.ServiceId);
                    }
                }

                // One save per service, after both directions are merged, with the caller's
                // correlationId passed through.
                if (save)
                {
                    _serviceManager.Save(_service, correlationId);
                }
            }
        }

        /// <summary>
        /// Fills the service's child collections from their managers, keyed by ServiceId, and
        /// replaces whatever they held before. ServiceId must have a value, because Nullable.Value
        /// throws InvalidOperationException when it is null. UpdateServiceRelationships calls this
        /// before editing relations, so it compares against the relations that are currently
        /// stored.
        /// </summary>
        internal void SetCustomFieldsAndCustomMetaDatas(Service service)
        {
            service.CustomFields = _customFieldManager.GetCustomFieldsByServiceId(service.ServiceId.Value);
            service.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasByServiceId(service.ServiceId.Value);
            // GetAllServiceRelations is called once with IsInboundWithinSystem and once with
            // IsOutboundWithinSystem to fill the two directions.
            service.ServiceRelationsInbound = _serviceManager.GetAllServiceRelations(service, service.IsInboundWithinSystem);
            service.ServiceRelationsOutbound = _serviceManager.GetAllServiceRelations(service, service.IsOutboundWithinSystem);
            service.Integrations = _integrationManager.GetAllByServiceId(service.ServiceId.Value);

            // Contracts are loaded only when the contract feature flag is on; otherwise
            // service.Contracts keeps its previous value.
            if (_useContracts)
            {
                service.Contracts = _contractManager.GetLightByService(service.ServiceId.Value);
            }
        }

        /// <summary>
        /// Maps each incoming contract to the stored contract with the same name, keeping the input
        /// order. An empty input gives an empty list, and a repeated name gives the same stored
        /// contract twice. The first missing name throws, so no partial list is returned.
        /// </summary>
        private List<Contract> UpdateContractIds(List<Contract> contracts)
        {
            var newContracts = new List<Contract>();

            foreach (var contract in contracts)
            {
                var updatedContractId = _contractManager.GetByName(contract.Name);

                if (updatedContractId != null)
                {
                    newContracts.Add(updatedContractId);
                }
                else
                {
                    throw new Exception($"Missing Contract '{contract.Name}'");
                }
            }

            return newContracts;
        }

        /// <summary>
        /// Same name-based mapping as UpdateContractIds, applied to services. The first name with
        /// no stored service throws.
        /// </summary>
        private List<Service> UpdateServiceIds(List<Service> services)
        {
            var newServices = new List<Service>();

            foreach (var service in services)
            {
                var updatedServiceId = _serviceManager.GetByName(service.Name);

                if (updatedServiceId != null)
                {
                    newServices.Add(updatedServiceId);
                }
                else
                {
                    throw new Exception($"Missing Service '{service.Name}'");
                }
            }

            return newServices;
        }

        /// <summary>
        /// A null input returns null, so optional service references can pass through. Otherwise
        /// the stored service replaces the incoming object entirely, and any incoming field values
        /// are dropped.
        /// </summary>
        private Service UpdateServiceId(Service service)
        {
            if (service == null)
            {
                return null;
            }

            var dbService = _serviceManager.GetByName(service.Name);

            if (dbService == null)
            {
                throw new Exception($"Missing Service '{service.Name}'");
            }

            service = dbService;

            return service;
        }

        /// <summary>
        /// Same pattern as UpdateServiceId, applied to systems: a null input returns null, a
        /// missing name throws, and otherwise the stored system is returned.
        /// </summary>
        private Gallerel.Libraries.Model.Config.System UpdateSystemId(Gallerel.Libraries.Model.Config.System system)
        {
            if (system == null)
            {
                return null;
            }

            var dbSystem = _systemManager.GetByName(system.Name);

            if (dbSystem == null)
            {
                throw new Exception($"Missing System '{system.Name}'");
            }

            system = dbSystem;

            return system;
        }

        /// <summary>
        /// Edits each incoming transport contract in place and returns the same objects. Message
        /// types and end points are swapped for their stored versions, and the contract id is
        /// copied from the old contract with the same name. Example: old contracts A (id 5) and B
        /// (id 7), new contracts A and C: A gets id 5, and C gets a null id because no old contract
        /// matches it.
        /// </summary>
        private List<TransportContract> UpdateTransportContractsIds(List<TransportContract> newTransportContracts, List<TransportContract> oldTransportContracts)
        {
            var returnList = new List<TransportContract>();
            foreach (var transportContract in newTransportContracts)
            {
                // These two calls throw on the first unknown message type or end point, so a
                // contract that references one stops the whole list.
                transportContract.MessageTypes = UpdateMessageTypeIds(transportContract.MessageTypes).ToList();
                transportContract.EndPoints = UpdateEndPointIds(transportContract.EndPoints).ToList();

                TransportContract oldTransportContract;

                try
                {
                    // SingleOrDefault throws when more than one old contract matches the name.
                    // That exception is wrapped below with a message naming the duplicate, and the
                    // original is kept as the inner exception.
                    oldTransportContract = oldTransportContracts.SingleOrDefault(tc => Strings.Compare(tc.Name, transportContract.Name, false));
                }
                catch (Exception e)
                {
                    throw new Exception("Transport Contracts must have unique names '" + transportContract.Name + "' was found multiple times", e);
                }

                if (oldTransportContract == null)
                {
                    // A null id means this contract has no stored counterpart.
                    transportContract.TransportContractId = null;
                }
                else
                {
                    transportContract.TransportContractId = oldTransportContract.TransportContractId;
                }

                returnList.Add(transportContract);
            }

            return returnList;
        }

        /// <summary>
        /// Single-contract form of UpdateTransportContractsIds. The caller supplies the old
        /// contract instead of a name search, and a null old contract gives a null id.
        /// </summary>
        private TransportContract UpdateTransportContractId(TransportContract newTransportContract, TransportContract oldTransportContract)
        {
            newTransportContract.MessageTypes = UpdateMessageTypeIds(newTransportContract.MessageTypes).ToList();
            newTransportContract.EndPoints = UpdateEndPointIds(newTransportContract.EndPoints).ToList();

            if (oldTransportContract == null)
            {
                newTransportContract.TransportContractId = null;
            }
            else
            {
                newTransportContract.TransportContractId = oldTransportContract.TransportContractId;
            }

            return newTransportContract;
        }

        /// <summary>
        /// Replaces each message type with the stored one of the same name, keeping the input
        /// order. The first unknown name throws.
        /// </summary>
        private ICollection<MessageType> UpdateMessageTypeIds(ICollection<MessageType> messageTypes)
        {
            var newMessageTypes = new List<MessageType>();

            foreach (var messageType in messageTypes)
            {
                var updatedMessageTypeId = _messageTypeManager.GetByName(messageType.Name);

                if (updatedMessageTypeId != null)
                {
                    newMessageTypes.Add(updatedMessageTypeId);
                }
                else
                {
                    throw new Exception($"Missing Message Type '{messageType.Name}'");
                }
            }

            return newMessageTypes;
        }

        /// <summary>
        /// An end point counts as stored only when name, URI, direction id, end point type id and
        /// log agent id all match. A difference in any of the five makes the lookup return null,
        /// which throws. EndPointType must be non-null, because its id is read directly.
        /// </summary>
        private ICollection<EndPoint> UpdateEndPointIds(ICollection<EndPoint> endPoints)
        {
            var newEndPoints = new List<EndPoint>();

            foreach (var endPoint in endPoints)
            {
                // The log agent id is part of the lookup key, so it is resolved before the end
                // point search.
                var logAgentId = LookupLogAgentForEndpoint(endPoint);

                var updatedEndPointId = _endPointManager.GetByNameUriDirectionTypeAgent(endPoint.Name, endPoint.URI, endPoint.DirectionId, endPoint.EndPointType.EndPointTypeId, logAgentId);

                if (updatedEndPointId != null)
                {
                    newEndPoints.Add(updatedEndPointId);
                }
                else
                {
                    throw new Exception($"Missing End Point '{endPoint.Name}'");
                }
            }

            return newEndPoints;
        }

        /// <summary>
        /// Keeps a custom value's file data consistent with its metadata type. A File metadata gets
        /// File decoded from FileBase64 and is marked changed. Any other type has File cleared and
        /// the flag reset. Convert.FromBase64String throws ArgumentNullException on null and
        /// FormatException on text that is not valid Base64.
        /// </summary>
        private static void UpdateFileValuesForCustomValue(CustomValue customValue, CustomMetaData newCustomMetaData)
        {
            if (newCustomMetaData.DataType == CustomMetaDataType.File)
            {
                customValue.FileChanged = true;
                customValue.File = Convert.FromBase64String(customValue.FileBase64);
            }
            else
            {
                customValue.FileChanged = false;
                customValue.File = null;
            }
        }

        /// <summary>
        /// Overload for custom fields: when the value type id is 2 it takes the decode branch, and
        /// any other id clears File and resets FileChanged, as in the metadata overload.
        /// </summary>
        private static void UpdateFileValuesForCustomValue(CustomValue customValue, CustomField newCustomField)
        {
            if (newCustomField.ValueType.CustomFieldTypeId == 2)
            {
                customValue.FileChanged = true;
                customValue.File = Convert.FromBase64String(customValue.FileBase64);
            }
            else
            {
                customValue.FileChanged = false;
                customValue.File = null;
            }
        }

        /// <summary>
        /// A null agent returns null. An agent found by LogAgentValueId is returned as stored. An
        /// agent that is not found is saved from the incoming object, and that saved result is
        /// returned.
        /// </summary>
        private LogAgent UpdateLogAgentId(LogAgent logAgent, Guid correlationId)
        {
            if (logAgent == null)
            {
                return null;
            }

            var updatedLogAgent = _logAgentManager.GetByLogAgentValueId(logAgent.LogAgentValueId);

            if (updatedLogAgent == null)
            {
                // Create agent.
                try
                {
                    // The incoming LogAgentId is dropped before the save, so it is not carried
                    // into the stored record.
                    logAgent.LogAgentId = null;
                    updatedLogAgent = _logAgentManager.Save(logAgent, correlationId);
                }
                catch (Exception e)
                {
                    // Any save failure is rethrown with the value id in the message and the
                    // original as the inner exception.
                    throw new Exception($$"""Missing Log Agent Source with Log Agent Value '{{logAgent.LogAgentValueId}}'""", e);
                }
            }

            return updatedLogAgent;
        }

        /// <summary>
        /// For each metadata on the item, takes the stored metadata of the same name and returns it
        /// with its values set for the import. A missing name throws. Choice types keep only the
        /// stored values the import selects, and every selected value must exist. Other types take
        /// the incoming values, reusing stored value ids where the item already has a matching
        /// value.
        /// </summary>
        private List<CustomMetaData> UpdateCustomMetaDataIdsAndValues(Gallerel.Libraries.Model.Config.Interfaces.IRepositoryItem newItem)
        {
            var newCustomMetaDatas = new List<CustomMetaData>();

            foreach (var newCustomMetaData in newItem.CustomMetaDatas)
            {
                var updatedCustomMetaDataId = _customMetaDataManager.GetByName(newCustomMetaData.Name);

                if (updatedCustomMetaDataId != null)
                {
                    // Intersect yields distinct elements from the stored side, so the values kept
                    // are stored instances, and equality is whatever
                    // CustomValue_SelectedValue_Comparer defines.
                    var inBoth = updatedCustomMetaDataId.CustomValues.Intersect(newCustomMetaData.CustomValues, new CustomValue_SelectedValue_Comparer()).ToList();

                    newCustomMetaData.CustomMetaDataId = null;

                    if (newCustomMetaData.DataType == CustomMetaDataType.MultiChoice ||
                        newCustomMetaData.DataType == CustomMetaDataType.SingleChoice ||
                        newCustomMetaData.DataType == CustomMetaDataType.UserList)
                    {
                        // Because Intersect removes duplicates, a value repeated in the import
                        // also makes the counts differ. Example: stored {Red, Green, Blue},
                        // incoming {Red, Blue} gives 2 = 2 and passes; incoming {Red, Purple}
                        // gives 1 ≠ 2 and throws.
                        if (inBoth.Count() != newCustomMetaData.CustomValues.Count)
                        {
                            _logger.LogDebug("inBoth.Count: {inBothCount}, newCustomMetaData.CustomValues.Count {newCustomMetaDataCustomValuesCount}", inBoth.Count(), newCustomMetaData.CustomValues.Count);
                            throw new Exception($"Missing Custom Value(s) for Custom Field '{newCustomMetaData.Name}'");
                        }

                        updatedCustomMetaDataId.CustomValues = inBoth;
                    }
                    else
                    {
                        foreach (var cmdv in newCustomMetaData.CustomValues)
                        {
                            // An item without an id has no stored values to match against, so each
                            // incoming value gets a null id.
                            if (newItem.GetItemId().HasValue)
                            {
                                CustomValue customValue = null;

                                // The stored metadata is read by the id column that matches the
                                // item's repository type. Contract items are looked up only when
                                // the contract feature is on, and any other type leaves
                                // customValue null, so the value id becomes null.
                                if (newItem.GetItemType() == RepositoryTypes.Integration)
                                {
                                    var data = _customMetaDataManager.GetCustomMetaDatasByIntegrationId(newItem.GetItemId().Value);

                                    customValue = GetCustomValueForItem(newCustomMetaData, cmdv, customValue, data);
                                }
                                else if (newItem.GetItemType() == RepositoryTypes.Service)
                                {
                                    var data = _customMetaDataManager.GetCustomMetaDatasByServiceId(newItem.GetItemId().Value);

                                    customValue = GetCustomValueForItem(newCustomMetaData, cmdv, customValue, data);
                                }
                                else if (newItem.GetItemType() == RepositoryTypes.System)
                                {
                                    var data = _customMetaDataManager.GetCustomMetaDatasBySystemId(newItem.GetItemId().Value);

                                    customValue = GetCustomValueForItem(newCustomMetaData, cmdv, customValue, data);
                                }
                                else if (newItem.GetItemType() == RepositoryTypes.MessageType)
                                {
                                    var data = _customMetaDataManager.GetCustomMetaDatasByMessageTypeId(newItem.GetItemId().Value);

                                    customValue = GetCustomValueForItem(newCustomMetaData, cmdv, customValue, data);
                                }
                                else if (newItem.GetItemType() == RepositoryTypes.EndPoint)
                                {
                                    var data = _customMetaDataManager.GetCustomMetaDatasByEndPointId(newItem.GetItemId().Value);

                                    customValue = GetCustomValueForItem(newCustomMetaData, cmdv, customValue, data);
                                }
                                else if (_useContracts && newItem.GetItemType() == RepositoryTypes.Contract)
                                {
                                    var data = _customMetaDataManager.GetCustomMetaDatasByContractId(newItem.GetItemId().Value);

                                    customValue = GetCustomValueForItem(newCustomMetaData, cmdv, customValue, data);
                                }

                                // A matching stored value lends its id, so the existing value is
                                // reused. A null id means the value has no stored counterpart.
                                if (customValue != null)
                                {
                                    cmdv.CustomValueId = customValue.CustomValueId;
                                }
                                else
                                {
                                    cmdv.CustomValueId = null;
                                }
                            }
                            else
                            {
                                cmdv.CustomValueId = null;
                            }
                        }

                        // The stored metadata's values are replaced by the incoming values, now
                        // carrying the resolved ids.
                        updatedCustomMetaDataId.CustomValues = newCustomMetaData.CustomValues;
                    }

                    newCustomMetaDatas.Add(updatedCustomMetaDataId);
                }
                else
                {
                    throw new Exception($"Missing Custom Metadata '{newCustomMetaData.Name}'");
                }
            }

            return newCustomMetaDatas;
        }

        /// <summary>
        /// Finds the metadata in data with the same name, using string.Compare, which is
        /// case-sensitive, and returns its first value that the comparer treats as equal to cmdv.
        /// When no metadata matches, the customValue argument is returned unchanged; callers here
        /// pass null.
        /// </summary>
        private static CustomValue GetCustomValueForItem(CustomMetaData newCustomMetaData, CustomValue cmdv, CustomValue customValue, List<CustomMetaData> data)
        {
            var cm = data.FirstOrDefault(cmd => string.Compare(cmd.Name, newCustomMetaData.Name) == 0);

            if (cm != null)
            {
                var comparer = new CustomValue_SelectedValue_Comparer();
                customValue = cm.CustomValues.FirstOrDefault(cv => comparer.Equals(cv, cmdv));
            }

            return customValue;
        }

        /// <summary>
        /// Like the choice-type branch of UpdateCustomMetaDataIdsAndValues, but applied to every
        /// custom field regardless of type. Each field must exist by name, and every incoming value
        /// must match a distinct stored value. The stored field is returned holding only the
        /// matched stored values.
        /// </summary>
        private List<CustomField> UpdateCustomFieldIdsAndValues(List<CustomField> newCustomFields)
        {
            var returnList = new List<CustomField>();
            foreach (var newCustomField in newCustomFields)
            {
                var updatedCustomFieldId = _customFieldManager.GetByName(newCustomField.Name);

                if (updatedCustomFieldId != null)
                {
                    var inBoth = updatedCustomFieldId.CustomValues.Intersect(newCustomField.CustomValues, new CustomValue_SelectedValue_Comparer()).ToList();

                    if (inBoth.Count() != newCustomField.CustomValues.Count)
                    {
                        _logger.LogDebug("inBoth.Count: {inBothCount}, newCustomField.CustomValues.Count {newCustomFieldCustomValuesCount}", inBoth.Count(), newCustomField.CustomValues.Count);
                        throw new Exception($"Missing Custom Value(s) for Custom Field '{newCustomField.Name}'");
                    }

                    updatedCustomFieldId.CustomValues = inBoth;

                    returnList.Add(updatedCustomFieldId);
                }
                else
                {
                    throw new Exception($"Missing Custom Field '{newCustomField.Name}'");
                }
            }

            return returnList;
        }


        /// <summary>
        /// Builds a 409 Conflict result whose collection body names the article title and the
        /// reason. The reason sits directly before the following sentence, so a reason ending in a
        /// full stop reads correctly.
        /// </summary>
        private ObjectResult ArticleImportConflict(Article article, string reason)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(409,
                $"The import stopped at the Article '{article.Title}': {reason} The parcels before it were imported.");

            return this.StatusCode(409, apiCollection);
        }
    }
}
