/*
 * Serves per-category actions over HTTP: three GET endpoints (Details, Edit, ListFiles) and one
 * POST endpoint (Save) read a category name and hand the call to a private handler for that
 * category and action. Each GET handler asks a subclass-supplied view-model method for data and
 * wraps the result as the single item of an ApiCollectionDto. That DTO also carries a list of
 * template names, the request URL and the file version of the assembly that holds the concrete
 * controller type. Save handlers do the same through overridable SaveXxxAsync methods but attach
 * no templates. Any exception from the data call becomes an HTTP 500 carrying the exception
 * message. GetActions describes, per category, which of these actions exist, so its category lists
 * must stay in step with the switch statements.
 */
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;

using Gallerel.Libraries.Agent.Controllers;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Dtos.Actions;
using Gallerel.Libraries.Agent.Dtos.Mustache;
using Gallerel.Libraries.Agent.Services;

using System.Diagnostics;
using System.Reflection;

namespace Gallerel.SourceGenerators.ActionControllerBase;

/// <summary>
/// Abstract controller layer: a concrete subclass must supply the nine view-model methods, and may
/// override the Save methods to make POST work.
/// </summary>
public abstract class ActionsControllerGenerated : ActionsControllerBase
{
    /// <summary>
    /// Set to "Settings.json" by the constructor; it is protected so subclasses can read or replace
    /// it, and nothing in this class reads it.
    /// </summary>
    protected string _settingsFile;
    /// <summary>
    /// Each abstract getter pairs with one private handler below, such as this one with
    /// AIDiagnosticsDetails. Whatever object it returns is placed unchanged in the response, and
    /// whatever it throws is turned into a 500 by that handler.
    /// </summary>
    protected abstract Task<object> GetAIDiagnosticsDetailsViewModelAsync(string resourceName, string applicationName);
    protected abstract Task<object> GetFTPEditViewModelAsync(string resourceName, string applicationName);
    protected abstract Task<object> GetNFSEditViewModelAsync(string resourceName, string applicationName);
    protected abstract Task<object> GetSMBEditViewModelAsync(string resourceName, string applicationName);
    protected abstract Task<object> GetSSHEditViewModelAsync(string resourceName, string applicationName);
    protected abstract Task<object> GetFTPListFilesViewModelAsync(string resourceName, string applicationName);
    protected abstract Task<object> GetNFSListFilesViewModelAsync(string resourceName, string applicationName);
    protected abstract Task<object> GetSMBListFilesViewModelAsync(string resourceName, string applicationName);
    protected abstract Task<object> GetSSHListFilesViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Passes the logger straight to ActionsControllerBase; the only state set here is the settings
    /// file name.
    /// </summary>
    public ActionsControllerGenerated(Microsoft.Extensions.Logging.ILogger logger) : base(logger)
    {
        _settingsFile = "Settings.json";
    }

    /// <summary>
    /// The only category served here is "AI Diagnostics", matching the single Details action that
    /// GetActions advertises for that category.
    /// </summary>
    [Route("Details")]
    [HttpGet]
    public async Task<ActionResult<ApiCollectionDto>> Details(string resourceName, string categoryName, string applicationName)
    {
        // Plain string equality is exact and case-sensitive, so "ai diagnostics" or a null
        // categoryName falls to the throw.
        if (categoryName == "AI Diagnostics")
        {
            return await AIDiagnosticsDetails(resourceName, applicationName);
        }
        else
        {
            // Thrown outside any handler's try/catch, so an unknown category is not turned into
            // the 500 response with a message; it propagates to whatever the ASP.NET Core pipeline
            // does with unhandled exceptions.
            throw new Exception($"Category '{categoryName}' not found");
        }
    }

    /// <summary>
    /// Edit exists only for the four file-transfer categories; "AI Diagnostics" is not a case here
    /// and ends in the default throw.
    /// </summary>
    [Route("Edit")]
    [HttpGet]
    public async Task<ActionResult<ApiCollectionDto>> Edit(string resourceName, string categoryName, string applicationName)
    {
        // Case labels are exact string matches; each one awaits the private handler of the same
        // protocol and returns its result unchanged.
        switch (categoryName)
        {
            case "FTP":
                return await FTPEdit(resourceName, applicationName);
            case "NFS":
                return await NFSEdit(resourceName, applicationName);
            case "SMB":
                return await SMBEdit(resourceName, applicationName);
            case "SSH":
                return await SSHEdit(resourceName, applicationName);
            // As in Details, this exception escapes the controller instead of becoming a 500
            // response with a message.
            default:
                throw new Exception($"Category '{categoryName}' not found");
        }
    }

