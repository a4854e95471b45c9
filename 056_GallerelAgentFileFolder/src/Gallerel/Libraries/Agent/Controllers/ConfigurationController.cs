/*
 * Serves HTTP endpoints that read, save and export the agent's JSON settings file under the
 * content root. Get and SaveConfiguration parse the file into SettingsRoot and sort its monitoring
 * lists. They store the Settings part on the shared RemoteConfigJsonService and return the
 * re-serialized settings with that service's schema and the configured version. Saving validates
 * the posted JSON first and answers BadRequest on any problem. It then fills in schedule names,
 * fixes duplicate configuration IDs, sorts, saves through the injected service, and reads the file
 * again to build the response. Export returns the file text without parsing it.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.FileFolder.Abstractions;
using Gallerel.Agent.FileFolder.Services;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SettingsProtection;

using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Gallerel.Libraries.Agent.Controllers;

[ApiController]
public class ConfigurationController(
	ILogger<ConfigurationController> logger,
	RemoteConfigJsonService remoteConfigJsonService,
	ISettingsValidationService validationService) : ControllerBase
{
	private readonly ILogger<ConfigurationController> _logger = logger;
	private readonly RemoteConfigJsonService _remoteConfigJsonService = remoteConfigJsonService;
	private readonly ISettingsValidationService _validationService = validationService;

	readonly JsonSerializerOptions _jsonSerializerOptions = new() { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

	[HttpGet]
	[Route("configuration")]
	public ApiCollectionDto Get(
		[FromServices] IOptionsSnapshot<VersionSettingsModel> versionModel,
		[FromServices] IWebHostEnvironment webHostEnvironment)
	{
		try
		{
			// The file is read from disk on every request; a missing or unreadable file throws
			// here and ends up in the catch below.
			var (settings, version) = GetSettingsAndVersion(versionModel, webHostEnvironment);

			// Deserialize with SettingsRoot
			var agentSettings = JsonSerializer.Deserialize<SettingsRoot>(settings, SettingsJsonSerializerOptions.JsonSerializerOptions)
				?? throw new InvalidOperationException("Failed to deserialize agent settings from file.");

			// GetApiCollection sorts and assigns the shared service again, so these two steps are
			// repeated for Get.
			SortSettingsLists(agentSettings);

			_remoteConfigJsonService.AgentSettingsModel = agentSettings.Settings;

			var apiCollection = GetApiCollection(agentSettings, version);

			return apiCollection;
		}
		catch (Exception ex)
		{
			// Only the message is carried over; the original exception is not attached as the
			// inner exception, so its stack trace is lost.
			throw new Exception($"Error while reading the configuration. Exception: {ex.Message}");
		}
	}

	[HttpPut]
	[Route("saveconfiguration")]
	public async Task<ActionResult<ApiCollectionDto>> SaveConfiguration(
		[FromBody] string settings,
		[FromServices] ISaveProtectedSettingsService saveSettingsService,
		[FromServices] IOptionsSnapshot<VersionSettingsModel> versionModel,
		[FromServices] IWebHostEnvironment webHostEnvironment)
	{
		try
		{
			// The body is parsed once here for validation and again below; a null result means the
			// settings passed and saving may go on.
			var validationApiCollection = await ValidateSettingsBeforeSaving(settings);
			if (validationApiCollection != null)
			{
				return BadRequest(validationApiCollection);
			}

			// Validation already rejected a literal JSON null, so ThrowIfNull only guards against
			// that case reaching the save.
			var agentSettings = JsonSerializer.Deserialize<SettingsRoot>(settings, SettingsJsonSerializerOptions.JsonSerializerOptions);

			// Schedule names and ID fixes are applied after validation, so the validator sees the
			// body exactly as posted; sorting comes before the save so the stored file keeps the
			// sorted order.
			ArgumentNullException.ThrowIfNull(agentSettings, nameof(agentSettings));

			// Generate schedule names for schedules without names (before saving)
			_validationService.GenerateScheduleNames(agentSettings);

			// Fix any duplicate configuration IDs issues before saving
			_validationService.FixDuplicateConfigurationIds(agentSettings);

			SortSettingsLists(agentSettings);

			// Use SaveProtectedSettingsService to save the settings
			await saveSettingsService.SaveAsync(agentSettings);

			// The response is built from the file as read back from disk, not from the in-memory
			// object that was just saved.
			var (freshSettings, version) = GetSettingsAndVersion(versionModel, webHostEnvironment);

			// Deserialize fresh settings with SettingsRoot
			var freshAgentSettings = JsonSerializer.Deserialize<SettingsRoot>(freshSettings, SettingsJsonSerializerOptions.JsonSerializerOptions)
				?? throw new InvalidOperationException("Failed to deserialize agent settings from file.");

			var apiCollection = GetApiCollection(freshAgentSettings, version);

			return Ok(apiCollection);
		}
		catch (Exception ex)
		{
			// Every failure in this action, including one from SaveAsync, ends here; the details
			// go only to the log, and the client gets a fixed 500 message.
			_logger.LogError(ex, "Error while saving the configuration");

			var apiCollectionError = new ApiCollectionDto()
			{
				Collection = new CollectionDto
				{
					Error = new ErrorDto()
					{
						Code = "500",
						Title = "Error while saving the configuration",
						Message = "Please review the diagnostic file for additional information."
					},
					Items = []
				}
			};

			return StatusCode(StatusCodes.Status500InternalServerError, apiCollectionError);
		}
	}

	/// <summary>
	/// Returns the raw file text as Data with the version: no parsing, no sorting, no schema, and
	/// no change to the shared service.
	/// </summary>
	[HttpGet]
	[Route("exportconfiguration")]
	public ApiCollectionDto ExportConfiguration(
		[FromServices] IOptionsSnapshot<VersionSettingsModel> versionModel,
		[FromServices] IWebHostEnvironment webHostEnvironment)
	{
		try
		{
			var (settings, version) = GetSettingsAndVersion(versionModel, webHostEnvironment);

			var apiCollection = new ApiCollectionDto
			{
				Collection = new CollectionDto
				{
					Version = version,
					Items =
					[
						new ItemDto
						{
							Data = settings
						}
					]
				}
			};

			return apiCollection;
		}
		catch (Exception ex)
		{
			throw new Exception($"Error while exporting the configuration. Exception: {ex.Message}");
		}
	}

	/// <summary>
	/// Returns null when the settings are valid, otherwise an error collection. Literal null JSON
	/// gives PARSE-001, malformed JSON gives JSON-001, and rule failures give code 400 with one
	/// item per error. Nothing is awaited, so results are wrapped with Task.FromResult.
	/// </summary>
	private Task<ApiCollectionDto?> ValidateSettingsBeforeSaving(string settings)
	{
		try
		{
			// Deserialize with SettingsRoot
			var agentSettings = JsonSerializer.Deserialize<SettingsRoot>(settings, SettingsJsonSerializerOptions.JsonSerializerOptions);

			// Deserialize returns null without throwing only when the body is the JSON literal
			// null.
			if (agentSettings == null)
			{
				var errorCollection = new ApiCollectionDto()
				{
					Collection = new CollectionDto
					{
						Error = new ErrorDto()
						{
							Code = "PARSE-001",
							Title = "Invalid JSON",
							Message = "Failed to parse settings JSON"
						},
						Items = []
					}
				};
				return Task.FromResult<ApiCollectionDto?>(errorCollection);
			}

			var errors = _validationService.Validate(agentSettings);

			// Example: two validation errors produce Items with two ItemDto entries, each holding
			// one error as its Data.
			if (errors.Count > 0)
			{
				var apiCollection = new ApiCollectionDto()
				{
					Collection = new CollectionDto
					{
						Error = new ErrorDto()
						{
							Code = "400",
							Title = "Error in configuration",
							Message = "Correct the configuration to be able to save"
						},
						// Populate Items with validation errors
						Items = [.. errors.Select(e => new ItemDto { Data = e })]
					}
				};

				return Task.FromResult<ApiCollectionDto?>(apiCollection);
			}

			return Task.FromResult<ApiCollectionDto?>(null);
		}
		catch (JsonException ex)
		{
			var jsonError = new ApiCollectionDto()
			{
				Collection = new CollectionDto
				{
					Error = new ErrorDto()
					{
						Code = "JSON-001",
						Title = "JSON Parse Error",
						Message = ex.Message
					},
					Items = []
				}
			};

			return Task.FromResult<ApiCollectionDto?>(jsonError);
		}
	}

	private (string settings, string version) GetSettingsAndVersion(
		IOptionsSnapshot<VersionSettingsModel> versionModel,
		IWebHostEnvironment webHostEnvironment)
	{
		// The file name comes from SettingFileName.Value and is resolved against the host's
		// content root, not the working directory.
		var settingsFilePath = Path.Combine(webHostEnvironment.ContentRootPath, SettingFileName.Value);

		var settings = System.IO.File.ReadAllText(settingsFilePath);

		// IOptionsSnapshot supplies the version as bound for the current request scope.
		var version = GetVersion(versionModel.Value);

		return (settings, version);
	}

	private string GetVersion(VersionSettingsModel versionModel)
	{
		return versionModel.Version;
	}

	/// <summary>
	/// Shared by Get and SaveConfiguration. It sorts, stores the Settings part on the shared
	/// service before GetSchema is called, and puts the whole SettingsRoot into the response as an
	/// indented JSON string.
	/// </summary>
	private ApiCollectionDto GetApiCollection(SettingsRoot agentSettings, string version)
	{
		SortSettingsLists(agentSettings);

		_remoteConfigJsonService.AgentSettingsModel = agentSettings?.Settings;

		return new ApiCollectionDto()
		{
			Collection = new CollectionDto
			{
				Version = version,
				Items =
				[
					new () { Data = new RemoteConfigurationDto() 
					{
						Settings = JsonSerializer.Serialize(agentSettings, _jsonSerializerOptions),
						Schema = _remoteConfigJsonService.GetSchema()}
				}]
			}
		};
	}

	/// <summary>
	/// Sorts the monitoring lists in place, so the caller's object is changed. A null root,
	/// Settings or Monitoring returns at once, and lists that are null or hold fewer than two
	/// entries are left as they are.
	/// </summary>
	private static void SortSettingsLists(SettingsRoot settingsRoot)
	{
		if (settingsRoot?.Settings?.Monitoring == null)
		{
			return;
		}

		var monitoring = settingsRoot.Settings.Monitoring;

		// Sort Applications by ApplicationId
		if (monitoring.Applications is { Count: > 1 })
		{
			// Example: ApplicationIds 3, 1, 2 become 1, 2, 3. List.Sort is not stable, so entries
			// with equal keys may end up in any order.
			monitoring.Applications.Sort((a, b) =>
				a.ApplicationId.CompareTo(b.ApplicationId));
		}

		// Sort Categories by CategoryId
		if (monitoring.Categories is { Count: > 1 })
		{
			monitoring.Categories.Sort((a, b) =>
				a.CategoryId.CompareTo(b.CategoryId));
		}

		// Sort SMB Folders by Name
		if (monitoring.Folders is { Count: > 1 })
		{
			// Names compare case-insensitively with the invariant culture, so "alpha" sorts before
			// "Beta", where an ordinal comparison would put "Beta" first.
			monitoring.Folders.Sort((a, b) =>
				string.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase));

			// Sort Exclude Child Folders
			foreach (var folder in monitoring.Folders)
			{
				if (folder.ExcludeChildFolders is { Count: > 1 })
				{
					// Child folder exclusions within each folder are ordered by name with the same
					// case-insensitive rule.
					folder.ExcludeChildFolders.Sort((a, b) =>
						string.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase));
				}

				if (folder.ExcludeChildFoldersByRegEx is { Count: > 1 })
				{
					// Regular expressions are ordered by their text, not by what they match;
					// "^a.*" and "^A.*" compare as equal.
					folder.ExcludeChildFoldersByRegEx.Sort((a, b) =>
						string.Compare(a.Expression, b.Expression, StringComparison.InvariantCultureIgnoreCase));
				}

				if (folder.IncludeChildFoldersByRegEx is { Count: > 1 })
				{
					folder.IncludeChildFoldersByRegEx.Sort((a, b) =>
						string.Compare(a.Expression, b.Expression, StringComparison.InvariantCultureIgnoreCase));
				}
			}
		}

		// Sort FTP Locations by Name
		if (monitoring.FtpLocations is { Count: > 1 })
		{
			// FTP locations and their three child lists follow the same rules as the folders
			// above.
			monitoring.FtpLocations.Sort((a, b) =>
				string.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase));

			// Sort Exclude Child Folders
			foreach (var location in monitoring.FtpLocations)
			{
				if (location.ExcludeChildFolders is { Count: > 1 })
				{
					location.ExcludeChildFolders.Sort((a, b) =>
						string.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase));
				}

				if (location.ExcludeChildFoldersByRegEx is { Count: > 1 })
				{
					location.ExcludeChildFoldersByRegEx.Sort((a, b) =>
						string.Compare(a.Expression, b.Expression, StringComparison.InvariantCultureIgnoreCase));
				}

				if (location.IncludeChildFoldersByRegEx is { Count: > 1 })
				{
					location.IncludeChildFoldersByRegEx.Sort((a, b) =>
						string.Compare(a.Expression, b.Expression, StringComparison.InvariantCultureIgnoreCase));
				}
			}
		}

		// Sort SSH Locations by Name
		if (monitoring.SshLocations is { Count: > 1 })
		{
			// SSH locations and their child lists are sorted with the same rules.
			monitoring.SshLocations.Sort((a, b) =>
				string.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase));

			// Sort Exclude Child Folders
			foreach (var location in monitoring.SshLocations)
			{
				if (location.ExcludeChildFolders is { Count: > 1 })
				{
					location.ExcludeChildFolders.Sort((a, b) =>
						string.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase));
				}

				if (location.ExcludeChildFoldersByRegEx is { Count: > 1 })
				{
					location.ExcludeChildFoldersByRegEx.Sort((a, b) =>
						string.Compare(a.Expression, b.Expression, StringComparison.InvariantCultureIgnoreCase));
				}

				if (location.IncludeChildFoldersByRegEx is { Count: > 1 })
				{
					location.IncludeChildFoldersByRegEx.Sort((a, b) =>
						string.Compare(a.Expression, b.Expression, StringComparison.InvariantCultureIgnoreCase));
				}
			}
		}

		// Sort NFS Locations by Name
		if (monitoring.NfsLocations is { Count: > 1 })
		{
			// NFS locations and their child lists are sorted with the same rules.
			monitoring.NfsLocations.Sort((a, b) =>
				string.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase));

			// Sort Exclude Child Folders
			foreach (var location in monitoring.NfsLocations)
			{
				if (location.ExcludeChildFolders is { Count: > 1 })
				{
					location.ExcludeChildFolders.Sort((a, b) =>
						string.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase));
				}

				if (location.ExcludeChildFoldersByRegEx is { Count: > 1 })
				{
					location.ExcludeChildFoldersByRegEx.Sort((a, b) =>
						string.Compare(a.Expression, b.Expression, StringComparison.InvariantCultureIgnoreCase));
				}

				if (location.IncludeChildFoldersByRegEx is { Count: > 1 })
				{
					location.IncludeChildFoldersByRegEx.Sort((a, b) =>
						string.Compare(a.Expression, b.Expression, StringComparison.InvariantCultureIgnoreCase));
				}
			}
		}
	}
}
