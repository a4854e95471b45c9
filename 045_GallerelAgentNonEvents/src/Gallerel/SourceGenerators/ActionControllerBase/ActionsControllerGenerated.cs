/*
 * Routes Details, Edit and Save requests by category name to per-category handlers and wraps each
 * handler's model in an ApiCollectionDto. Details and Edit handlers get their model from abstract
 * view-model hooks that derived classes must implement. Save handlers call virtual hooks that
 * throw NotImplementedException unless overridden. Any exception from a hook becomes a 500
 * response carrying its message, but an unknown category throws from the dispatcher itself.
 * GetActions advertises the available actions for each category, all sharing one field list.
 */
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;

using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Dtos.Mustache;
using Gallerel.Libraries.Agent.Controllers;
using Gallerel.Libraries.Agent.Dtos.Actions;
using System.Diagnostics;
using System.Reflection;

namespace Gallerel.SourceGenerators.ActionControllerBase
{
	/// <summary>
	/// Derived controllers supply the three view models; category names and template names are
	/// fixed in this class.
	/// </summary>
	public abstract class ActionsControllerGenerated : ActionsControllerBase
	{
		/// <summary>
		/// Set to "Settings.json" on construction; it is protected, so derived classes can replace
		/// it.
		/// </summary>
		protected string? _settingsFile;
		protected abstract Task<object?> GetAIDiagnosticsDetailsViewModelAsync(string resourceName, string applicationName);
		protected abstract Task<object?> GetFullIntervalDetailsViewModelAsync(string resourceName, string applicationName);
		protected abstract Task<object?> GetFullIntervalEditViewModelAsync(string resourceName, string applicationName);
		public ActionsControllerGenerated(Microsoft.Extensions.Logging.ILogger logger) : base(logger)
		{
			_settingsFile = "Settings.json";
		}

	[HttpGet]
	[Route("Details")]
	public async Task<ActionResult<ApiCollectionDto>> Details(string resourceName, string categoryName, string applicationName)
	{
		// Matching is exact and case-sensitive, so "ai diagnostics" falls to default. That
		// exception is thrown outside the handlers' try blocks, so it does not become the
		// 500-with-message response.
		switch (categoryName)
		{
			case "AI Diagnostics":
return await AIDiagnosticsDetails(resourceName, applicationName);
			case "Full Interval":
return await FullIntervalDetails(resourceName, applicationName);
			default:
				throw new Exception($"Category '{categoryName}' not found");
		}
	}

	[HttpGet]
	[Route("Edit")]
	public async Task<ActionResult<ApiCollectionDto>> Edit(string resourceName, string categoryName, string applicationName)
	{
		// Only "Full Interval" has an edit view, so Edit with "AI Diagnostics" throws even though
		// Details accepts that category.
		switch (categoryName)
		{
			case "Full Interval":
return await FullIntervalEdit(resourceName, applicationName);
			default:
				throw new Exception($"Category '{categoryName}' not found");
		}
	}

	[HttpPost]
	[Route("Save")]
	public async Task<ActionResult<ApiCollectionDto>> Save([FromBody] ActionPostRequestDto data)
	{
		// The category is read from the posted body, not from the query string as in Details and
		// Edit.
		switch (data.CategoryName)
		{
			case "AI Diagnostics":
return await SaveAIDiagnostics(data);
			case "Full Interval":
return await SaveFullInterval(data);
			default:
				throw new Exception($"Category '{data.CategoryName}' not found");
		}
	}