    /// <summary>
    /// Same four categories as Edit, each routed to its protocol's ListFiles handler; the matching
    /// actions appear in GetActions.
    /// </summary>
    [Route("ListFiles")]
    [HttpGet]
    public async Task<ActionResult<ApiCollectionDto>> ListFiles(string resourceName, string categoryName, string applicationName)
    {
        // For example, categoryName "SMB" reaches SMBListFiles, which calls
        // GetSMBListFilesViewModelAsync.
        switch (categoryName)
        {
            case "FTP":
                return await FTPListFiles(resourceName, applicationName);
            case "NFS":
                return await NFSListFiles(resourceName, applicationName);
            case "SMB":
                return await SMBListFiles(resourceName, applicationName);
            case "SSH":
                return await SSHListFiles(resourceName, applicationName);
            default:
                throw new Exception($"Category '{categoryName}' not found");
        }
    }

    /// <summary>
    /// The category travels inside the JSON body rather than the query string; Save is the only
    /// endpoint that accepts all five categories.
    /// </summary>
    [Route("Save")]
    [HttpPost]
    public async Task<ActionResult<ApiCollectionDto>> Save([FromBody] ActionPostRequestDto data)
    {
        // Reads data.CategoryName directly, so a request whose body binds to null fails here with
        // a NullReferenceException before any handler runs.
        switch (data.CategoryName)
        {
            case "AI Diagnostics":
                return await SaveAIDiagnostics(data);
            case "FTP":
                return await SaveFTP(data);
            case "NFS":
                return await SaveNFS(data);
            case "SMB":
                return await SaveSMB(data);
            case "SSH":
                return await SaveSSH(data);
            // Unknown categories throw before any try/catch, as in the GET dispatchers.
            default:
                throw new Exception($"Category '{data.CategoryName}' not found");
        }
    }

    /// <summary>
    /// GET handlers share one shape: call the view-model method, return 500 on failure, and
    /// otherwise build a one-item collection with templates, URL and version.
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> AIDiagnosticsDetails(string resourceName, string applicationName)
    {
        // Assigned only inside the try; the catch returns early, so the variable is always set
        // when it is read below.
        object throwAway;
        try
        {
            throwAway = await GetAIDiagnosticsDetailsViewModelAsync(resourceName, applicationName); ;
        }
        catch (Exception ex)
        {
            // Only the exception message is sent; the HTTP status is 500 whatever the exception
            // type.
            return StatusCode(500, ex.Message);
        }

        // The value passed to GetTemplates as its second argument is false for every handler in
        // this class.
        var isList = false;

        // Href is the full display URL of the incoming request, query string included. Version
        // comes from the file of the assembly that defines the runtime type (GetType()), so a
        // subclass in another assembly reports its own file version, not this class's.
        var apiCollection = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = new List<ItemDto> { new ItemDto { Data = throwAway } },
                Template = GetTemplates(new List<string> { "_CommonScripts", "_Exception", "_Execute", "_CommonScripts", "AI Diagnostics_Details" }, isList),
                Href = new(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
            }
        };

