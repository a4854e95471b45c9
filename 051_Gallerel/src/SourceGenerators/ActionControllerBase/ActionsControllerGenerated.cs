namespace Gallerel.SourceGenerators.ActionControllerBase;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.IBM.Templates.AdditionalParameters;
using Gallerel.Libraries.Agent.Controllers;
using Gallerel.Libraries.Agent.Dtos.Actions;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Dtos.Mustache;

/// <summary>
/// Routes requests by the exact, case-sensitive category strings "AI Diagnostics", "Local Queue"
/// and "Queue Manager". The same strings appear in GetActions and as prefixes of the template
/// names, so renaming a category means changing all three places.
/// </summary>
public abstract class ActionsControllerGenerated : ActionsControllerBase
{
    // File to save Environment settings to.
    protected string _settingsFile = "Settings.json";

    /// <summary>
    /// Subclasses must supply the view models. Any exception they throw is caught by the calling
    /// handler and returned as a 500 whose body is only the exception message.
    /// </summary>
    protected abstract Task<object> GetAIDiagnosticsDetailsViewModelAsync(string resourceName, string applicationName);

    protected abstract Task<object> GetQueueManagerDetailsViewModelAsync(string resourceName, string applicationName);

    protected abstract Task<object> GetLocalQueueEditViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// The pagination parameters are passed through unchanged. This class neither reads nor
    /// validates them.
    /// </summary>
    protected abstract Task<object> GetLocalQueueListMessagesViewModelAsync(string resourceName, string applicationName, ListMessagesPaginationParameters listmessagespaginationparameters);

    /// <summary>
    /// Initializes a new instance of the <see cref="ActionsControllerGenerated"/> class.
    /// </summary>
    /// <param name="logger"></param>
    public ActionsControllerGenerated(ILogger logger) : base(logger)
    {
    }

    /// <summary>
    /// Gets view of given anyInstance.
    /// </summary>
    /// <param name="resourceName">The name of the instances (e.g. 'Employee', 'Customer' etc.).</param>
    /// <param name="categoryName">The category of the instances.</param>
    /// <param name="applicationName">The Application name that resource belongs to.</param>
    /// <returns></returns>
    [Route("Details")]
    [HttpGet]
    public async Task<ActionResult<ApiCollectionDto>> Details(string resourceName, string categoryName, string applicationName)
    {
        // An unknown category throws here, outside the try/catch of the handlers. It therefore
        // escapes the action instead of being turned into a 500 result by this class.
        switch (categoryName)
        {
            case "AI Diagnostics":
                return await AIDiagnosticsDetails(resourceName, applicationName);
            case "Queue Manager":
                return await QueueManagerDetails(resourceName, applicationName);
            default:
                throw new Exception($"Category '{categoryName}' not found");
        }
    }

    /// <summary>
    /// Gets edit view of given anyInstance.
    /// </summary>
    /// <param name="resourceName">The name of the instances (e.g. 'Employee', 'Customer' etc.).</param>
    /// <param name="categoryName">The category of the instances.</param>
    /// <param name="applicationName">The Application name that resource belongs to.</param>
    /// <returns></returns>
    [Route("Edit")]
    [HttpGet]
    public async Task<ActionResult<ApiCollectionDto>> Edit(string resourceName, string categoryName, string applicationName)
    {
        // Only "Local Queue" has an Edit view. Every other category, including an empty one,
        // throws.
        if (categoryName == "Local Queue")
        {
            return await LocalQueueEdit(resourceName, applicationName);
        }
        else
        {
            throw new Exception($"Category '{categoryName}' not found");
        }
    }

    /// <summary>
    /// Return a list of Messages from the IBM MQ Queue.
    /// </summary>
    /// <param name="resourceName">The name of the instances (e.g. 'Employee', 'Customer' etc.).</param>
    /// <param name="categoryName">The category of the instances.</param>
    /// <param name="applicationName">The Application name that resource belongs to.</param>
    /// <param name="listmessagespaginationparameters">Support to fetch messages from IBM MQ Queue</param>
    /// <returns>The list of messages.</returns>
    [Route("ListMessages")]
    [HttpGet]
    public async Task<ActionResult<ApiCollectionDto>> ListMessages(string resourceName, string categoryName, string applicationName, ListMessagesPaginationParameters listmessagespaginationparameters)
    {
        // Only "Local Queue" supports listing messages. Other categories throw before any handler
        // runs.
        if (categoryName == "Local Queue")
        {
            return await LocalQueueListMessages(resourceName, applicationName, listmessagespaginationparameters);
        }
        else
        {
            throw new Exception($"Category '{categoryName}' not found");
        }
    }

