/*
 * Renders the details of one flow event as a partial view. FlowEvent gets its view model from
 * GetFlowEventViewModel, fills ViewBag with a count of visible additional-field values and one id
 * tuple per integration, and then picks the header or no-header view. Any exception gives a 500
 * error partial instead. GetFlowEventViewModel starts its API requests together and awaits them,
 * fetches two message destinations, applies artifact renaming, reads a cached hidden-values
 * setting and sorts the search fields before building the model. ApplyArtifactRenamingTo fills
 * empty renames from the log view's configured search fields.
 */
using LazyCache;
using Markdig;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore;
using Gallerel.Libraries.Authorization;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v4.FlowEventDetails;
using Gallerel.Libraries.Model.Api.v4.MessageControl;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Comparers;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebClientCore.Filters;
using Gallerel.WebClientCore.Helpers;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Models.Error;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Models.Search;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Services;
using Gallerel.WebClientCore.Controllers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Xml.Serialization;

using Convert = System.Convert;

namespace Gallerel.WebClientCore.Controllers;

public partial class LogController : Controller
{
    /// <summary>
    /// The header flag picks the full layout or the no-header layout. flowSearchGroup is only
    /// passed to the view in the no-header case.
    /// </summary>
    public async Task<ActionResult> FlowEvent(int logViewId, Guid eventId, int logDatabaseId, long? flowSearchGroup = null, bool header = true, string tab = null)
    {
        try
        {
            FlowEventViewModel viewModel = await GetFlowEventViewModel(logViewId, eventId, logDatabaseId);

            // With no additional search fields, the additional-fields tab is marked active and the
            // visible count is zero.
            if (viewModel.FlowEvent.EventDetailsSearchFields == null || viewModel.FlowEvent.EventDetailsSearchFields.Count == 0)
            {
                // No additional fields to show

                ViewBag.additionalFieldsActive = "active";
                ViewBag.VisibleSearchFieldValues = 0;
            }
            else
            {
                // Sums value counts only over fields with neither ExcludeHideOnDefault nor
                // Private. For example, an unflagged field with 3 values and a Private field with
                // 5 values give 3.
                ViewBag.VisibleSearchFieldValues = viewModel.FlowEvent.EventDetailsSearchFields.Where(sf => !sf.SearchFieldState.HasFlag(FlowEventDetailsSearchFieldState.ExcludeHideOnDefault) && !sf.SearchFieldState.HasFlag(FlowEventDetailsSearchFieldState.Private)).Sum(sf => sf.TotalNumberOfSearchFieldValues);
            }

            // Builds one tuple per integration: its id, its name, the service ids and system ids
            // of services linked to it, and the event's message type id and end point id. Services
            // without a ServiceId, System or SystemId are left out of the matching list.
            ViewBag.Integrations = viewModel.FlowEvent.Integrations.Select(i =>
            {
                var integrationId = i.IntegrationId.Value;
                var integrationName = i.Name;
                var serviceIds = viewModel.FlowEvent.Services.Where(s => s.Integrations.Any(ii => ii.IntegrationId == i.IntegrationId) && s.ServiceId.HasValue).Select(s => s.ServiceId.Value).ToList();
                var systemIds = viewModel.FlowEvent.Services.Where(s => s.Integrations.Any(ii => ii.IntegrationId == i.IntegrationId) && s.System is not null && s.System.SystemId.HasValue).Select(s => s.System.SystemId.Value).ToList();
                // -1 marks an event with no message type or no message type id; the end point id
                // below uses the same rule.
                var messageTypeId = viewModel.FlowEvent.MessageType == null || !viewModel.FlowEvent.MessageType.MessageTypeId.HasValue ? -1 : viewModel.FlowEvent.MessageType.MessageTypeId.Value;
                var endPointId = viewModel.FlowEvent.EndPoint == null || !viewModel.FlowEvent.EndPoint.EndPointId.HasValue ? -1 : viewModel.FlowEvent.EndPoint.EndPointId.Value;

                return new Tuple<int, string, List<int>, List<int>, int, int>(integrationId, integrationName, serviceIds, systemIds, messageTypeId, endPointId);
            }).ToList();

            if (header)
            {
                return PartialView("Log/FlowEvent", viewModel);
            }
            else
            {
                // The group and the smaller margin are set only for the no-header view, which is
                // shown inside a flow search group.
                viewModel.FlowSearchGroup = flowSearchGroup;
                viewModel.Margin = "mb-1";

                return PartialView("Log/FlowEventNoHeader", viewModel);
            }
        }
        catch (Exception ex)
        {
            // The error is logged, the response status is set to 500, and an error partial is
            // returned instead of letting the exception escape.
            _logger.LogError(ex, "Problem to display Message");

            ViewBag.StatusCode = 500;
            Response.StatusCode = 500;

            var viewModel = ErrorHelper.CreateError500ViewModelFromException(ex, false, "Problem to display Message", new List<string>(), ex.Message);

            return PartialView("Error/500", viewModel);
        }
    }