        // Wrapped in Ok, so a successful call is HTTP 200 with the ApiCollectionDto as the body.
        return Ok(apiCollection);
    }
    /// <summary>
    /// The default body throws NotImplementedException; a subclass must override it before it can
    /// do anything else.
    /// </summary>
    protected virtual Task<object> SaveAIDiagnosticsDetailsAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException("SaveAIDiagnosticsDetailsAsync");
    }
    /// <summary>
    /// Same flow as AIDiagnosticsDetails, but the data comes from GetFTPEditViewModelAsync.
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> FTPEdit(string resourceName, string applicationName)
    {
        object throwAway;
        try
        {
            throwAway = await GetFTPEditViewModelAsync(resourceName, applicationName); ;
        }
        catch (Exception ex)
        {
            return StatusCode(500, ex.Message);
        }

        var isList = false;

        // The template list extends the shared entries with the "#FTP_Scripts" and "#FTP_Header"
        // names, followed by the view name "FTP_Edit"; the NFS, SMB and SSH handlers differ only
        // in that prefix.
        var apiCollection = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = new List<ItemDto> { new ItemDto { Data = throwAway } },
                Template = GetTemplates(new List<string> { "_CommonScripts", "_Exception", "_Execute", "_CommonScripts", "#FTP_Scripts", "#FTP_Header", "FTP_Edit" }, isList),
                Href = new(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
            }
        };

        return Ok(apiCollection);
    }
    /// <summary>
    /// Throws NotImplementedException unless a subclass overrides it.
    /// </summary>
    protected virtual Task<object> SaveFTPEditAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException("SaveFTPEditAsync");
    }
    /// <summary>
    /// The NFS edit path mirrors FTPEdit, with GetNFSEditViewModelAsync as its data source and
    /// "NFS_Edit" as its last template.
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> NFSEdit(string resourceName, string applicationName)
    {
        object throwAway;
        try
        {
            throwAway = await GetNFSEditViewModelAsync(resourceName, applicationName); ;
        }
        catch (Exception ex)
        {
            return StatusCode(500, ex.Message);
        }

        var isList = false;

        var apiCollection = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = new List<ItemDto> { new ItemDto { Data = throwAway } },
                Template = GetTemplates(new List<string> { "_CommonScripts", "_Exception", "_Execute", "_CommonScripts", "#NFS_Scripts", "#NFS_Header", "NFS_Edit" }, isList),
                Href = new(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
            }
        };

        return Ok(apiCollection);
    }
    protected virtual Task<object> SaveNFSEditAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException("SaveNFSEditAsync");
    }
    /// <summary>
    /// The SMB edit path: data from GetSMBEditViewModelAsync, and the template list ends in
    /// "SMB_Edit".
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> SMBEdit(string resourceName, string applicationName)
    {
        object throwAway;
        try
        {
            throwAway = await GetSMBEditViewModelAsync(resourceName, applicationName); ;
        }
        catch (Exception ex)
        {
            return StatusCode(500, ex.Message);
        }

        var isList = false;

        var apiCollection = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = new List<ItemDto> { new ItemDto { Data = throwAway } },
                Template = GetTemplates(new List<string> { "_CommonScripts", "_Exception", "_Execute", "_CommonScripts", "#SMB_Scripts", "#SMB_Header", "SMB_Edit" }, isList),
                Href = new(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
            }
        };

        return Ok(apiCollection);
    }
    protected virtual Task<object> SaveSMBEditAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException("SaveSMBEditAsync");
    }
    /// <summary>
    /// The SSH edit path: data from GetSSHEditViewModelAsync, and the template list ends in
    /// "SSH_Edit".
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> SSHEdit(string resourceName, string applicationName)
    {
        object throwAway;
        try
        {
            throwAway = await GetSSHEditViewModelAsync(resourceName, applicationName); ;
        }
        catch (Exception ex)
        {
            return StatusCode(500, ex.Message);
        }

        var isList = false;

        var apiCollection = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = new List<ItemDto> { new ItemDto { Data = throwAway } },
                Template = GetTemplates(new List<string> { "_CommonScripts", "_Exception", "_Execute", "_CommonScripts", "#SSH_Scripts", "#SSH_Header", "SSH_Edit" }, isList),
                Href = new(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
            }
        };

        return Ok(apiCollection);
    }
    protected virtual Task<object> SaveSSHEditAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException("SaveSSHEditAsync");
    }
    /// <summary>
    /// The ListFiles handlers share the Edit handlers' structure and protocol script/header
    /// templates; only the view-model method and the final template name ("FTP_ListFiles" here)
    /// change.
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> FTPListFiles(string resourceName, string applicationName)
    {
        object throwAway;
        try
        {
            throwAway = await GetFTPListFilesViewModelAsync(resourceName, applicationName); ;
        }
        catch (Exception ex)
        {
            return StatusCode(500, ex.Message);
        }

        var isList = false;

        var apiCollection = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = new List<ItemDto> { new ItemDto { Data = throwAway } },
                Template = GetTemplates(new List<string> { "_CommonScripts", "_Exception", "_Execute", "_CommonScripts", "#FTP_Scripts", "#FTP_Header", "FTP_ListFiles" }, isList),
                Href = new(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
            }
        };

        return Ok(apiCollection);
    }
    /// <summary>
    /// Throws NotImplementedException unless a subclass overrides it.
    /// </summary>
    protected virtual Task<object> SaveFTPListFilesAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException("SaveFTPListFilesAsync");
    }
    /// <summary>
    /// The NFS list path: data from GetNFSListFilesViewModelAsync, and the last template is
    /// "NFS_ListFiles".
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> NFSListFiles(string resourceName, string applicationName)
    {
        object throwAway;
        try
        {
            throwAway = await GetNFSListFilesViewModelAsync(resourceName, applicationName); ;
        }
        catch (Exception ex)
        {
            return StatusCode(500, ex.Message);
        }

        var isList = false;

        var apiCollection = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = new List<ItemDto> { new ItemDto { Data = throwAway } },
                Template = GetTemplates(new List<string> { "_CommonScripts", "_Exception", "_Execute", "_CommonScripts", "#NFS_Scripts", "#NFS_Header", "NFS_ListFiles" }, isList),
                Href = new(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
            }
        };

        return Ok(apiCollection);
    }
    protected virtual Task<object> SaveNFSListFilesAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException("SaveNFSListFilesAsync");
    }
    /// <summary>
    /// The SMB list path: data from GetSMBListFilesViewModelAsync, and the last template is
    /// "SMB_ListFiles".
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> SMBListFiles(string resourceName, string applicationName)
    {
        object throwAway;
        try
        {
            throwAway = await GetSMBListFilesViewModelAsync(resourceName, applicationName); ;
        }
        catch (Exception ex)
        {
            return StatusCode(500, ex.Message);
        }

        var isList = false;

        var apiCollection = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = new List<ItemDto> { new ItemDto { Data = throwAway } },
                Template = GetTemplates(new List<string> { "_CommonScripts", "_Exception", "_Execute", "_CommonScripts", "#SMB_Scripts", "#SMB_Header", "SMB_ListFiles" }, isList),
                Href = new(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
            }
        };

        return Ok(apiCollection);
    }
    protected virtual Task<object> SaveSMBListFilesAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException("SaveSMBListFilesAsync");
    }
    /// <summary>
    /// The SSH list path: data from GetSSHListFilesViewModelAsync, and the last template is
    /// "SSH_ListFiles".
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> SSHListFiles(string resourceName, string applicationName)
    {
        object throwAway;
        try
        {
            throwAway = await GetSSHListFilesViewModelAsync(resourceName, applicationName); ;
        }
        catch (Exception ex)
        {
            return StatusCode(500, ex.Message);
        }

        var isList = false;

        var apiCollection = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = new List<ItemDto> { new ItemDto { Data = throwAway } },
                Template = GetTemplates(new List<string> { "_CommonScripts", "_Exception", "_Execute", "_CommonScripts", "#SSH_Scripts", "#SSH_Header", "SSH_ListFiles" }, isList),
                Href = new(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
            }
        };

        return Ok(apiCollection);
    }
    protected virtual Task<object> SaveSSHListFilesAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException("SaveSSHListFilesAsync");
    }
    /// <summary>
    /// Save handlers follow the GET handler shape but set no Template, so the response carries only
    /// the returned data, URL and version.
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> SaveAIDiagnostics(ActionPostRequestDto data)
    {
        object throwAway;
        try
        {
            // When SaveAIDiagnosticsAsync is not overridden, its NotImplementedException is caught
            // below; the client then gets a 500 whose body is the text "SaveAIDiagnosticsAsync".
            throwAway = await SaveAIDiagnosticsAsync(data);
        }
        catch (Exception ex)
        {
            return StatusCode(500, ex.Message);
        }

        // Href is the URL of the POST request itself, since the request body does not appear in
        // the URL.
        var apiCollection = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = new List<ItemDto> { new ItemDto { Data = throwAway } },
                Href = new(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
            }
        };

        return Ok(apiCollection);
    }
    /// <summary>
    /// This is the override point for saving "AI Diagnostics" data; whatever it returns becomes the
    /// single item of the response.
    /// </summary>
    protected virtual Task<object> SaveAIDiagnosticsAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException("SaveAIDiagnosticsAsync");
    }
    /// <summary>
    /// Example: a POST with CategoryName "FTP" against a subclass that does not override
    /// SaveFTPAsync returns status 500 with body "SaveFTPAsync".
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> SaveFTP(ActionPostRequestDto data)
    {
        object throwAway;
        try
        {
            throwAway = await SaveFTPAsync(data);
        }
        catch (Exception ex)
        {
            return StatusCode(500, ex.Message);
        }

        var apiCollection = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = new List<ItemDto> { new ItemDto { Data = throwAway } },
                Href = new(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
            }
        };

        return Ok(apiCollection);
    }
    /// <summary>
    /// This is the override point for saving FTP data; the dispatcher reaches it via SaveFTP.
    /// </summary>
    protected virtual Task<object> SaveFTPAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException("SaveFTPAsync");
    }
    /// <summary>
    /// Same flow as SaveFTP, calling SaveNFSAsync.
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> SaveNFS(ActionPostRequestDto data)
    {
        object throwAway;
        try
        {
            throwAway = await SaveNFSAsync(data);
        }
        catch (Exception ex)
        {
            return StatusCode(500, ex.Message);
        }

        var apiCollection = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = new List<ItemDto> { new ItemDto { Data = throwAway } },
                Href = new(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
            }
        };

        return Ok(apiCollection);
    }
    /// <summary>
    /// This is the override point for saving NFS data.
    /// </summary>
    protected virtual Task<object> SaveNFSAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException("SaveNFSAsync");
    }
    /// <summary>
    /// Same flow as SaveFTP, calling SaveSMBAsync.
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> SaveSMB(ActionPostRequestDto data)
    {
        object throwAway;
        try
        {
            throwAway = await SaveSMBAsync(data);
        }
        catch (Exception ex)
        {
            return StatusCode(500, ex.Message);
        }

        var apiCollection = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = new List<ItemDto> { new ItemDto { Data = throwAway } },
                Href = new(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
            }
        };

        return Ok(apiCollection);
    }
    /// <summary>
    /// This is the override point for saving SMB data.
    /// </summary>
    protected virtual Task<object> SaveSMBAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException("SaveSMBAsync");
    }
    /// <summary>
    /// Same flow as SaveFTP, calling SaveSSHAsync.
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> SaveSSH(ActionPostRequestDto data)
    {
        object throwAway;
        try
        {
            throwAway = await SaveSSHAsync(data);
        }
        catch (Exception ex)
        {
            return StatusCode(500, ex.Message);
        }

        var apiCollection = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = new List<ItemDto> { new ItemDto { Data = throwAway } },
                Href = new(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
            }
        };

        return Ok(apiCollection);
    }
    /// <summary>
    /// This is the override point for saving SSH data.
    /// </summary>
    protected virtual Task<object> SaveSSHAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException("SaveSSHAsync");
    }
    /// <summary>
    /// Builds the action descriptors for one category by exact string match. The default "" matches
    /// no branch, so it returns an empty list, as does any unknown or differently cased name.
    /// </summary>
    protected override IEnumerable<ActionDto> GetActions(string categoryName = "")
    {
        // Every advertised action takes the same three inputs, and their names match the query
        // parameters of Details, Edit and ListFiles so that model binding can fill them.
        var fieldResourceName = new FieldDto
        {
            Name = "resourceName",
            FieldType = FieldTypeDto.AutoComplete,
            Description = "Name of the Resource"
        };
        var fieldCategoryName = new FieldDto
        {
            Name = "categoryName",
            FieldType = FieldTypeDto.AutoComplete,
            Description = "Name of the Category"
        };
        var fieldApplicationName = new FieldDto
        {
            Name = "applicationName",
            FieldType = FieldTypeDto.AutoComplete,
            Description = "Name of the Application"
        };
        // One list instance is shared by every ActionDto made in this call, so changing Fields on
        // one returned action changes it for all of them.
        var fields = new List<FieldDto>() { fieldResourceName, fieldCategoryName, fieldApplicationName };

        // Per category the result sizes are: "AI Diagnostics" 1 (Details); "FTP", "NFS", "SMB" and
        // "SSH" 2 each (Edit, then ListFiles).
        var result = new List<ActionDto>();

        // Method is "GET" here and for every action below; Save is not advertised by this method.
        if (categoryName == "AI Diagnostics")
        {
            result.Add(new ActionDto
            {
                ActionId = Guid.Parse("d53b6ad4-7cca-4440-9425-e14e070a11ae"),
                DisplayName = "Details",
                Name = "Details",
                Description = "Read application diagnostic log files and use AI to detect warnings and errors.",
                Method = "GET",
                Fields = fields
            });
        }

        // Each ActionId is a fixed literal, so an action keeps the same id across calls.
        if (categoryName == "FTP")
        {
            result.Add(new ActionDto
            {
                ActionId = Guid.Parse("00649d6d-82b6-43be-abe0-c7f278dfba0e"),
                DisplayName = "Edit",
                Name = "Edit",
                Description = "Edit the FTP/FTPS configuration",
                Method = "GET",
                Fields = fields
            });
        }

        // The test is repeated as a separate block per action, so FTP yields Edit and then
        // ListFiles, in that order.
        if (categoryName == "FTP")
        {
            result.Add(new ActionDto
            {
                ActionId = Guid.Parse("174ea20b-7574-49d7-9160-45fc1f3627d9"),
                DisplayName = "ListFiles",
                Name = "ListFiles",
                Description = "View files in a paged list",
                Method = "GET",
                Fields = fields
            });
        }

        // The NFS entries mirror the FTP pair; only the ids and the Edit description differ.
        if (categoryName == "NFS")
        {
            result.Add(new ActionDto
            {
                ActionId = Guid.Parse("c9ad88ee-65c8-4f57-b747-e1c2cc7ef84c"),
                DisplayName = "Edit",
                Name = "Edit",
                Description = "Edit the NFS configuration",
                Method = "GET",
                Fields = fields
            });
        }

        if (categoryName == "NFS")
        {
            result.Add(new ActionDto
            {
                ActionId = Guid.Parse("097a8c77-0c46-4392-9855-6cd6e355a488"),
                DisplayName = "ListFiles",
                Name = "ListFiles",
                Description = "View files in a paged list",
                Method = "GET",
                Fields = fields
            });
        }

        // The SMB entries mirror the FTP pair; only the ids and the Edit description differ.
        if (categoryName == "SMB")
        {
            result.Add(new ActionDto
            {
                ActionId = Guid.Parse("dfe20796-29d4-483d-b753-7486773ea926"),
                DisplayName = "Edit",
                Name = "Edit",
                Description = "Edit the SMB/Windows configuration",
                Method = "GET",
                Fields = fields
            });
        }

        if (categoryName == "SMB")
        {
            result.Add(new ActionDto
            {
                ActionId = Guid.Parse("5f161340-1e20-4560-8a7b-cc22b902962d"),
                DisplayName = "ListFiles",
                Name = "ListFiles",
                Description = "View files in a paged list",
                Method = "GET",
                Fields = fields
            });
        }

        // The SSH entries mirror the FTP pair; only the ids and the Edit description differ.
        if (categoryName == "SSH")
        {
            result.Add(new ActionDto
            {
                ActionId = Guid.Parse("c767db2b-b788-402a-aa20-7815c4405897"),
                DisplayName = "Edit",
                Name = "Edit",
                Description = "Edit the SFTP (SSH) configuration",
                Method = "GET",
                Fields = fields
            });
        }

        if (categoryName == "SSH")
        {
            result.Add(new ActionDto
            {
                ActionId = Guid.Parse("4021ec48-d5fd-4239-9d7e-f670db9e22d2"),
                DisplayName = "ListFiles",
                Name = "ListFiles",
                Description = "View files in a paged list",
                Method = "GET",
                Fields = fields
            });
        }

        // A new list is built on each call, so callers may change it without affecting later
        // calls; the shared Fields list is the exception.
        return result;
    }
}
