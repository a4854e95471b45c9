/*
 * Serves two configuration categories, Agent Configuration and AI Diagnostics, through a Details
 * GET and a Save POST that both switch on the category name. Details asks an abstract method of
 * the derived class for a view model, then wraps it in an ApiCollectionDto with the shared and
 * category templates, the request URL and the assembly file version. Save hands the posted data to
 * a virtual hook that throws unless overridden, and wraps the result the same way but without
 * templates. Failures inside the hooks become a 500 carrying the exception message, while an
 * unknown category throws from the switch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Agent.Controllers;
using System.Threading.Tasks;
using Gallerel.Libraries.Agent.Dtos.Mustache;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Dtos.Actions;

namespace Gallerel.SourceGenerators.ActionControllerBase;

/// <summary>
/// Derived classes must supply both view-model getters and may override the save hooks.
/// </summary>
public abstract class ActionsControllerGenerated : ActionsControllerBase
{
    /// <summary>
    /// Sets the shared settings file name before any derived constructor body runs.
    /// </summary>
    public ActionsControllerGenerated(ILogger logger) : base(logger)
    {
        _settingsFile = "Settings.json";
    }

    protected abstract Task<object> GetAgentConfigurationDetailsViewModelAsync(string resourceName, string applicationName);

    protected abstract Task<object> GetAIDiagnosticsDetailsViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// categoryName must match a case exactly, for example "AI Diagnostics"; any other text throws,
    /// and the helpers below do not turn that exception into a 500.
    /// </summary>
    [Route("Details")]
    [HttpGet]
    public async Task<ActionResult<ApiCollectionDto>> Details(string resourceName, string categoryName, string applicationName)
    {
        return categoryName switch
        {
            "Agent Configuration" => await AgentConfigurationDetails(resourceName, applicationName),
            "AI Diagnostics" => await AIDiagnosticsDetails(resourceName, applicationName),
            _ => throw new Exception($"Category '{categoryName}' not found"),
        };
    }

    [Route("Save")]
    [HttpPost]
    public async Task<ActionResult<ApiCollectionDto>> Save([FromBody] ActionPostRequestDto data)
    {
        return data.CategoryName switch
        {
            "Agent Configuration" => await SaveAgentConfiguration(data),
            "AI Diagnostics" => await SaveAIDiagnostics(data),
            _ => throw new Exception($"Category '{data.CategoryName}' not found"),
        };
    }

    /// <summary>
    /// Errors from the derived getter come back as a 500 with the message; errors after it, such as
    /// while building Href, propagate.
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> AgentConfigurationDetails(string resourceName, string applicationName)
    {
        object data;
        try
        {
            data = await GetAgentConfigurationDetailsViewModelAsync(resourceName: resourceName, applicationName: applicationName);
        }
        catch (Exception ex)
        {
            return StatusCode(500, ex.Message);
        }

        // Passed to GetTemplates as its async flag, and it is false for both details views.
        bool async = false;

        // The shared scripts template comes first, then the category template, for example "Agent
        // Configuration_Details".
        var templates = GetTemplates(["_CommonScripts", "Agent Configuration_Details"], async);

        // One item wraps the whole view model. Version is the file version of the assembly holding
        // the runtime type, so a derived controller in another assembly reports that assembly's
        // version.
        ApiCollectionDto apiCollectionDto = new() { Collection = new CollectionDto { Items = new List<ItemDto> { new() { Data = data } }, Template = templates, Href = new Uri(HttpContext.Request.GetDisplayUrl()), Version = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(GetType())?.Location).FileVersion } };

        return Ok(apiCollectionDto);
    }
    protected virtual Task<object> SaveAgentConfigurationDetailsAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException(nameof(SaveAgentConfigurationDetailsAsync));
    }

    private async Task<ActionResult<ApiCollectionDto>> AIDiagnosticsDetails(string resourceName, string applicationName)
    {
        object data;
        try
        {
            data = await GetAIDiagnosticsDetailsViewModelAsync(resourceName: resourceName, applicationName: applicationName);
        }
        catch (Exception ex)
        {
            return StatusCode(500, ex.Message);
        }

        bool async = false;

        var templates = GetTemplates(["_CommonScripts", "AI Diagnostics_Details"], async);

        ApiCollectionDto apiCollectionDto = new() { Collection = new CollectionDto { Items = new List<ItemDto> { new() { Data = data } }, Template = templates, Href = new Uri(HttpContext.Request.GetDisplayUrl()), Version = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(GetType())?.Location).FileVersion } };

        return Ok(apiCollectionDto);
    }
    protected virtual Task<object> SaveAIDiagnosticsDetailsAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException(nameof(SaveAIDiagnosticsDetailsAsync));
    }
    /// <summary>
    /// Unlike the details path, the response carries no templates, only the hook's result, the URL
    /// and the version.
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> SaveAgentConfiguration(ActionPostRequestDto data)
    {
        object responseData;
        try
        {
            responseData = await SaveAgentConfigurationAsync(data);
        }
        catch (Exception ex)
        {
            return StatusCode(500, ex.Message);
        }

        ApiCollectionDto apiCollectionDto = new() { Collection = new CollectionDto { Items = new List<ItemDto> { new() { Data = responseData } }, Href = new Uri(HttpContext.Request.GetDisplayUrl()), Version = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(GetType())?.Location).FileVersion } };

        return Ok(apiCollectionDto);
    }
    /// <summary>
    /// Save reaches this hook for Agent Configuration; the base version throws, and
    /// SaveAgentConfiguration returns that as a 500.
    /// </summary>
    protected virtual Task<object> SaveAgentConfigurationAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException(nameof(SaveAgentConfigurationAsync));
    }
    private async Task<ActionResult<ApiCollectionDto>> SaveAIDiagnostics(ActionPostRequestDto data)
    {
        object responseData;
        try
        {
            responseData = await SaveAIDiagnosticsAsync(data);
        }
        catch (Exception ex)
        {
            return StatusCode(500, ex.Message);
        }

        ApiCollectionDto apiCollectionDto = new() { Collection = new CollectionDto { Items = new List<ItemDto> { new() { Data = responseData } }, Href = new Uri(HttpContext.Request.GetDisplayUrl()), Version = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(GetType())?.Location).FileVersion } };

        return Ok(apiCollectionDto);
    }
    /// <summary>
    /// The AI Diagnostics counterpart of the hook above, reached through SaveAIDiagnostics.
    /// </summary>
    protected virtual Task<object> SaveAIDiagnosticsAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException(nameof(SaveAIDiagnosticsAsync));
    }
    /// <summary>
    /// Every action shares the same three hidden fields, so the resource, category and application
    /// names are described as inputs of the Details request.
    /// </summary>
    protected override IEnumerable<ActionDto> GetActions(string categoryName = "")
    {
        List<FieldDto> fields = [
          new FieldDto {
            Name = "resourceName",
            FieldType = FieldTypeDto.Hidden,
            Description = "Name of the Resource"
        },
         new FieldDto {
            Name = "categoryName",
            FieldType = FieldTypeDto.Hidden,
            Description = "Name of the Category"
        },
          new FieldDto {
            Name = "applicationName",
            FieldType = FieldTypeDto.Hidden,
            Description = "Name of the Application"
        }
        ];

        var actions = new List<ActionDto>();

        // Only a matching category adds an action; the default empty name or any other text
        // returns an empty list.
        if (categoryName == "Agent Configuration")
        {
            actions.AddRange([
            new ActionDto {
            // A fixed GUID gives the action the same identity on every call.
            ActionId = Guid.Parse("b76a371d-b572-4ca4-b37b-f026de31f81b"),
            DisplayName = "Details",
            Name = "Details",
            Description = "Agent Configuration Details",
            Method = "GET",
            Fields = fields
        }
         ]);
        }
        if (categoryName == "AI Diagnostics")
        {
            actions.AddRange([
            new ActionDto {
            ActionId = Guid.Parse("47eb8e99-65da-48fd-9ad6-3ab9dc371627"),
            DisplayName = "Details",
            Name = "Details",
            Description = "AI Diagnostics Details",
            Method = "GET",
            Fields = fields
        }
         ]);
        }

       
        return actions;
    }
    /// <summary>
    /// The constructor sets this to "Settings.json", and it is protected so derived classes can
    /// reach it.
    /// </summary>
    protected string _settingsFile;

}