    /// <summary>
    /// Saves the action.
    /// </summary>
    /// <param name="data">The data.</param>
    /// <returns></returns>
    [Route("Save")]
    [HttpPost]
    public async Task<ActionResult<ApiCollectionDto>> Save([FromBody] ActionPostRequestDto data)
    {
        // Save covers all three categories, unlike Edit and ListMessages. An unmatched
        // CategoryName throws outside the handlers' try/catch.
        switch (data.CategoryName)
        {
            case "AI Diagnostics":
                return await SaveAIDiagnostics(data);
            case "Local Queue":
                return await SaveLocalQueue(data);
            case "Queue Manager":
                return await SaveQueueManager(data);
            default:
                throw new Exception($"Category '{data.CategoryName}' not found");
        }
    }

    /// <summary>
    /// Shows the details view.
    /// </summary>
    /// <param name="resourceName">The name of the instances (e.g. 'Employee', 'Customer' etc.).</param>
    /// <param name="applicationName">The Application name that resource belongs to.</param>
    /// <returns></returns>
    private async Task<ActionResult<ApiCollectionDto>> AIDiagnosticsDetails(string resourceName, string applicationName)
    {
        // Hämta Modell modell
        object? viewModel;

        // Only the view model call is guarded. A failure while building the response below is not
        // caught here.
        try
        {
            viewModel = await GetAIDiagnosticsDetailsViewModelAsync(resourceName, applicationName);
        }
        catch (Exception error)
        {
            // Only the message is sent, not the stack trace. For a handler that is not overridden,
            // the body is just the method name passed to NotImplementedException.
            return StatusCode(StatusCodes.Status500InternalServerError, error.Message);
        }

        var pagination = false;

        // Items always holds exactly one element, even when the view model is null.
        var responseData = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = [new ItemDto { Data = viewModel }],

                Template = GetTemplates(["_CommonScripts", "AI Diagnostics_Details"], pagination),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(GetType())!.Location).FileVersion!
            }
        };

        return Ok(responseData);
    }

    protected virtual Task<object> SaveAIDiagnosticsDetailsAsync(ActionPostRequestDto data)
    {
        // This base version always throws. A subclass must override it for it to return anything.
        throw new NotImplementedException(nameof(SaveAIDiagnosticsDetailsAsync));
    }

    /// <summary>
    /// Shows the details view.
    /// </summary>
    /// <param name="resourceName">The name of the instances (e.g. 'Employee', 'Customer' etc.).</param>
    /// <param name="applicationName">The Application name that resource belongs to.</param>
    /// <returns></returns>
    private async Task<ActionResult<ApiCollectionDto>> QueueManagerDetails(string resourceName, string applicationName)
    {
        // Hämta Modell modell
        object? viewModel;

        try
        {
            viewModel = await GetQueueManagerDetailsViewModelAsync(resourceName, applicationName);
        }
        catch (Exception error)
        {
            return StatusCode(StatusCodes.Status500InternalServerError, error.Message);
        }

        var pagination = false;

        var responseData = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = [new ItemDto { Data = viewModel }],

                Template = GetTemplates(["_CommonScripts", "_CommonScripts", "Queue Manager_Details"], pagination),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(GetType())!.Location).FileVersion!
            }
        };

        return Ok(responseData);
    }

    protected virtual Task<object> SaveQueueManagerDetailsAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException(nameof(SaveQueueManagerDetailsAsync));
    }

    /// <summary>
    /// Shows the Edit view.
    /// </summary>
    /// <param name="resourceName">The name of the instances (e.g. 'Employee', 'Customer' etc.).</param>
    /// <param name="applicationName">The Application name that resource belongs to.</param>
    /// <returns></returns>
    private async Task<ActionResult<ApiCollectionDto>> LocalQueueEdit(string resourceName, string applicationName)
    {
        // Hämta Modell modell
        object? viewModel;

        try
        {
            viewModel = await GetLocalQueueEditViewModelAsync(resourceName, applicationName);
        }
        catch (Exception error)
        {
            return StatusCode(StatusCodes.Status500InternalServerError, error.Message);
        }

        var pagination = false;

        var responseData = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = [new ItemDto { Data = viewModel }],

                Template = GetTemplates(["_CommonScripts", "Local Queue_Edit"], pagination),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(GetType())!.Location).FileVersion!
            }
        };

        return Ok(responseData);
    }

    protected virtual Task<object> SaveLocalQueueEditAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException(nameof(SaveLocalQueueEditAsync));
    }

    /// <summary>
    /// Shows the LocalQueueListMessages view.
    /// </summary>
    /// <param name="resourceName">The name of the instances (e.g. 'Employee', 'Customer' etc.).</param>
    /// <param name="applicationName">The Application name that resource belongs to.</param>
    /// <param name="listmessagespaginationparameters">Support to fetch messages from IBM MQ Queue</param>
    /// <returns>The list of messages.</returns>
    private async Task<ActionResult<ApiCollectionDto>> LocalQueueListMessages(string resourceName, string applicationName, ListMessagesPaginationParameters listmessagespaginationparameters)
    {
        // Hämta Modell modell
        object? viewModel;

        try
        {
            viewModel = await GetLocalQueueListMessagesViewModelAsync(resourceName, applicationName, listmessagespaginationparameters);
        }
        catch (Exception error)
        {
            return StatusCode(StatusCodes.Status500InternalServerError, error.Message);
        }

        var pagination = false;

        var responseData = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = [new ItemDto { Data = viewModel }],

                Template = GetTemplates(["_CommonScripts", "Local Queue_ListMessages"], pagination),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(GetType())!.Location).FileVersion!
            }
        };

        return Ok(responseData);
    }

    protected virtual Task<object> SaveLocalQueueListMessagesAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException(nameof(SaveLocalQueueListMessagesAsync));
    }

    /// <summary>
    /// Saves the AIDiagnostics.
    /// </summary>
    /// <param name="data">The data.</param>
    /// <returns></returns>
    private async Task<ActionResult<ApiCollectionDto>> SaveAIDiagnostics(ActionPostRequestDto data)
    {
        // Add viewModel to output.
        object? viewModel;

        try
        {
            // With no override, SaveAIDiagnosticsAsync throws NotImplementedException. The caller
            // then gets a 500 with the body "SaveAIDiagnosticsAsync".
            viewModel = await SaveAIDiagnosticsAsync(data);
        }
        catch (Exception error)
        {
            return StatusCode(StatusCodes.Status500InternalServerError, error.Message);
        }

        // Save responses carry no Template. Only the returned data, Href and Version are sent.
        var responseData = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = [new ItemDto { Data = viewModel }],

                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(GetType())!.Location).FileVersion!
            }
        };

        return Ok(responseData);
    }

    protected virtual Task<object> SaveAIDiagnosticsAsync(ActionPostRequestDto data)
    {
        // This is the default used by Save for "AI Diagnostics". Overriding it is the only way to
        // make that save succeed.
        throw new NotImplementedException(nameof(SaveAIDiagnosticsAsync));
    }

    /// <summary>
    /// Saves the LocalQueue.
    /// </summary>
    /// <param name="data">The data.</param>
    /// <returns></returns>
    private async Task<ActionResult<ApiCollectionDto>> SaveLocalQueue(ActionPostRequestDto data)
    {
        // Add viewModel to output.
        object? viewModel;

        try
        {
            viewModel = await SaveLocalQueueAsync(data);
        }
        catch (Exception error)
        {
            return StatusCode(StatusCodes.Status500InternalServerError, error.Message);
        }

        var responseData = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = [new ItemDto { Data = viewModel }],

                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(GetType())!.Location).FileVersion!
            }
        };

        return Ok(responseData);
    }

    protected virtual Task<object> SaveLocalQueueAsync(ActionPostRequestDto data)
    {
        // This is the default used by Save for "Local Queue". It surfaces as a 500 with the body
        // "SaveLocalQueueAsync" until overridden.
        throw new NotImplementedException(nameof(SaveLocalQueueAsync));
    }

    /// <summary>
    /// Saves the QueueManager.
    /// </summary>
    /// <param name="data">The data.</param>
    /// <returns></returns>
    private async Task<ActionResult<ApiCollectionDto>> SaveQueueManager(ActionPostRequestDto data)
    {
        // Add viewModel to output.
        object? viewModel;

        try
        {
            viewModel = await SaveQueueManagerAsync(data);
        }
        catch (Exception error)
        {
            return StatusCode(StatusCodes.Status500InternalServerError, error.Message);
        }

        var responseData = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = [new ItemDto { Data = viewModel }],

                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(GetType())!.Location).FileVersion!
            }
        };

        return Ok(responseData);
    }

    protected virtual Task<object> SaveQueueManagerAsync(ActionPostRequestDto data)
    {
        // This is the default used by Save for "Queue Manager". It surfaces as a 500 with the body
        // "SaveQueueManagerAsync" until overridden.
        throw new NotImplementedException(nameof(SaveQueueManagerAsync));
    }

    /// <summary>
    /// Gets the actions.
    /// </summary>
    /// <param name="categoryName">Name of the category.</param>
    /// <returns></returns>
    protected override IEnumerable<ActionDto> GetActions(string categoryName = "")
    {
        // Standard fields that all Get Actions methods Must have.
        FieldDto resourceNameField = new FieldDto { Name = "resourceName", FieldType = FieldTypeDto.String, Description = "Name of the Resource" };
        FieldDto categoryNameField = new FieldDto { Name = "categoryName", FieldType = FieldTypeDto.String, Description = "Name of the Category" };
        FieldDto applicationNameField = new FieldDto { Name = "applicationName", FieldType = FieldTypeDto.String, Description = "Name of the Application" };
        // A single list instance is shared by every action added below, so all actions describe
        // the same three query fields.
        var fields = new List<FieldDto> { resourceNameField, categoryNameField, applicationNameField };


        // An empty or unrecognised category adds nothing and yields an empty list. This includes
        // the default "".
        var actions = new List<ActionDto>();

        // The checks are independent ifs, so a category gets only the actions listed under its own
        // block.
        if (categoryName == "AI Diagnostics")
        {
            // The ActionId values are fixed literals, so every call returns the same id for the
            // same action.
            actions.Add(new ActionDto
            {
                ActionId = Guid.Parse("abce4fbc-8096-4462-8cb7-a45ef7a3a261"),
                DisplayName = "Details",
                Name = "Details",
                Description = "Read application diagnostic log files and use AI to detect warnings and errors.",
                Method = "GET",
                Fields = fields
            });
        }

        // The Name values "Edit" and "ListMessages" match the route names of the Edit and
        // ListMessages endpoints. DisplayName is only the label shown.
        if (categoryName == "Local Queue")
        {
            actions.Add(new ActionDto
            {
                ActionId = Guid.Parse("d4421ae6-8f37-4cc3-bc23-bd842190357d"),
                DisplayName = "Edit",
                Name = "Edit",
                Description = "Edit IBM MQ Queue Threshold Settings",
                Method = "GET",
                Fields = fields
            });
            actions.Add(new ActionDto
            {
                ActionId = Guid.Parse("0df232b8-8a5b-42bc-8d80-7ccc33167be5"),
                DisplayName = "List Messages",
                Name = "ListMessages",
                Description = "List Messages in IBM MQ Queue",
                Method = "GET",
                Fields = fields
            });
        }

        // "Queue Manager" lists only Details here, yet Save also accepts this category.
        if (categoryName == "Queue Manager")
        {
            actions.Add(new ActionDto
            {
                ActionId = Guid.Parse("296d6923-6ccd-4b6d-94c6-487377c0c429"),
                DisplayName = "Details",
                Name = "Details",
                Description = "View details and edit specific queue settings for IBM MQ Queue Manager",
                Method = "GET",
                Fields = fields
            });
        }


        return actions;
    }
}
