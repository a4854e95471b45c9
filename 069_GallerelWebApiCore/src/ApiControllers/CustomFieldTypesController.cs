using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces;
using Gallerel.Libraries.Utils.Helpers;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Services;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Common.Assemblies;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
///     CustomFieldTypes API Controller.
/// </summary>
[ApiController]
// ReSharper disable once StringLiteralTypo
[Route("api/CustomFieldTypes")]
public class CustomFieldTypesController : ControllerBase
{
    /// <summary>
    /// The value matches the last segment of the controller's route attribute.
    /// </summary>
    internal static string RoutePrefix = "CustomFieldTypes";
    private readonly CustomFieldTypeManager _customFieldTypeManager;
    private readonly ILogger<CustomFieldTypesController> _logger;
    private readonly PluginsService _pluginsService;


    /// <summary>
    /// ApiController for Custom Field Type objects
    /// </summary>
    public CustomFieldTypesController(ILogger<CustomFieldTypesController> logger, CustomFieldTypeManager customFieldTypeManager, PluginsService pluginsService)
    {
        _logger = logger;
        _customFieldTypeManager = customFieldTypeManager;
        _pluginsService = pluginsService;
    }

    /// <summary>
    ///     List CustomFieldTypes
    /// </summary>
    /// <param name="includeDeleted">
    ///     <para>Include deleted CustomFieldTypes</para>
    ///     <para>1 = Yes, 0 = No</para>
    /// </param>
    /// <param name="numberOfItems">Number of Items in batch size. Mandatory</param>
    /// <param name="page">The page Number index</param>
    /// <param name="filter">
    ///     <para>Filter Alias between name.</para>
    ///     <para>Use * as wild-card.</para>
    ///     <para>Example: To return all Endpoints that starts with NCE*</para>
    /// </param>
    /// <returns>An ApiCollection Json object with the filtered Custom Fields</returns>
    [ProducesResponseType(200, Type = typeof (IEnumerable<CustomFieldType>))]
    [ProducesResponseType(401, Type = typeof (Error))]
    [ProducesResponseType(500, Type = typeof (Error))]
    [Route("")]
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository")]
    public ActionResult<ApiCollection> List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "")
    {
        // Any failure while counting or fetching is logged with the request URI and returned as a
        // 500 error collection, so the exception never leaves the action.
        try
        {
            IList<CustomFieldType> listItems = new List<CustomFieldType>();
            var totalNumberOfItems = 0;

            // A null includeDeleted counts the same as false, so deleted types show only when the
            // value is explicitly true.
            if (includeDeleted.HasValue && includeDeleted.Value)
            {
                // The total is counted with the same filter as the page query, so the pagination
                // total matches the set being paged.
                totalNumberOfItems = _customFieldTypeManager.CountAll(filter);

                // The page is fetched only when page and size fit the total; otherwise listItems
                // stays empty and the response is still 200, with the requested page and size in
                // its pagination.
                if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                    listItems = _customFieldTypeManager.GetAll(numberOfItems, page, filter);
            }
            else
            {
                totalNumberOfItems = _customFieldTypeManager.CountAllActive(filter);

                if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                    listItems = _customFieldTypeManager.GetAllActive(numberOfItems, page, filter);
            }

            // The pagination takes the filtered total rather than the size of this page, so
            // clients can work out how many pages there are.
            var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, listItems.ToList(), new Pagination(totalNumberOfItems, page, numberOfItems));

            return Ok(collection);
        }
        catch (Exception ex)
        {
            // Get an ApiCollection Job object with an error message.
            var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not load Custom Field Types", ex);

            // Return an Internal Server Error (500).
            _logger.LogError(ex, "Uri: '{CustomFieldTypes_List_RequestUri}', {CustomFieldTypes_List_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return StatusCode(500, apiCollection);
        }
    }


    /// <summary>
    ///     Get Custom Field Type DefaultValues
    /// </summary>
    /// <param name="id">Custom Fields id to retreive default values for</param>
    /// <returns>An ApiCollection Json object that contains the requested resource</returns>
    [ProducesResponseType(200, Type = typeof (IEnumerable<CustomValue>))]
    [ProducesResponseType(401, Type = typeof (Error))]
    [ProducesResponseType(500, Type = typeof (Error))]
    [Route("{id:int}/DefaultValues")]
    [HttpGet]
    [ActionName("DefaultValues")]
    [Authorize(Policy = "Administrator | Repository")]
    public ActionResult<ApiCollection> GetDefaultValues(int id)
    {
        try
        {
            var customFielType = _customFieldTypeManager.GetById(id);

            // An unknown id returns 404 before any audit or plugin work starts.
            if (customFielType == null)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(404, $"The provided Custom Field Type id '{id}' does not match with any of the existing Custom Field Types.", null);

                return NotFound(apiCollection);
            }

            // A sequential correlation id ties together the audit entries written while plugins
            // are loaded for this request.
            var auditHelper = new LogAuditHelper("CustomFieldTypes", "GetDefaultValues") { CorrelationId = SequentialGuid.NewSequentialGuid() };
            auditHelper.StartTimer();

            var values = new List<CustomValue>();

            // Default values are fetched only for ids above 99; any lower id gets an empty list
            // and the plugin directory is never scanned.
            if (id > 99)
            {
                // Plugins that fail to load are collected in errors instead of stopping the scan,
                // so the lookup below runs against whatever did load.
                var plugins = Plugins.GetPluginsSafe<ICustomFieldPluginBase>(_pluginsService.GetAssemblyPluginDirectory(), out var errors);
                // Load failures are logged through the audit helper before lookup, so a missing
                // plugin leaves a trace even when the request then fails.
                _pluginsService.LogNotLoadedPlugins(auditHelper, errors);

                // Get current installed plugin.
                var pluginCurrentlyInstalled = plugins.Where(p => p.PluginGUID == customFielType.PluginGUID).FirstOrDefault();

                // If no loaded plugin has a PluginGUID matching this type, FirstOrDefault gives
                // null, so no default values are added and the list stays empty.
                if (pluginCurrentlyInstalled != null)
                    foreach (var v in pluginCurrentlyInstalled.DefaultCustomValues(customFielType.Settings)) values.Add(new CustomValue { Value = v.Value, Description = v.Description, WebSite = v.WebSite });
            }

            // The values are not paged, so the pagination carries the full count with -1 for page
            // and page size; for 3 values it reads total 3, page -1, size -1.
            var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, values, new Pagination(values.Count, -1, -1), null);

            return Ok(collection);
        }
        catch (Exception ex)
        {
            // Get an ApiCollection Job object with an error message.
            var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get default values for plugin", ex);

            // Return an Internal Server Error (500).
            _logger.LogError(ex, "Uri: '{CustomFieldTypes_DefaultValues_RequestUri}', {CustomFieldTypes_DefaultValues_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return StatusCode(500, apiCollection);
        }
    }


    /// <summary>
    ///     Get Custom Field Type Configuration
    /// </summary>
    /// <param name="id">CustomFieldType Id</param>
    /// <returns>An ApiCollection Json object containing requested configration</returns>
    [ProducesResponseType(200, Type = typeof (RemoteConfiguration))]
    [ProducesResponseType(401, Type = typeof (Error))]
    [ProducesResponseType(500, Type = typeof (Error))]
    [Route("{id:int}/Configuration")]
    [HttpGet]
    [ActionName("Configuration")]
    [Authorize(Policy = "Administrator | Repository")]
    public ActionResult<ApiCollection> CustomFieldConfiguration(int id)
    {
        try
        {
            var customFieldType = _customFieldTypeManager.GetById(id);

            // An unknown id returns 404 with an error collection, matching the shape of the other
            // error responses.
            if (customFieldType == null)
            {
                var noApiCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Custom Field Configuration with id: '{id}' does not match any of the existing Custom Fields.", null);

                return NotFound(noApiCollection);
            }

            // The schema and the current settings are returned together, so a client can check or
            // edit the settings against the schema.
            var data = new RemoteConfiguration { Schema = customFieldType.SettingsSchema, Settings = customFieldType.Settings };

            var okApiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, data, null);

            return Ok(okApiCollection);
        }
        catch (Exception ex)
        {
            // Get an ApiCollection Job object with an error message.
            var apiCollection = ApiCollectionHelper.GetApiCollection(500, $"There is a problem to load the Custom Field Configuration with Id: '{id}. Please contact the System Administrator. There is additional information in the diagnostics file.", ex);

            // Return an Internal Server Error (500).
            _logger.LogError(ex, "Uri: '{CustomFieldTypes_CustomFieldConfiguration_RequestUri}', {CustomFieldTypes_CustomFieldConfiguration_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return StatusCode(500, apiCollection);
        }
    }
}