	private async Task<ActionResult<ApiCollectionDto>> AIDiagnosticsDetails(string resourceName, string applicationName)
		{
			object? model;

			// Only the hook call is guarded; failures while building the response below propagate
			// unhandled.
			try
			{
				model = await GetAIDiagnosticsDetailsViewModelAsync(resourceName, applicationName);
			}
			catch (Exception ex)
			{
				return (ActionResult<ApiCollectionDto>)StatusCode(500, ex.Message);
			}

			// Always false here; it is passed unchanged to the base class's GetTemplates.
			var hasEmptyArray = false;

			// Template names are the category name, an underscore and the view name, e.g. "AI
			// Diagnostics" plus "Details" gives "AI Diagnostics_Details". The names are passed
			// after "_CommonScripts". Version comes from the assembly that defines the runtime
			// type, so a derived controller in another assembly reports its own file version.
			var apiCollectionDto = new ApiCollectionDto
			{
				Collection = new CollectionDto
				{
					Items = new List<ItemDto> { new ItemDto { Data = model } },
					Template = GetTemplates(new List<string> { "_CommonScripts", "AI Diagnostics_Details" }, hasEmptyArray),
					Href = new Uri(HttpContext.Request.GetDisplayUrl()),
					Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion,
				},
			};

			return (ActionResult<ApiCollectionDto>)Ok(apiCollectionDto);
		}

	protected virtual Task<object?> SaveAIDiagnosticsDetailsAsync(ActionPostRequestDto data)
	{
		throw new NotImplementedException(nameof(SaveAIDiagnosticsDetailsAsync));
	}

		/// <summary>
		/// Same response shape as AIDiagnosticsDetails; only the hook and the template name "Full
		/// Interval_Details" differ.
		/// </summary>
		private async Task<ActionResult<ApiCollectionDto>> FullIntervalDetails(string resourceName, string applicationName)
		{
			object? model;

			try
			{
				model = await GetFullIntervalDetailsViewModelAsync(resourceName, applicationName);
			}
			catch (Exception ex)
			{
				return (ActionResult<ApiCollectionDto>)StatusCode(500, ex.Message);
			}

			var hasEmptyArray = false;

			var apiCollectionDto = new ApiCollectionDto
			{
				Collection = new CollectionDto
				{
					Items = new List<ItemDto> { new ItemDto { Data = model } },
					Template = GetTemplates(new List<string> { "_CommonScripts", "Full Interval_Details" }, hasEmptyArray),
					Href = new Uri(HttpContext.Request.GetDisplayUrl()),
					Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion,
				},
			};

			return (ActionResult<ApiCollectionDto>)Ok(apiCollectionDto);
		}

	protected virtual Task<object?> SaveFullIntervalDetailsAsync(ActionPostRequestDto data)
	{
		throw new NotImplementedException(nameof(SaveFullIntervalDetailsAsync));
	}

		/// <summary>
		/// Serves the only Edit view; its template is "Full Interval_Edit".
		/// </summary>
		private async Task<ActionResult<ApiCollectionDto>> FullIntervalEdit(string resourceName, string applicationName)
		{
			object? model;

			try
			{
				model = await GetFullIntervalEditViewModelAsync(resourceName, applicationName);
			}
			catch (Exception ex)
			{
				return (ActionResult<ApiCollectionDto>)StatusCode(500, ex.Message);
			}

			var hasEmptyArray = false;

			var apiCollectionDto = new ApiCollectionDto
			{
				Collection = new CollectionDto
				{
					Items = new List<ItemDto> { new ItemDto { Data = model } },
					Template = GetTemplates(new List<string> { "_CommonScripts", "Full Interval_Edit" }, hasEmptyArray),
					Href = new Uri(HttpContext.Request.GetDisplayUrl()),
					Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion,
				},
			};

			return (ActionResult<ApiCollectionDto>)Ok(apiCollectionDto);
		}

	protected virtual Task<object?> SaveFullIntervalEditAsync(ActionPostRequestDto data)
	{
		throw new NotImplementedException(nameof(SaveFullIntervalEditAsync));
	}

