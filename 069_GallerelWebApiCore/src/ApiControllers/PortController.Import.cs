/*
 * Imports the parcels of a stored port into the live configuration. Each parcel's payload is
 * turned into its model type and matched to a stored entity by a natural key: a name, a log agent
 * value id, a domain user name, or for endpoints a five-part key. It then takes the stored id or a
 * null id, has its nested references remapped, and is saved under one correlation id. Article
 * parcels are checked as a batch before anything is saved, and service relations are gathered
 * during the loop and written after it. Once every parcel is handled, the port with the given id
 * is marked processed.
 */
using Newtonsoft.Json;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Comparers;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Parcels;
using Gallerel.Libraries.Model.Parcels.Types;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Extensions;
using Gallerel.WebAPICore.Helper;
using Gallerel.WebAPICore.Models.Port;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Gallerel.WebApiCore.ApiControllers
{
    public partial class PortController : ControllerBase
    {
        /// <summary>
        /// Import.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="affectedParcels">List of affected Parcels before import...</param>
        /// <param name="correlationId"></param>
        [HttpPost]
        [ProducesResponseType(200)]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(409, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}/Import")]
        [ActionName("Import")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Import(int id, [FromBody] List<AffectedParcel>? affectedParcels, Guid? correlationId = null)
        {
            // Every Save in this request gets this same id, so all records written by one import
            // share a correlation id; a new sequential GUID is generated only when the caller
            // passes none.
            var correlationIdToUse = correlationId ?? SequentialGuid.NewSequentialGuid();

            // Any exception not handled inside the loop ends here and becomes a 500, including the
            // explicit "Missing role" and "Missing user" throws. Entities saved earlier in the
            // loop are not undone by this method.
            try
            {
                // Each saved entity is appended to the list for its type as the loop runs.
                var integrations = new List<Integration>();
                var services = new List<Service>();
                var messageTypes = new List<MessageType>();
                var endPoints = new List<EndPoint>();
                var systems = new List<Gallerel.Libraries.Model.Config.System>();
                var articles = new List<Article>();
                var customFields = new List<CustomField>();
                var contracts = new List<Contract>();
                var customMetaDatas = new List<CustomMetaData>();
                var logViews = new List<LogView>();
                var logAgents = new List<LogAgent>();
                var users = new List<User>();
                var roles = new List<Role>();
                // Shared with the Service case, which adds relations it cannot settle yet; the
                // list is handed to UpdateServiceRelationships only after the loop.
                List<ServiceRelation> serviceRelations = new List<ServiceRelation>();

                // Deserialize the imported Article parcels up front and collect the slugs they request.
                var articleParcelsForImport = affectedParcels!
                    .Where(p => p.ParcelTypeId == ParcelType.Article)
                    .ToDictionary(p => p, p =>
                        JsonConvert.DeserializeObject<Article>(JsonConvert.SerializeObject(p.NewData))
                        ?? throw new InvalidOperationException("The Article parcel '" + p.DisplayName + "' carries no document."));
                // The slugs are computed once from all Article documents in the request, before
                // any is saved, and the same set is passed to every ApplyImportResolution call in
                // the loop.
                var requestedSlugs = _articleManager.CollectRequestedImportSlugs(articleParcelsForImport.Values);

                // Article parcels that would be imported into one document fail the import as a whole, nothing imported.
                var competingClaimGroups = _articleManager.FindCompetingImportClaims(articleParcelsForImport.Values.ToList());
                // The check runs before the loop, so a rejection here happens before any parcel of
                // any type is saved.
                if (competingClaimGroups.Count > 0)
                {
                    // Only the first competing group is named. For example, with two groups [A, B]
                    // and [C, D], the message lists 'A', 'B' and leaves C and D out.
                    var competingTitles = string.Join(", ", competingClaimGroups[0].Select(article => "'" + article.Title + "'"));
                    var conflictMissingMergeGrade = ApiCollectionHelper.GetApiCollection((int)StatusCodes.Status409Conflict,
                        "The import did not start: the Article parcels " + competingTitles + " would be imported into one document (they share a slug, a title without a slug, or the stored document they match). Nothing was imported.");

                    // Returns 409 with the collection built just above, and the port is left
                    // unprocessed.
                    return StatusCode((int)StatusCodes.Status409Conflict, conflictMissingMergeGrade);
                }

                // declare here, once per request, avoid a new set per loop iteration
                var processedArticleIds = new HashSet<int>();

                // The parcel type order comes from the comparer in ParcelHelper, and Type breaks
                // ties within one type. Several cases look up other entities by name and throw
                // when they are missing; the User and LogView cases look up roles this way. So a
                // role created by this import is found only if the comparer places Role parcels
                // before them.
                foreach (var affectedParcel in affectedParcels!.OrderBy(p => p.ParcelTypeId, ParcelHelper.GetCompareParcelTypesId()).ThenBy(p => p.Type))
                {
                    // NewData is round-tripped through JSON so each case can deserialize it into
                    // its own model type. The Article case ignores this string and uses the object
                    // deserialized before the loop.
                    var affectedParcelAsString = JsonConvert.SerializeObject(affectedParcel.NewData);

                    _logger.LogDebug("pt: " + affectedParcel.ParcelTypeName);

                    // A parcel type with no case here is skipped without error and without being
                    // saved.
                    switch (affectedParcel.ParcelTypeId)
                    {
                        case ParcelType.Integration:
                            var integration = JsonConvert.DeserializeObject<Integration>(affectedParcelAsString)!;
                            // Integrations are matched by name alone. The id the parcel carried is
                            // never kept: it is replaced by the matched stored id or set to null.
                            var integrationFromDb = _integrationManager.GetByName(integration.Name);

                            if (integrationFromDb is not null)
                            {
                                integration.IntegrationId = integrationFromDb.IntegrationId;
                            }
                            else
                            {
                                integration.IntegrationId = null;
                            }

                            // Nested services, contracts, custom fields and metadata are remapped
                            // by helpers before the save, so the saved integration points at this
                            // system's records and not the exporting system's ids.
                            integration.Services = UpdateServiceIds(integration.Services);
                            integration.Contracts = UpdateContractIds(integration.Contracts);
                            integration.CustomFields = UpdateCustomFieldIdsAndValues(integration.CustomFields);
                            integration.CustomMetaDatas = UpdateCustomMetaDataIdsAndValues(integration);
                            // Forced to false, so importing over a soft-deleted integration of the
                            // same name restores it.
                            integration.IsDeleted = false;

                            // The object returned by Save replaces the local one, and that
                            // returned object is what goes into the list.
                            integration = _integrationManager.Save(integration, correlationIdToUse);
                            integrations.Add(integration);

                            break;

                        case ParcelType.IntegrationService:
                            var service = JsonConvert.DeserializeObject<Service>(affectedParcelAsString)!;
                            // Services are matched by name. The stored transport contracts are
                            // kept aside to pass to UpdateTransportContractsIds; a new service
                            // gets an empty list.
                            var serviceFromDb = _serviceManager.GetByName(service.Name);
                            List<TransportContract> serviceFromDbTransportContracts;

                            if (serviceFromDb is not null)
                            {
                                service.ServiceId = serviceFromDb.ServiceId;
                                serviceFromDbTransportContracts = serviceFromDb.TransportContracts;
                                // The stored service always has an id here, so Value is read
                                // directly. Its integrations are reloaded by service id and copied
                                // onto the incoming service, so an import keeps the integration
                                // links that already exist and does not take them from the parcel.
                                serviceFromDb.Integrations = _integrationManager.GetAllByServiceId(serviceFromDb.ServiceId!.Value);

                                service.Integrations = serviceFromDb.Integrations;
                            }
                            else
                            {
                                service.ServiceId = null;
                                serviceFromDbTransportContracts = new List<TransportContract>();
                            }

                            // Runs before the relation and reference remapping below, so those
                            // steps see the completed service.
                            ExportExtension.CompleteAndWarnForValuesNull(service);

                            // Inbound and outbound relations go through the same helper with the
                            // shared list. Relations gathered in the list are settled by
                            // UpdateServiceRelationships after every parcel has been saved.
                            service.ServiceRelationsInbound = UpdateServiceRelationServiceIdsOrAddToUpdate(serviceRelations, service, isInbound: true);
                            service.ServiceRelationsOutbound = UpdateServiceRelationServiceIdsOrAddToUpdate(serviceRelations, service, isInbound: false);

                            service.System = UpdateSystemId(service.System);
                            // The incoming transport contracts are reconciled against the stored
                            // ones taken from the matched service, or against an empty list when
                            // the service is new.
                            service.TransportContracts = UpdateTransportContractsIds(service.TransportContracts, serviceFromDbTransportContracts);
                            service.CustomFields = UpdateCustomFieldIdsAndValues(service.CustomFields);
                            service.CustomMetaDatas = UpdateCustomMetaDataIdsAndValues(service);
                            service.IsDeleted = false;
                            service = _serviceManager.Save(service, correlationIdToUse);
                            services.Add(service);

                            break;

                        case ParcelType.MessageType:
                            var messageType = JsonConvert.DeserializeObject<MessageType>(affectedParcelAsString)!;

                            var messageTypeFromDb = _messageTypeManager.GetByName(messageType.Name);

                            if (messageTypeFromDb is not null)
                            {
                                messageType.MessageTypeId = messageTypeFromDb.MessageTypeId;
                            }
                            else
                            {
                                messageType.MessageTypeId = null;
                            }

                            messageType.CustomFields = UpdateCustomFieldIdsAndValues(messageType.CustomFields);
                            messageType.CustomMetaDatas = UpdateCustomMetaDataIdsAndValues(messageType);
                            messageType.IsDeleted = false;
                            messageType = _messageTypeManager.Save(messageType, correlationIdToUse);
                            messageTypes.Add(messageType);

                            break;

                        case ParcelType.Endpoint:
                            // Endpoints have no unique name, so the match needs the log agent id
                            // first.
                            var endPoint = JsonConvert.DeserializeObject<EndPoint>(affectedParcelAsString)!;

                            // Lookup logagent, then pass identifier to find possible existing endpoint..
                            var logAgentId = LookupLogAgentForEndpoint(endPoint);

                            // The match key is name, URI, direction, endpoint type id and log
                            // agent id. EndPointType is assumed present; a null value throws and
                            // ends in the 500 handler.
                            var endPointFromDb = _endPointManager.GetByNameUriDirectionTypeAgent(endPoint.Name, endPoint.URI, endPoint.DirectionId, endPoint.EndPointType!.EndPointTypeId, logAgentId);

                            if (endPointFromDb is not null)
                            {
                                endPoint.EndPointId = endPointFromDb.EndPointId;
                            }
                            else
                            {
                                endPoint.EndPointId = null;
                            }

                            // The log agent reference is resolved with the correlation id as well,
                            // unlike the other reference helpers called here.
                            endPoint.LogAgent = UpdateLogAgentId(endPoint.LogAgent, correlationIdToUse);
                            endPoint.CustomFields = UpdateCustomFieldIdsAndValues(endPoint.CustomFields);
                            endPoint.CustomMetaDatas = UpdateCustomMetaDataIdsAndValues(endPoint);
                            endPoint.IsDeleted = false;
                            // An imported endpoint is always saved active, whatever its state in
                            // the parcel.
                            endPoint.IsActive = true;

                            endPoint = _endPointManager.Save(endPoint, correlationIdToUse);
                            endPoints.Add(endPoint);

                            break;

                        case ParcelType.OwnerSystem:

                            Gallerel.Libraries.Model.Config.System system = JsonConvert.DeserializeObject<Gallerel.Libraries.Model.Config.System>(affectedParcelAsString)!;
                            // Owner systems are matched by name and, like endpoints, always saved
                            // active and not deleted.
                            var systemFromDb = _systemManager.GetByName(system.Name);

                            if (systemFromDb is not null)
                            {
                                system.SystemId = systemFromDb.SystemId;
                            }
                            else
                            {
                                system.SystemId = null;
                            }

                            system.CustomFields = UpdateCustomFieldIdsAndValues(system.CustomFields);
                            system.CustomMetaDatas = UpdateCustomMetaDataIdsAndValues(system);
                            system.IsDeleted = false;
                            system.IsActive = true;

                            system = _systemManager.Save(system, correlationIdToUse);
                            systems.Add(system);

                            break;

                        case ParcelType.Article:
                            // The dictionary is keyed by the parcel object, so this fetches the
                            // same Article instance deserialized and checked before the loop, not
                            // a fresh copy.
                            Article article = articleParcelsForImport[affectedParcel];

                            // processedArticleIds carries the ids of articles already saved in
                            // this request, so each resolution can take earlier imports in the
                            // same batch into account.
                            var document = _articleManager.ResolveImportTarget(article, processedArticleIds);

                            if (document.IsConflict)
                            {
                                // Returns at once. Parcels saved earlier in this loop stay saved,
                                // and the port is not marked processed.
                                return ArticleImportConflict(article, document.ConflictReason!);
                            }

                            // The resolution is applied to the article before its tags and the
                            // save, using the request-wide slug set.
                            _articleManager.ApplyImportResolution(article, document, requestedSlugs);

                            foreach (var articleTag in article.ArticleTags)
                            {
                                // Tags are matched by name. A tag not yet stored is created active
                                // and not deleted, and its new id is written onto the article's
                                // tag object, so the article is saved with stored tag ids only.
                                var articleTagFromDb = _articleTagManager.GetByName(articleTag.Name);

                                if (articleTagFromDb is not null)
                                {
                                    articleTag.ArticleTagId = articleTagFromDb.ArticleTagId;
                                }
                                else
                                {
                                    var createdArticleTag = _articleTagManager.Save(new ArticleTag() { Name = articleTag.Name, IsActive = true, IsDeleted = false }, correlationIdToUse);
                                    articleTag.ArticleTagId = createdArticleTag.ArticleTagId;
                                }
                            }

                            // Only DanglingContentPartsException is turned into a conflict
                            // response; any other failure from Save reaches the outer 500 handler.
                            try
                            {
                                article = _articleManager.Save(article, correlationIdToUse);
                            }
                            catch (DanglingContentPartsException convertReferenceException)
                            {
                                return ArticleImportConflict(article, convertReferenceException.Message);
                            }

                            // An article saved without an id is still listed but does not count as
                            // processed for later ResolveImportTarget calls.
                            if (article.ArticleId.HasValue)
                            {
                                processedArticleIds.Add(article.ArticleId.Value);
                            }

                            articles.Add(article);

                            break;

                        case ParcelType.Contract:
                            var contract = JsonConvert.DeserializeObject<Contract>(affectedParcelAsString)!;
                            // Contracts are matched by name. The stored transport contract is kept
                            // for reconciliation and is null for a new contract.
                            var contractFromDb = _contractManager.GetByName(contract.Name);

                            TransportContract contractFromDbTransportContract;

                            if (contractFromDb is not null)
                            {
                                contract.ContractId = contractFromDb.ContractId;
                                contractFromDbTransportContract = contractFromDb.TransportContract;
                                // As with services, the stored integrations are carried over onto
                                // the incoming contract.
                                contract.Integrations = contractFromDb.Integrations;
                            }
                            else
                            {
                                contract.ContractId = null;
                                contractFromDbTransportContract = null;
                            }

                            contract.CustomFields = UpdateCustomFieldIdsAndValues(contract.CustomFields);
                            contract.CustomMetaDatas = UpdateCustomMetaDataIdsAndValues(contract);
                            contract.System = UpdateSystemId(contract.System);
                            // The single transport contract is reconciled against the stored one,
                            // or against null when the contract is new.
                            contract.TransportContract = UpdateTransportContractId(contract.TransportContract, contractFromDbTransportContract);
                            contract.Service = UpdateServiceId(contract.Service);
                            contract.IsDeleted = false;
                            contract.IsActive = true;

                            contract = _contractManager.Save(contract, correlationIdToUse);
                            contracts.Add(contract);

                            break;

                        case ParcelType.CustomField:
                            // This comparer decides which incoming and stored custom values count
                            // as the same value in the Except, Intersect and First calls below.
                            var comparer = new CustomValue_SelectedValue_Comparer();

                            var customField = JsonConvert.DeserializeObject<CustomField>(affectedParcelAsString)!;

                            var customFieldFromDb = _customFieldManager.GetByName(customField.Name);
                            if (customFieldFromDb is not null)
                            {
                                // The stored field goes through
                                // ConvertCustomFieldToFileBase64AndRemoveDeleted, and its result
                                // replaces the stored copy, before the two fields are compared.
                                // The value matching further down also works on this converted
                                // copy.
                                customFieldFromDb = ConvertCustomFieldToFileBase64AndRemoveDeleted(customFieldFromDb, customField);

                                var customFieldComparer = new CustomField_Data_Comparer();
                                if (customFieldComparer.Equals(customFieldFromDb, customField))
                                {
                                    // An unchanged field is neither saved nor added to the
                                    // customFields list, and the loop goes straight to the next
                                    // parcel.
                                    continue;
                                }
                                else
                                {
                                    customField.CustomFieldId = customFieldFromDb.CustomFieldId;
                                }
                            }
                            else
                            {
                                customField.CustomFieldId = null;
                            }

                            // RESET everything.. then add changes...
                            var customValues = new List<CustomValue>();

                            // Values are sorted into two groups: incoming values with no stored
                            // match, which are added as new, and stored values with an incoming
                            // match, which are kept or replaced.
                            IList<CustomValue>? customValuesChanged;

                            if (customFieldFromDb is not null)
                            {
                                // Except yields incoming values, distinct under the comparer, that
                                // have no stored match. For example, stored {A, B} and incoming
                                // {B', C}, where B' matches B, gives {C}.
                                customValuesChanged = customField.CustomValues.Except(customFieldFromDb.CustomValues, comparer).ToList();
                            }
                            else
                            {
                                customValuesChanged = customField.CustomValues.ToList();
                            }

                            foreach (var customValue in customValuesChanged)
                            {
                                UpdateFileValuesForCustomValue(customValue, customField);

                                // A value with no stored match is always added as new, so any id
                                // it carried from the parcel is dropped.
                                customValue.CustomValueId = null;
                                customValues.Add(customValue);
                            }

                            if (customFieldFromDb is not null)
                            {
                                // Intersect yields the stored values, distinct under the comparer,
                                // that have an incoming match; in the example above that is {B}.
                                // Stored values with no match, such as A, never reach
                                // customValues, so the field is saved without them.
                                var customValuesThatMightHaveChanged = customFieldFromDb.CustomValues.Intersect(customField.CustomValues, comparer).ToList();

                                var comparerData = new CustomValue_Data_Comparer();

                                foreach (var oldCV in customValuesThatMightHaveChanged)
                                {
                                    // If several incoming values match the same stored one, only
                                    // the first is used.
                                    var newCV = customField.CustomValues.First(cv => comparer.Equals(cv, oldCV));

                                    // For value type id 2, the stored value's File bytes are
                                    // re-encoded into FileBase64 and FileChanged is cleared before
                                    // the comparison, so both sides are compared in the same form.
                                    if (customField.ValueType!.CustomFieldTypeId == 2)
                                    {
                                        // Fix for MIGRATION Files...
                                        oldCV.FileChanged = false;
                                        oldCV.FileBase64 = System.Convert.ToBase64String(oldCV.File);
                                    }

                                    // If B' and B differ in data, B' is saved under B's id. If
                                    // they are equal, the stored B itself is kept, so the example
                                    // saves {C, B'} or {C, B}.
                                    var isUnchanged = comparerData.Equals(newCV, oldCV);

                                    if (!isUnchanged)
                                    {
                                        // Update...
                                        newCV.CustomValueId = oldCV.CustomValueId;
                                        UpdateFileValuesForCustomValue(newCV, customField);

                                        newCV.IsDeleted = false;
                                        newCV.IsActive = true;

                                        customValues.Add(newCV);
                                    }
                                    else
                                    {
                                        // Already existing...
                                        oldCV.IsDeleted = false;
                                        oldCV.IsActive = true;

                                        customValues.Add(oldCV);
                                    }
                                }
                            }

                            // The value list is replaced wholesale by the built list. Under the
                            // matching above, the saved field holds exactly the incoming values,
                            // new ones without ids and matched ones with stored ids.
                            customField.CustomValues = customValues;
                            customField.IsDeleted = false;
                            customField.IsActive = true;
                            customField = _customFieldManager.Save(customField, correlationIdToUse);
                            customFields.Add(customField);

                            break;

                        case ParcelType.CustomMetaData:
                            // Same reconciliation as for custom fields, with a different
                            // whole-object comparer.
                            var comparerCMD = new CustomValue_SelectedValue_Comparer();

                            var customMetaData = JsonConvert.DeserializeObject<CustomMetaData>(affectedParcelAsString)!;

                            var customMetaDataFromDb = _customMetaDataManager.GetByName(customMetaData.Name);

                            if (customMetaDataFromDb is not null)
                            {
                                // The stored copy is converted first by its own helper, then
                                // compared as a whole; an equal match skips the parcel entirely.
                                customMetaDataFromDb = ConvertCustomMetaDataToFileBase64AndRemoveDeleted(customMetaDataFromDb, customMetaData);

                                var customFieldComparer = new CustomMetaData_Data_Comparer();
                                if (customFieldComparer.Equals(customMetaDataFromDb, customMetaData))
                                {
                                    continue;
                                }
                                else
                                {
                                    customMetaData.CustomMetaDataId = customMetaDataFromDb.CustomMetaDataId;
                                }
                            }
                            else
                            {
                                customMetaData.CustomMetaDataId = null;
                            }

                            var customValuesCMD = new List<CustomValue>();

                            IList<CustomValue>? customValuesChangedCMD;

                            if (customMetaDataFromDb is not null)
                            {
                                // As for custom fields, unmatched incoming values become new
                                // values with null ids.
                                customValuesChangedCMD = customMetaData.CustomValues.Except(customMetaDataFromDb.CustomValues, comparerCMD).ToList();
                            }
                            else
                            {
                                customValuesChangedCMD = customMetaData.CustomValues.ToList();
                            }

                            foreach (var customValue in customValuesChangedCMD)
                            {
                                UpdateFileValuesForCustomValue(customValue, customMetaData);

                                customValue.CustomValueId = null;
                                customValuesCMD.Add(customValue);
                            }

                            if (customMetaDataFromDb is not null)
                            {
                                var customValuesThatMightHaveChanged = customMetaDataFromDb.CustomValues.Intersect(customMetaData.CustomValues, comparerCMD).ToList();

                                // Unlike the custom field case, the value comparison here ignores
                                // the custom value type.
                                var comparerData = new CustomValue_Data_Comparer(includeCustomValueType: false);

                                foreach (var oldCV in customValuesThatMightHaveChanged)
                                {
                                    var newCV = customMetaData.CustomValues.First(cv => comparerCMD.Equals(cv, oldCV));

                                    // The file re-encoding is chosen by the metadata's DataType
                                    // being File, rather than by a numeric type id.
                                    if (customMetaData.DataType == CustomMetaDataType.File)
                                    {
                                        // Fix for MIGRATION Files...
                                        oldCV.FileChanged = false;
                                        oldCV.FileBase64 = System.Convert.ToBase64String(oldCV.File);
                                    }

                                    var isUnchanged = comparerData.Equals(newCV, oldCV);

                                    if (!isUnchanged)
                                    {
                                        // Update...
                                        newCV.CustomValueId = oldCV.CustomValueId;
                                        UpdateFileValuesForCustomValue(newCV, customMetaData);

                                        newCV.IsDeleted = false;
                                        newCV.IsActive = true;

                                        customValuesCMD.Add(newCV);
                                    }
                                    else
                                    {
                                        // Already existing...
                                        oldCV.IsDeleted = false;
                                        oldCV.IsActive = true;

                                        customValuesCMD.Add(oldCV);
                                    }
                                }
                            }

                            // As for custom fields, only incoming new values and matched values
                            // end up in the saved list; stored values with no incoming match are
                            // left out.
                            customMetaData.CustomValues = customValuesCMD;
                            customMetaData.IsDeleted = false;
                            customMetaData.IsActive = true;

                            customMetaData = _customMetaDataManager.Save(customMetaData, correlationIdToUse);
                            customMetaDatas.Add(customMetaData);
                            break;

                        case ParcelType.LogAgent:
                            var logAgent = JsonConvert.DeserializeObject<LogAgent>(affectedParcelAsString)!;

                            // Log agents are matched by LogAgentValueId and not by name.
                            var logAgentFromDb = _logAgentManager.GetByLogAgentValueId(logAgent.LogAgentValueId);
                            if (logAgentFromDb is not null)
                            {
                                logAgent.LogAgentId = logAgentFromDb.LogAgentId;
                            }
                            else
                            {
                                logAgent.LogAgentId = null;
                            }

                            logAgent.IsDeleted = false;
                            var savedLogAgent = _logAgentManager.Save(logAgent, correlationIdToUse);
                            // The saved id is copied back onto the incoming object, and that
                            // object, not the one Save returned, is what gets listed.
                            logAgent.LogAgentId = savedLogAgent.LogAgentId;
                            logAgents.Add(logAgent);
                            break;

                        case ParcelType.User:
                            var user = JsonConvert.DeserializeObject<User>(affectedParcelAsString)!;

                            // Users are matched by domain user name.
                            var userFromDb = _userManager.GetByFullName(user.DomainUserName, false);
                            if (userFromDb is null)
                            {
                                // A new user is saved as deserialized; its roles are not resolved
                                // against stored roles and its flags are not reset.
                                user.UserId = null;
                                user = _userManager.Save(user, correlationIdToUse); // Save without roles...
                                users.Add(user);
                            }
                            else
                            {
                                user.UserId = userFromDb.UserId;

                                var rolesFix = new List<Role>();
                                // For an existing user, each role is swapped for the stored role
                                // with the same name, so the saved links use stored role records.
                                // A role name with no stored role throws, and the whole request
                                // ends as a 500.
                                foreach (var userRole in user.Roles)
                                {
                                    var userRoleFromDb = _roleManager.GetByName(userRole.Name);
                                    if (userRoleFromDb is not null)
                                    {
                                        rolesFix.Add(userRoleFromDb);
                                    }
                                    else
                                    {
                                        throw new Exception("Missing role '" + userRole.Name + "'");
                                    }
                                }

                                user.IsDeleted = false;
                                user.IsActive = true;
                                user.Roles = rolesFix;

                                user = _userManager.Save(user, correlationIdToUse);
                            }

                            users.Add(user);
                            break;

                        // Roles mirror the user case: matched by name, and a new role is saved as
                        // deserialized.
                        case ParcelType.Role:
                            var role = JsonConvert.DeserializeObject<Role>(affectedParcelAsString)!;

                            var roleFromDb = _roleManager.GetByName(role.Name);
                            if (roleFromDb is null)
                            {
                                role.RoleId = null;
                                role = _roleManager.Save(role, correlationIdToUse);
                            }
                            else
                            {
                                role.RoleId = roleFromDb.RoleId;

                                var usersFix = new List<User>();
                                // Each user of an existing role is swapped for the stored user
                                // with the same domain user name; an unknown user throws and ends
                                // as a 500.
                                foreach (var roleUser in role.Users)
                                {
                                    var roleUserFromDb = _userManager.GetByFullName(roleUser.DomainUserName, false);
                                    if (roleUserFromDb is not null)
                                    {
                                        usersFix.Add(roleUserFromDb);
                                    }
                                    else
                                    {
                                        throw new Exception("Missing user '" + roleUser.DomainUserName + "'");
                                    }
                                }

                                role.IsDeleted = false;
                                role.IsActive = true;
                                role.Users = usersFix;

                                // Permissions are cleared before the update save and so are not
                                // taken from the parcel.
                                role.Permissions = null;

                                role = _roleManager.Save(role, correlationIdToUse);
                            }

                            roles.Add(role);
                            break;

                        case ParcelType.LogView:
                            var logView = JsonConvert.DeserializeObject<LogView>(affectedParcelAsString)!;
                            // Log views are matched by name, and the stored id goes into
                            // MessageViewId.
                            var logViewFromDb = _logViewManager.GetByName(logView.Name);
                            if (logViewFromDb is null)
                            {
                                // Create
                                logView.MessageViewId = null;
                                logView = _logViewManager.Save(logView, correlationIdToUse);
                            }
                            else
                            {
                                // UPDATE
                                logView.MessageViewId = logViewFromDb.MessageViewId;

                                var rolesFix = new List<Role>();
                                // For an existing log view the roles are resolved by name as in
                                // the user case; a missing role throws. A new log view keeps its
                                // roles as deserialized.
                                foreach (var logViewRole in logView.Roles)
                                {
                                    var logViewRoleFromDb = _roleManager.GetByName(logViewRole.Name);
                                    if (logViewRoleFromDb is not null)
                                    {
                                        rolesFix.Add(logViewRoleFromDb);
                                    }
                                    else
                                    {
                                        throw new Exception("Missing role '" + logViewRole.Name + "'");
                                    }
                                }

                                logView.IsDeleted = false;
                                logView.IsActive = true;
                                logView.Roles = rolesFix;
                                logView = _logViewManager.Save(logView, correlationIdToUse);
                            }

                            logViews.Add(logView);

                            break;
                    }
                }

                // Runs once, after the loop, so every Service parcel in the request has been saved
                // before the gathered relations are written.
                UpdateServiceRelationships(serviceRelations, correlationIdToUse);

                // Reached only when every parcel was handled without a conflict return or
                // exception, so IsProcessed is set only after a full import. The port's Save is
                // called without the correlation id.
                var portFromDb = _portManager.GetById(id);

                portFromDb.IsProcessed = true;
                _portManager.Save(portFromDb);

                // The success response is a collection with one item whose data is null; nothing
                // about the imported entities is returned.
                var apiCollection = new Collection() { Items = new List<Item>() { new Item() { Data = null } } };

                apiCollection.Href = HttpContext.GetRequestUri();

                var returnApiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(this.HttpContext, apiCollection);

                return Ok(returnApiCollection);
            }
            catch (Exception exp)
            {
                // Any exception, including those thrown by managers or by the missing role and
                // user checks, becomes a 500 with "Import failed" and the exception attached. The
                // same error message is logged with the request URI.
                var errorApiCollection = ApiCollectionHelper.GetApiCollection((int)StatusCodes.Status500InternalServerError, "Import failed", exp);

                _logger.LogError(exp, "Uri: '{Port_Import_RequestUri}', {Port_Import_ErrorMessage}", HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());

                return StatusCode((int)StatusCodes.Status500InternalServerError, errorApiCollection);
            }
        }
    }
}