    private async Task<FlowEventViewModel> GetFlowEventViewModel(int logViewId, Guid eventId, int logDatabaseId)
    {
        // All three requests are started before any await, so they can overlap; Task.WhenAll below
        // waits for all of them.
        var logViewTask = _getDataService.GetDataInApiCollection($"api/logViews/{logViewId}?allDisplayFields=true");
        var displayFieldsTask = _getDataService.GetDataInApiCollection($"api/LogViews/{logViewId}/Fields");
        var eventMessageTask = _getDataService.GetDataInApiCollection($"api/Search/FlowEvent?logViewId={logViewId}&eventId={eventId}&logDatabaseId={logDatabaseId}&numberOfSearchFieldValues=25");

        await Task.WhenAll(logViewTask, eventMessageTask, displayFieldsTask);

        // .Result is read only after Task.WhenAll has finished, so these reads do not block.
        var displayFields = displayFieldsTask.Result.ToObject<List<DisplayField>>();

        var flowEvent = eventMessageTask.Result.ToObject<FlowEventDetailsEvent>();

        var logView = logViewTask.Result.ToObject<LogView>();

        // Get message encoding resolution for proper binary message display
        var messageEncodingTask = GetMessageEncodingResolutionAsync(logView, flowEvent, logViewId, logDatabaseId);

        // Both destinations stay null when the event has no message guid or when either
        // destination request throws.
        MessageDestination defaultMessageDestination = null;
        MessageDestination defaultMessageDestinationAlternative = null;

        try
        {
            if (flowEvent != null && flowEvent.MessageGuid.HasValue)
            {
                // The same destination request is made twice, differing only in
                // tryResolveCustomLocation (false, then true), and both results go into the
                // message wrapper JSON.
                var eventDestinationTask = _getDataService.GetDataInApiCollection($"api/Message/Destination?logViewId={logViewId}&eventId={eventId}&logDatabaseId={logDatabaseId}&tryResolveCustomLocation=false");
                var eventDestinationAlternativeTask = _getDataService.GetDataInApiCollection($"api/Message/Destination?logViewId={logViewId}&eventId={eventId}&logDatabaseId={logDatabaseId}&tryResolveCustomLocation=true");

                await Task.WhenAll(eventDestinationTask, eventDestinationAlternativeTask);

                defaultMessageDestination = eventDestinationTask.Result.ToObject<MessageDestination>();
                defaultMessageDestinationAlternative = eventDestinationAlternativeTask.Result.ToObject<MessageDestination>();
            }
        }
        catch
        {
            // ignore
        }

        // Await encoding resolution (runs in parallel with destination fetch)
        Gallerel.Libraries.Model.Config.MessageEncodingResolution messageEncoding = await messageEncodingTask;
        // Apply artifact renaming to event message details

        ApplyArtifactRenamingTo(flowEvent.EventDetailsSearchFields, logView);

        // Get Hidden additional field values
        Dictionary<string, string> hiddenAdditionalFieldValues = await _cache.GetOrAdd(
            SystemParameterKeys.HideAdditionalFieldValuesInLogViews,
            async () =>
            {
                // This factory runs only when the cache has no entry for the key, and its result
                // is kept for one hour. Any failure in fetching or parsing returns null.
                try
                {
                    var parameter = await _getDataService.GetDataInApiCollection($"api/systemParameters/{SystemParameterKeys.HideAdditionalFieldValuesInLogViews}", _jsonSerializerSettings);
                    var json = parameter.Collection.Items[0].Data.ToString();
                    
                    var settings = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
                    
                    // The dictionary is kept only if at least one value is not "show". If every
                    // value is "show", null is returned and the view model gets no hidden values.
                    return settings.Any(kv => kv.Value != "show") ? settings : null;
                }
                catch
                {
                    return null;
                }
            },
            TimeSpan.FromHours(1));

        if (flowEvent.EventDetailsSearchFields is not null && flowEvent.EventDetailsSearchFields.Count > 0)
        {
            // Sorts fields with ShowOnDefault first, then Private, then all others; a field with
            // both flags counts as ShowOnDefault. Within each group, fields are sorted descending
            // by the shown name: the rename if it is set, otherwise Name.
            flowEvent.EventDetailsSearchFields = flowEvent.EventDetailsSearchFields.OrderBy(sf => sf.SearchFieldState.HasFlag(FlowEventDetailsSearchFieldState.ShowOnDefault) ? 1 : (sf.SearchFieldState.HasFlag(FlowEventDetailsSearchFieldState.Private) ? 2 : 3)).ThenByDescending(sf => string.IsNullOrWhiteSpace(sf.ArtifactRenaming) ? sf.Name : sf.ArtifactRenaming).ToList();
        }

        // CopyUrl points to Log/ViewDetails with the same event, log view and database ids, so the
        // link reopens this event.
        var viewModel = new FlowEventViewModel
        {
            FlowEvent = flowEvent,
            LogView = logView,


            CopyUrl = $"{HttpContext.GetBaseRequestUri()}Log/ViewDetails?eventId={eventId}&logViewId={logViewId}&logDatabaseId={logDatabaseId}",
            DisplayFields = displayFields,
            MessageWrapperJson = ConvertMessageWrapperToJson(defaultMessageDestination: defaultMessageDestination, defaultMessageDestinationAlternative: defaultMessageDestinationAlternative),
            HiddenAdditionalFieldValues = hiddenAdditionalFieldValues,
            MessageEncoding = messageEncoding
        };

        return viewModel;
    }