	/// <summary>
	/// Unlike the Details and Edit handlers, save responses carry no Template, only the returned
	/// model, the URL and the version.
	/// </summary>
	private async Task<ActionResult<ApiCollectionDto>> SaveAIDiagnostics(ActionPostRequestDto data)
		{
			object? model;

			try
			{
				// If a derived class does not override this hook, its NotImplementedException is
				// caught below and the client gets a 500 whose body is "SaveAIDiagnosticsAsync".
				model = await SaveAIDiagnosticsAsync(data);
			}
			catch (Exception ex)
			{
				return (ActionResult<ApiCollectionDto>)StatusCode(500, ex.Message);
			}

			var apiCollectionDto = new ApiCollectionDto
			{
				Collection = new CollectionDto
				{
					Items = new List<ItemDto> { new ItemDto { Data = model } },
					Href = new Uri(HttpContext.Request.GetDisplayUrl()),
					Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion,
				},
			};

			return (ActionResult<ApiCollectionDto>)Ok(apiCollectionDto);
		}

	protected virtual Task<object?> SaveAIDiagnosticsAsync(ActionPostRequestDto data)
	{
		throw new NotImplementedException(nameof(SaveAIDiagnosticsAsync));
	}

		/// <summary>
		/// Mirrors SaveAIDiagnostics, with the same 500 behaviour when SaveFullIntervalAsync is not
		/// overridden.
		/// </summary>
		private async Task<ActionResult<ApiCollectionDto>> SaveFullInterval(ActionPostRequestDto data)
		{
			object? model;

			try
			{
				model = await SaveFullIntervalAsync(data);
			}
			catch (Exception ex)
			{
				return (ActionResult<ApiCollectionDto>)StatusCode(500, ex.Message);
			}

			var apiCollectionDto = new ApiCollectionDto
			{
				Collection = new CollectionDto
				{
					Items = new List<ItemDto> { new ItemDto { Data = model } },
					Href = new Uri(HttpContext.Request.GetDisplayUrl()),
					Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion,
				},
			};

			return (ActionResult<ApiCollectionDto>)Ok(apiCollectionDto);
		}

	protected virtual Task<object?> SaveFullIntervalAsync(ActionPostRequestDto data)
	{
		throw new NotImplementedException(nameof(SaveFullIntervalAsync));
	}

	/// <summary>
	/// The default of "" matches neither category, so it yields an empty list, as does any unknown
	/// or differently cased name.
	/// </summary>
	protected override IEnumerable<ActionDto> GetActions(string categoryName = "")
	{
		var fieldResourceName = new FieldDto { Name = "resourceName", FieldType = FieldTypeDto.String, Description = "Name of the Resource" };
		var fieldCategoryName = new FieldDto { Name = "categoryName", FieldType = FieldTypeDto.String, Description = "Name of the Category" };
		var fieldApplicationName = new FieldDto { Name = "applicationName", FieldType = FieldTypeDto.String, Description = "Name of the Application" };

		// All actions returned by one call share this list instance, so mutating one action's
		// Fields changes every action's Fields.
		var fields = new List<FieldDto> { fieldResourceName, fieldCategoryName, fieldApplicationName };
		var actions = new List<ActionDto>();

		if (categoryName == "AI Diagnostics")
		{
			// The ActionId is a parsed constant, so this action gets the same id on every call.
			actions.Add(new ActionDto { ActionId = Guid.Parse("d4b10055-6f41-4a73-a0bb-ab3a44c44c6e"), DisplayName = "Details", Name = "Details", Description = "Read application diagnostic log files and use AI to detect warnings and errors.", Method = "GET", Fields = fields });
		}

		if (categoryName == "Full Interval")
		{
			actions.Add(new ActionDto { ActionId = Guid.Parse("e742c97e-cbeb-4785-a018-3dac010d039b"), DisplayName = "Details", Name = "Details", Description = "Show details for the 'Full Interval' configuration.", Method = "GET", Fields = fields });
			// Method is "GET", matching the HttpGet on Edit; Save is not advertised here.
			actions.Add(new ActionDto { ActionId = Guid.Parse("0ab0881e-4519-4ff1-92c4-b87ff1119f48"), DisplayName = "Edit", Name = "Edit", Description = "Edit thresholds for the 'Full Interval' configuration.", Method = "GET", Fields = fields });
		}

		return actions;
	}
}
}
