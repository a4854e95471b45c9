/*
 * Abstract actions controller that adds a POST Save route and overrides GetActions to supply the
 * actions for a category name. Save takes the category name from the posted request and puts it in
 * the exception it raises. GetActions builds three text field descriptors and returns an empty
 * action list.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using Gallerel.Agent.Controllers;
using Gallerel.Agent.Core.Controllers;
using Gallerel.Agent.Core.Interfaces.Services;
using Gallerel.Agent.Core.ModelHelpers;
using Gallerel.Contracts.Agent.ApiCollection;
using Gallerel.Contracts.Agent.Mustache;
using Gallerel.Services.Helpers;

namespace Gallerel.Agent.Controllers;

/// <summary>
/// An Actions Controller
/// </summary>
public abstract class ActionsControllerGenerated
    : ActionsControllerBase
{
    /// <summary>
    /// Settings file name, set in the constructor; protected so derived controllers can read or
    /// replace it.
    /// </summary>
    protected string _settingsFile;

    public ActionsControllerGenerated(ILogger logger)
        : base(logger)
    {
        _settingsFile = "Settings.json";
    }

    /// <summary>
    ///  Actions Save method
    /// </summary>
    /// <param name="data">Action Post Request data</param>
    [HttpPost]
    [Route("Save")]
    public async Task<ActionResult<ApiCollectionDto>> Save([FromBody] Gallerel.Contracts.Agent.Actions.ActionPostRequestDto data)
    {

        try
        {
            // Get category
            var categoryName = data.CategoryName;
            // The posted category name is placed between quotes in the message, so a null name
            // shows as ''.
            throw new Exception($"Category '{data.CategoryName}' not found");

        }
        catch (Exception)
        {
            // A bare throw keeps the original stack trace.
            throw;
        }
    }

    //// GET JSON Based on Category
    /// <summary>
    /// GetActions by Category Name
    /// </summary>
    /// <param name="categoryName">Name of the Category</param>
    protected override IEnumerable<ActionDto> GetActions(string categoryName = "")
    {
        // Descriptors do not depend on the categoryName argument.
        var paramFieldTypeResourceName = new FieldDto()
        {
            Name = "resourceName",
            FieldType = FieldTypeDto.Text,
            Description = "Name of the Resource"
        };
        var paramFieldTypeCategoryName = new FieldDto()
        {
            Name = "categoryName",
            FieldType = FieldTypeDto.Text,
            Description = "Name of the Category"
        };
        var paramFieldTypeApplicationName = new FieldDto()
        {
            Name = "applicationName",
            FieldType = FieldTypeDto.Text,
            Description = "Name of the Application"
        };

        var fields = new List<FieldDto> { paramFieldTypeResourceName, paramFieldTypeCategoryName, paramFieldTypeApplicationName };


        var actions = new List<Contracts.Agent.Mustache.ActionDto>() { };

        // Callers get an empty list, never null, whatever categoryName is passed.
        return actions;
    }
}
