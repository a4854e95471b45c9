/*
 * Builds the paged resource listing for the Resources API as a Collection+JSON response plus extra
 * response headers. GetResources first turns each id-list and name-list input into typed lists,
 * collecting every problem in one shared error list so all input errors come back together in a
 * single 400 collection. When input is valid it counts matching resources, derives an unfiltered
 * count, fetches a page only when the pagination check passes, optionally adds monitor view
 * counts, and returns the converted items with pagination data and two count headers.
 * ParseNameList is the JSON parser used for the name-list inputs.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Helpers.Collection_Json;

namespace Gallerel.WebAPICore.ApiControllers
{
    /// <summary>
    /// ResourcesController
    /// </summary>
    [ApiController]
    [Route("api/Resources")]
    public partial class ResourcesController : ControllerBase
    {
        /// <summary>
        /// Returns the collection and the headers as a tuple so the caller gets them separately; on
        /// a validation failure the headers dictionary is empty.
        /// </summary>
        private (Collection Response, Dictionary<string, string> Headers) GetResources(string monitorAgentIds, string categoryIds, string applicationIds,
            string resourceIds, string excludedResourceIds, string includedNames, string includedApplicationNames, string autoHealingStates,
            int? statusCode, bool? includeDeleted, string filter, int numberOfItems, int page, string orderBy, bool andOperator,
            bool includeMonitorViewsCount, List<CustomMetaDataFilter> customMetaDataFilters)
        {
            // Lets validate and convert input to List.

            List<Error> validationErrors = new List<Error>();

            // Each verification appends to the shared validationErrors instead of returning early,
            // so one request can report errors for several parameters at once.
            var validMonitorAgentIds = Other.VerifyInputIdList(monitorAgentIds, nameof(monitorAgentIds), validationErrors);
            var validCategoryIds = Other.VerifyInputIdList(categoryIds, nameof(categoryIds), validationErrors);
            var validApplicationIds = Other.VerifyInputIdList(applicationIds, nameof(applicationIds), validationErrors);
            var validResourceIds = Other.VerifyInputIdList(resourceIds, nameof(resourceIds), validationErrors);
            var validExcludedResourceIds = Other.VerifyInputIdList(excludedResourceIds, nameof(excludedResourceIds), validationErrors);

            // These name lists are parsed as JSON arrays; a malformed value adds an error to
            // validationErrors and comes back as a 400 collection.
            var includedNamesList = ParseNameList(includedNames, nameof(includedNames), validationErrors);
            var includedApplicationNamesList = ParseNameList(includedApplicationNames, nameof(includedApplicationNames), validationErrors);


            List<MonitorStatusCode> statusCodes = new List<MonitorStatusCode>();
            // The verified ids are cast straight to the AutoHealingState enum; a C# enum cast does
            // not check that the number is a defined member.
            var validAutoHealingStates = Other.VerifyInputIdList(autoHealingStates, nameof(autoHealingStates), validationErrors).Select(i => (AutoHealingState)i).ToList();


            // statusCodes stays empty when no statusCode is given; a given code becomes a
            // one-element list.
            if (statusCode != null)
            {
                statusCodes.Add((MonitorStatusCode)statusCode.Value);
            }


            // Let's verify!
            if (validationErrors.Count > 0)
            {
                // Input validation errors!
                return (new Collection()
                {
                    Href = Request.HttpContext.GetRequestUri(),
                    Error = new()
                    {
                        Code = "400",
                        Title = "Bad Request",
                        Message = "Input errors"
                    },
                    Items =
                    [
                        new Item
                        {
                            // The whole validationErrors list is returned as the data of a single
                            // item.
                            Data = validationErrors
                        }
                    ]

                }, new Dictionary<string, string>());
            }
            List<Resource> resources = [];


            var totalNumberOfItems = 0;
            var unfilteredNumberOfItems = 0;

            // A missing includeDeleted is treated as false, so deleted resources are left out
            // unless the caller asks for them.
            if (!includeDeleted.HasValue)
                includeDeleted = false;

            // This total uses the same filters as the page query and drives both the pagination
            // check and the Pagination object.
            totalNumberOfItems = _resourceManager.CountAll(includeDeleted.Value, filter, statusCodes, validMonitorAgentIds, validCategoryIds, validApplicationIds, validAutoHealingStates, customMetaDataFilters, validResourceIds, includedNamesList, includedApplicationNamesList, validExcludedResourceIds, andOperator);
            // UnfilteredCount also receives the filtered total as its last argument; its result is
            // only used for the X-Unfiltered-Number-Of-Items header.
            unfilteredNumberOfItems = UnfilteredCount(includeDeleted.Value, filter, statusCodes, validMonitorAgentIds, validCategoryIds, validApplicationIds, validAutoHealingStates, customMetaDataFilters, validResourceIds, includedNamesList, includedApplicationNamesList, validExcludedResourceIds, andOperator, totalNumberOfItems);

            // If the check fails, resources stays the empty list, so the response still succeeds
            // with no items while Pagination reports the real total.
            if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
            {
                resources = _resourceManager.GetAll(includeDeleted.Value, numberOfItems, page, filter, statusCodes, validMonitorAgentIds, validCategoryIds, validApplicationIds, validAutoHealingStates, customMetaDataFilters, validResourceIds, includedNamesList, includedApplicationNamesList, validExcludedResourceIds, orderBy, andOperator);
            }

            // Skipped for an empty page, so MonitorViewsCount is only called with resources to
            // enrich.
            if (includeMonitorViewsCount && resources.Count > 0)
            {
                resources = _resourceManager.MonitorViewsCount(resources);
            }

            // The auto-healing count is built from a subset of the filters: resource ids, names,
            // excluded ids, custom metadata and andOperator are not passed, and the last argument
            // is null.
            var headers = new Dictionary<string, string>
            {
                { "X-Unfiltered-Number-Of-Items", unfilteredNumberOfItems.ToString() },
                { "X-Number-Of-AutoHealings", _autoHealingManager.CountByResource(includeDeleted.GetValueOrDefault(), filter, statusCodes, validMonitorAgentIds, validCategoryIds, validApplicationIds, validAutoHealingStates, null).ToString() }
            };

            var collection = new Collection
            {
                Href = Request.HttpContext.GetRequestUri(),
                Pagination = new Pagination(totalNumberOfItems, page, numberOfItems),
                Items = resources.Select(singleItem => singleItem.ConvertToResource_v2()).ToList()
            };


            return (collection, headers);
        }

        private static List<string> ParseNameList(string value, string name, List<Error> validationErrors)
        {
            // An absent parameter yields null rather than an empty list and adds no error.
            if (value == null)
                return null;
            try
            {
                // For example, ["web","db"] gives a two-element list, and the literal text null
                // deserializes to null without an error.
                return JsonConvert.DeserializeObject<List<string>>(value);
            }
            catch (JsonException)
            {
                // The error title carries the parameter name so the client can tell which input
                // was malformed; the method then returns null.
                validationErrors.Add(new Error { Code = "400", Title = name, Message = "Must be a JSON array of strings" });
                return null;
            }
        }
    }
}