    /// <summary>
    /// Applies artifact renaming to eventvalues in result list
    /// </summary>
    private void ApplyArtifactRenamingTo(List<FlowEventDetailsSearchField> searchFields, LogView logView)
    {
        // A null list leaves nothing to rename.
        if (searchFields == null)
        {
            return;
        }

        // Maps search field id to SearchField from the customized columns first and then from the
        // available display fields. Union with SearchField_Id_Comparer drops elements the comparer
        // treats as equal to one already yielded, so customized-column entries come first.
        Dictionary<int, SearchField> searchFieldsToArtifactRenaming = ((MessageView)logView).CustomizedColumns
            .Where(i => i.DisplayFieldType == DisplayFieldType.SearchField && i.SearchField.SearchFieldId.HasValue)
            .Select(i =>
            {
                // The column's rename is written onto its SearchField object, which changes the
                // log view's own instance.
                i.SearchField.ArtifactRenaming = i.ArtifactRenaming;
                return i.SearchField;
            })
            .Union<IConfigItem>(logView.AvailableDisplayFields
                .Where(i => i.DisplayFieldType == DisplayFieldType.SearchField && i.SearchField.SearchFieldId.HasValue)
                .Select(i =>
                {
                    i.SearchField.ArtifactRenaming = i.ArtifactRenaming;
                    return i.SearchField;
                }), new SearchField_Id_Comparer())
            .ToDictionary(i => ((SearchField)i).SearchFieldId.Value, i => (SearchField)i);

        foreach (var searchField in searchFields)
        {
            // A rename already on the event's field is kept; only empty renames whose id is in the
            // map are filled.
            if (string.IsNullOrEmpty(searchField.ArtifactRenaming)
                && searchFieldsToArtifactRenaming.ContainsKey(searchField.SearchFieldId))
            {
                searchField.ArtifactRenaming = searchFieldsToArtifactRenaming[searchField.SearchFieldId].ArtifactRenaming;
            }
        }
    }
}
