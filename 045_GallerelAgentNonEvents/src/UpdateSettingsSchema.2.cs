using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Agent.NonEvents.Services;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SettingsProtection;

using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Gallerel.Agent.NonEvents;

public static class UpdateSettingsSchema
{
	/// <summary>
	/// The legacy settings file, a plain JSON file in the agent's installation directory.
	/// </summary>
	/// <remarks>
	/// It is imported on start when the settings carry a version accepted for migration; see
	/// <see cref="SettingsSchemaConversionExtensions.ConvertToNewSchema" /> for what carries over.
	/// </remarks>
	private const string LegacySettingsFileName = "Settings.json";

	/// <summary>
	/// The name the legacy settings are copied to while they are being imported.
	/// </summary>
	/// <remarks>
	/// The file is copied aside instead of deleted, so the import always has its source. The copy is
	/// removed only once the import has succeeded and the legacy file has been retired.
	/// </remarks>
	private const string LegacyWorkingCopyFileName = "Settings.json.migrating";

	/// <summary>
	/// The name the legacy settings file is left under once it has been imported and retired.
	/// </summary>
	/// <remarks>
	/// Renamed rather than deleted, so the migrated configuration can be verified against it. It still
	/// holds the legacy values and is for the operator to remove once it is no longer needed.
	/// </remarks>
	private const string LegacyBackupFileName = "Settings.json.backup";

	public static string? DecryptOldString(this string encryptedString)
	{
		// Null, empty and whitespace values come back unchanged, so empty settings stay empty.
		if (string.IsNullOrWhiteSpace(encryptedString))
		{
			return encryptedString;
		}

		if (!OperatingSystem.IsWindows())
		{
			// DPAPI is only available on Windows. A value that looks protected cannot be
			// recovered here; anything else is passed through as it is.
			if (!LooksLikeProtectedValue(encryptedString))
			{
				return encryptedString;
			}

			// A null result means the value could not be recovered. Callers have to tell it apart
			// from a plain value, which is returned as it is.
			return null;
		}

		try
		{
			byte[] optionalEntropy = Encoding.UTF8.GetBytes("<legacy-dpapi-entropy>");

			// Text that is not valid base64 throws FormatException here, which the general catch
			// below handles.
			byte[] cipherTextBytes = Convert.FromBase64String(encryptedString);
			// CurrentUser scope means only the same Windows account that protected the value can
			// unprotect it. Any other account ends in the CryptographicException branch.
			byte[] plainTextBytes = ProtectedData.Unprotect(cipherTextBytes, optionalEntropy, DataProtectionScope.CurrentUser);

			return Encoding.UTF8.GetString(plainTextBytes);
		}
		catch (CryptographicException)
		{
			// DPAPI refused the bytes: they were protected on another machine, under another
			// account, or not protected at all. The value is no longer recoverable here.
			return null;
		}
		catch (Exception)
		{
			// Anything else — bytes that are not even valid base64 — is treated as not encrypted unless it looks protected.
			return LooksLikeProtectedValue(encryptedString) ? null : encryptedString;
		}
	}

	/// <summary>
	/// Minimum length that distinguishes a genuine DPAPI ciphertext from a plain configuration value.
	/// </summary>
	/// <remarks>
	/// 100 characters is well below any realistic DPAPI ciphertext yet above the lengths of ordinary
	/// connection strings, URLs and identifiers.
	/// </remarks>
	private const int MinimumProtectedValueLength = 100;

	/// <summary>
	/// Determines whether <paramref name="value" /> is most likely a DPAPI ciphertext rather than a plain configuration value.
	/// </summary>
	/// <param name="value">The value to test.</param>
	/// <returns>
	/// <c>true</c> when the value is long and fully composed of Base64 characters – the shape of a DPAPI ciphertext;
	/// otherwise <c>false</c>.
	/// </returns>
	private static bool LooksLikeProtectedValue(string value)
	{
		// For example, a 120-character run of letters, digits, '+', '/' and '=' counts as
		// protected. A 99-character one does not, and neither does any value of any length that
		// holds ';', ':' or a space, such as a connection string or URL.
		return value.Length >= MinimumProtectedValueLength && value.All(character => char.IsAsciiLetterOrDigit(character) || character is '+' or '/' or '=');
	}

	public static async Task UpdateToSettingsSchemaVersionAsync(this WebApplication app)
	{
		ILogger<Program>? logger = app.Services.GetService<ILogger<Program>>();

		// Get the settings file.
		AppSettingsDocument document = await GetAppSettings(app);
		var (settingsRoot, appSettingsJson) = document;

		// Normalization runs before any migration so every later step can use Settings,
		// Monitoring, AgentPerformance and both view lists without null checks.
		bool updatedSettings = NormalizeSettingsRoot(settingsRoot);

		// Versions migrates before any other settings updates.
		MigrationResult migrationResult = await MigrateFrom300To301Async(app, settingsRoot, logger);

		updatedSettings |= migrationResult.UpdatedSettings;
		updatedSettings |= MigrateFrom301To900(settingsRoot, logger);
		// The import flag is passed on because an import in this run has already filled
		// MessageTypes and the performance settings, and the carry-over must not add to them
		// again.
		updatedSettings |= MigrateFrom900To901(settingsRoot, appSettingsJson, migrationResult.LegacyMigrationSucceeded, logger);
		updatedSettings |= MigrateFrom901To902(settingsRoot, appSettingsJson, migrationResult.LegacyMigrationSucceeded, logger);

		// These repairs do not depend on the schema version and run on every start, also on files
		// that are already at 9.0.2.
		updatedSettings |= ChangeTheDiagnosticsFilePath(settingsRoot, app, logger);
		updatedSettings |= EnsureMinimumIntervals(settingsRoot.Settings.Monitoring, logger);
		updatedSettings |= EnsureDistinctConfigurationIds(settingsRoot, logger);

		// This check comes after the whole chain, so it only reports versions the chain could not
		// move, such as the empty string set for a missing version.
		if (settingsRoot.Version != "9.0.2")
		{
			// The chain only understands its own versions.
			Log(
				$"Settings migration: the settings file reports schema version '{settingsRoot.Version}', which no " +
				"migration step matched. The chain runs 3.0.0 -> 3.0.1 -> 9.0.0 -> 9.0.1 -> 9.0.2 and matches each version exactly, so the file " +
				"was left on the version it carries.",
				logger);
		}

		// Settings needing to be saved.
		if (updatedSettings)
		{
			// The save happens before the legacy file is retired. If the save throws,
			// Settings.json and its working copy stay in place and the import can be repeated.
			await SaveAppSettings(app, settingsRoot);
		}

		// Retire 'Settings.json' only when its contents were brought forward in this same run.
		if (migrationResult.LegacyMigrationSucceeded)
		{
			// The file is retired only after a save in the same run. A run that imports but then
			// fails leaves the working copy behind for the reconcile branch to handle later.
			RetireLegacySettingsFile(app.Environment.ContentRootPath, logger);
		}
		else
		{
			// This branch also runs on ordinary starts. It returns at once unless a working copy
			// is still on disk.
			ReconcileLegacySettingsFiles(settingsRoot, app.Environment.ContentRootPath, logger);
		}
	}

	/// <summary>
	/// The shape of an <c>appsettings.json</c> file on entry to the migration chain, as loaded.
	/// </summary>
	/// <param name="SettingsRoot">The settings file already bound to <see cref="SettingsRoot" />.</param>
	/// <param name="Json">The settings file text as read, for bring-forwards the bound model cannot represent — such as the removed <c>MessageType</c> element.</param>
	private readonly record struct AppSettingsDocument(SettingsRoot SettingsRoot, string Json);

	/// <summary>
	/// Loads the <c>appsettings.json</c> file the agent reads.
	/// </summary>
	/// <param name="app">The running <see cref="WebApplication" />, used for the content root.</param>
	/// <returns>The bound settings together with the file text they were bound from.</returns>
	/// <exception cref="FileNotFoundException">The settings file does not exist.</exception>
	/// <exception cref="InvalidOperationException">The settings file could not be deserialized.</exception>
	private static async Task<AppSettingsDocument> GetAppSettings(WebApplication app)
	{
		string filePath = Path.Combine(app.Environment.ContentRootPath, SettingFileName.Value);

		if (!File.Exists(filePath))
		{
			throw new FileNotFoundException($"The settings file '{SettingFileName.Value}' does not exist at path: {filePath}");
		}

		string appSettingsJson = await File.ReadAllTextAsync(filePath);
		// The serializer returns null when the file holds the JSON literal null. Malformed JSON
		// throws JsonException instead of reaching the check below.
		SettingsRoot? rootAppSettings = JsonSerializer.Deserialize<SettingsRoot>(appSettingsJson);

		if (rootAppSettings == null)
		{
			throw new InvalidOperationException($"Deserialization of settings file '{filePath}' returned null.");
		}

		return new AppSettingsDocument(rootAppSettings, appSettingsJson);
	}

	/// <summary>
	/// Brings a root that deserialized cleanly but is missing settings structure up to the shape the rest of the agent assumes.
	/// </summary>
	/// <remarks>
	/// <c>Monitoring</c>, <c>AgentPerformance</c>, <c>Version</c> and the view lists may be missing from
	/// the file; anything left null here would fail a few calls away.
	/// </remarks>
	/// <param name="settingsRoot">The bound settings to bring to shape.</param>
	/// <returns><c>true</c> when any structure was missing and had to be created.</returns>
	private static bool NormalizeSettingsRoot(SettingsRoot settingsRoot)
	{
		bool updated = false;

		if (settingsRoot.Settings == null)
		{
			settingsRoot.Settings = new Settings.AgentSettingsModel();
			updated = true;
		}

		if (settingsRoot.Settings.Monitoring == null)
		{
			settingsRoot.Settings.Monitoring = new Settings.Monitoring();
			updated = true;
		}

		if (settingsRoot.Settings.Monitoring.AgentPerformance == null)
		{
			settingsRoot.Settings.Monitoring.AgentPerformance = new Settings.AgentPerformance();
			updated = true;
		}

		if (settingsRoot.Settings.Monitoring.NonEventViews == null)
		{
			settingsRoot.Settings.Monitoring.NonEventViews = [];
			updated = true;
		}

		if (settingsRoot.Settings.Monitoring.AckNackViews == null)
		{
			settingsRoot.Settings.Monitoring.AckNackViews = [];
			updated = true;
		}

		if (settingsRoot.Version == null)
		{
			// An empty version never equals any step's version, so the chain leaves it unchanged
			// and the closing check reports it.
			settingsRoot.Version = string.Empty;
			updated = true;
		}

		updated |= settingsRoot.EnsureSerilogOverrideSection();

		return updated;
	}

	/// <summary>
	/// Sets the log level, the log enrichment and the log file to their defaults whenever any of them is missing.
	/// </summary>
	/// <remarks>
	/// Each of the three settings is checked on its own. The File sink's path is always pointed at the
	/// diagnostics file beneath the content root.
	/// </remarks>
	/// <param name="settingsRoot">The bound settings to repair.</param>
	/// <param name="app">The running <see cref="WebApplication" />, used for the content root.</param>
	/// <param name="logger">The logger to record repairs with.</param>
	/// <returns><c>true</c> when any setting was missing and had to be repaired.</returns>
	/// <exception cref="NullReferenceException">The settings file has no Serilog section at all.</exception>
	private static bool ChangeTheDiagnosticsFilePath(SettingsRoot settingsRoot, WebApplication app, ILogger logger)
	{
		// The Serilog section is dereferenced without a check, so a file without one stops the
		// migration here.
		var logLevel = settingsRoot.Serilog.LogLevel;
		bool updated = false;

		if (string.IsNullOrWhiteSpace(logLevel.MinimumLevel.Default))
		{
			logLevel.MinimumLevel.Default = "Error";
			updated = true;
			Log("Settings migration: the Serilog minimum level had no default. Setting 'Error'.", logger);
		}

		if (logLevel.Enrich == null)
		{
			logLevel.Enrich = ["FromLogContext", "WithThreadId"];
			updated = true;
			Log("Settings migration: the Serilog Enrich list was missing. Adding the defaults.", logger);
		}

		string diagnosticsFilePath = Path.Combine(app.Environment.ContentRootPath, "DiagnosticsFiles", "diagnostic.log.json");

		if (logLevel.WriteTo == null)
		{
			// The default sinks already hold the diagnostics path, so the File-sink check below is
			// skipped and the method reports a change.
			logLevel.WriteTo = DefaultSinks(diagnosticsFilePath);
			Log("Settings migration: the Serilog sink list was missing. Adding the default File and Console sinks.", logger);

			return true;
		}

		// Only the first sink named "File" is examined. The name match is case-sensitive.
		var fileWriteTo = logLevel.WriteTo.FirstOrDefault(t => t.Name == "File");

		if (fileWriteTo == null)
		{
			return updated;
		}

		// Args can be null in the file. An empty dictionary is set so the path can be written
		// below.
		fileWriteTo.Args ??= [];

		// When the path already matches, the sink is left alone and only the earlier repairs
		// decide the result.
		if (fileWriteTo.Args.TryGetValue("path", out string? currentPath) && currentPath == diagnosticsFilePath)
		{
			return updated;
		}

		if (string.IsNullOrWhiteSpace(currentPath))
		{
			Log("Settings migration: the Serilog File sink had no 'path'. Adding the default.", logger);
		}

		// Any other path, including a custom one, is replaced with the diagnostics path. This
		// counts as a change and triggers a save.
		fileWriteTo.Args["path"] = diagnosticsFilePath;

		return true;
	}

	/// <summary>
	/// The Serilog sinks an <c>appsettings.json</c> ships with — the rolling diagnostics file and the console.
	/// </summary>
	private static List<WriteTo> DefaultSinks(string diagnosticsFilePath) =>
	[
		new WriteTo
		{
			Name = "File",
			Args = new Dictionary<string, string> {
				{ "fileSizeLimitBytes", "52428800" },
				{ "formatter", "Serilog.Formatting.Json.JsonFormatter, Serilog" },
				{ "path", diagnosticsFilePath },
				{ "retainedFileCountLimit", "5" },
				{ "rollOnFileSizeLimit", "True" },
			},
		},
		new WriteTo
		{
			Name = "Console",
			Args = new Dictionary<string, string> {
				{ "outputTemplate", "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}" },
				{ "theme", "Serilog.Sinks.SystemConsole.Themes.AnsiConsoleTheme::Code, Serilog.Sinks.Console" },
			},
		},
	];

	/// <summary>
	/// Holds the global monitoring interval and every view interval on the same floor.
	/// </summary>
	/// <param name="monitoring">The monitoring settings to repair.</param>
	/// <param name="logger">The logger to record repairs with.</param>
	/// <returns><c>true</c> when any interval had to be changed.</returns>
	private static bool EnsureMinimumIntervals(Settings.Monitoring monitoring, ILogger logger)
	{
		// The floor is 60 seconds. For example, a global interval of 30 is raised to 60, a view
		// interval of 45 is then raised to 60, and a view interval of 0 is cleared.
		int floor = 60;
		bool updated = false;

		if (monitoring.IntervalInSeconds < floor)
		{
			Log($"Settings migration: global monitoring interval {monitoring.IntervalInSeconds}s is below the {floor}s minimum. Raising it to {floor}s.", logger);
			monitoring.IntervalInSeconds = floor;
			updated = true;
		}

		// Views are held to the global interval after it has been raised, not to the fixed floor.
		// With a global 300 and a view at 120, the view becomes 300.
		int effectiveFloor = monitoring.IntervalInSeconds;

		// Cast lets both view lists, of different element types, be walked through their shared
		// BaseView members in one loop.
		foreach (var view in monitoring.NonEventViews.Cast<BaseView>().Concat(monitoring.AckNackViews))
		{
			switch (view.IntervalInSeconds)
			{
				case null:
					// Unset views inherit the global interval; nothing to repair.
					break;
				case <= 0:
					// A non-positive interval is cleared so the view inherits the global interval.
					view.IntervalInSeconds = null;
					updated = true;
					break;
				// The value is int? here. The null case has already been handled, so .Value is
				// always set on this path.
				case var interval when interval.Value < effectiveFloor:
					Log($"Settings migration: view '{view.Name}' polls every {interval}s, below the effective minimum of {effectiveFloor}s. Raising it to {effectiveFloor}s.", logger);
					view.IntervalInSeconds = effectiveFloor;
					updated = true;
					break;
			}
		}

		return updated;
	}

	/// <summary>
	/// The outcome of the legacy import step.
	/// </summary>
	/// <param name="UpdatedSettings"><c>true</c> when something changed and the settings must be rewritten.</param>
	/// <param name="LegacyMigrationSucceeded"><c>true</c> exactly when this run consumed the legacy settings, leaving the file free to be retired.</param>
	private readonly record struct MigrationResult(bool UpdatedSettings, bool LegacyMigrationSucceeded)
	{
		/// <summary>
		/// A migration with nothing to say — no save owed, nothing imported.
		/// </summary>
		public static MigrationResult NoChanges => new(false, false);
	}

	/// <summary>
	/// Imports the legacy <c>Settings.json</c> when <see cref="SettingsRoot.Version" /> is accepted for migration.
	/// </summary>
	/// <remarks>
	/// Without a legacy file the version is raised to <c>3.0.1</c> so the rest of the chain carries on.
	/// Otherwise the file is copied aside, read and converted into the bound settings; once the settings
	/// are saved under a later version the import does not run again.
	/// </remarks>
	/// <param name="app">The running <see cref="WebApplication" />, used for the content root.</param>
	/// <param name="settingsRoot">The bound settings that are about to be saved.</param>
	/// <param name="logger">The logger to record the import with.</param>
	private static async Task<MigrationResult> MigrateFrom300To301Async(WebApplication app, SettingsRoot settingsRoot, ILogger? logger)
	{
		// Versions not accepted for migration skip the import entirely and leave the version for
		// the later steps to match.
		if (!SettingsSchemaConversionVersions.IsAcceptedMigrationVersion(settingsRoot.Version))
		{
			return MigrationResult.NoChanges;
		}

		string legacySettingsFilePath = Path.Combine(app.Environment.ContentRootPath, LegacySettingsFileName);

		if (!File.Exists(legacySettingsFilePath))
		{
			// Nothing to import: move on to the next version.
			settingsRoot.Version = "3.0.1";
			return new MigrationResult(UpdatedSettings: true, LegacyMigrationSucceeded: false);
		}

		// The copy is taken before the read, so the source stays on disk even if reading or
		// converting throws.
		TakeLegacySettingsWorkingCopy(legacySettingsFilePath, logger);

		Log($"Settings migration: importing legacy '{LegacySettingsFileName}'.", logger);

		string originalAppSettingsJson = await File.ReadAllTextAsync(legacySettingsFilePath);
		var appSettings = Settings.LegacySettings.LegacySettingsJson.Deserialize(originalAppSettingsJson);
		// The conversion writes straight into settingsRoot, so the view counts logged below are
		// the counts after conversion.
		appSettings.ConvertToNewSchema(settingsRoot, logger);

		Log($"Settings migration: imported {settingsRoot.Settings.Monitoring.NonEventViews.Count} Non-Event view(s) " +
			$"and {settingsRoot.Settings.Monitoring.AckNackViews.Count} ACK/NAK view(s) from schema {appSettings.Version}.", logger);

		return new MigrationResult(UpdatedSettings: true, LegacyMigrationSucceeded: true);
	}

	/// <summary>
	/// Raises the schema version from <c>3.0.1</c> to <c>9.0.0</c>.
	/// </summary>
	private static bool MigrateFrom301To900(SettingsRoot settingsRoot, ILogger? logger)
	{
		if (settingsRoot.Version != "3.0.1")
		{
			return false;
		}

		settingsRoot.Version = "9.0.0";
		Log("Settings migration: schema version raised from 3.0.1 to 9.0.0.", logger);

		return true;
	}

	/// <summary>
	/// Raises the schema version from <c>9.0.0</c> to <c>9.0.1</c> once the settings carry over any ACK/NAK
	/// <c>MessageType</c> they still hold.
	/// </summary>
	/// <remarks>
	/// The carry-over is skipped when the settings were just imported from <c>Settings.json</c> in this
	/// run, since the legacy conversion has already filled <c>MessageTypes</c>.
	/// </remarks>
	/// <param name="settingsRoot">The bound settings.</param>
	/// <param name="appSettingsJson">The settings file text, read while it was still on disk.</param>
	/// <param name="legacyMigrationSucceeded"><c>true</c> when this run imported the legacy settings.</param>
	/// <param name="logger">The logger to record the carry-over with.</param>
	private static bool MigrateFrom900To901(SettingsRoot settingsRoot, string appSettingsJson, bool legacyMigrationSucceeded, ILogger? logger)
	{
		if (settingsRoot.Version != "9.0.0")
		{
			return false;
		}

		if (!legacyMigrationSucceeded)
		{
			CarryMessageTypesIntoLists(settingsRoot, appSettingsJson, logger);
		}

		settingsRoot.Version = "9.0.1";
		Log("Settings migration: schema version raised from 9.0.0 to 9.0.1.", logger);

		return true;
	}

	/// <summary>
	/// Raises the schema version from <c>9.0.1</c> to <c>9.0.2</c> once the old single-query settings are carried into
	/// the agent's performance settings.
	/// </summary>
	private static bool MigrateFrom901To902(SettingsRoot settingsRoot, string appSettingsJson, bool legacyMigrationSucceeded, ILogger? logger)
	{
		if (settingsRoot.Version != "9.0.1")
		{
			return false;
		}

		if (!legacyMigrationSucceeded)
		{
			CarryLongRunningQuerySettings(settingsRoot.Settings.Monitoring.AgentPerformance, appSettingsJson, logger);
		}

		settingsRoot.Version = "9.0.2";
		Log("Settings migration: schema version raised from 9.0.1 to 9.0.2.", logger);

		return true;
	}

	/// <summary>
	/// Copies the pre-9.x query timing settings to the agent-performance setting names.
	/// </summary>
	/// <remarks>
	/// Runs only while the settings move from <c>9.0.1</c> to <c>9.0.2</c>. When the old names are
	/// absent the model defaults stay; a value of the wrong kind is logged and left out.
	/// </remarks>
	private static void CarryLongRunningQuerySettings(Settings.AgentPerformance agentPerformance, string appSettingsJson, ILogger? logger)
	{
		using JsonDocument document = JsonDocument.Parse(appSettingsJson);

		// A root that is not an object, or has no Settings, leaves the model defaults in place.
		if (!TryGetChild(document.RootElement, "Settings", out var settings))
		{
			return;
		}

		if (TryGetChild(settings, "LongRunningQueryWarningEnabled", out var enabled))
		{
			switch (enabled.ValueKind)
			{
				// Only JSON true or false is taken. A quoted "true" counts as the wrong kind and
				// is logged.
				case JsonValueKind.True or JsonValueKind.False:
					agentPerformance.LongRunningQueryWarningEnabled = enabled.GetBoolean();
					break;

				default:
					Log($"Settings migration: 'Settings.{nameof(Settings.AgentPerformance.LongRunningQueryWarningEnabled)}' holds a value of kind {enabled.ValueKind} " +
						"rather than a boolean, so it was not carried to 'Settings.Monitoring.AgentPerformance'.", logger);
					break;
			}
		}

		if (TryGetChild(settings, "LongRunningQueryDurationWarning", out var duration))
		{
			// TryGetInt32 rejects fractions and numbers outside the int range, so 30.5 or
			// 3000000000 are logged and left out.
			if (duration.ValueKind == JsonValueKind.Number && duration.TryGetInt32(out int durationInSeconds))
			{
				agentPerformance.LongRunningQueryDurationWarning = durationInSeconds;
			}
			else
			{
				Log($"Settings migration: 'Settings.{nameof(Settings.AgentPerformance.LongRunningQueryDurationWarning)}' holds a value that is not a whole number, " +
					"so it was not carried to 'Settings.Monitoring.AgentPerformance'.", logger);
			}
		}
	}

	/// <summary>
	/// Copies the ACK/NAK <c>MessageType</c> the settings file holds — a <c>string?</c> on the deserialized ACK/NAK
	/// view — into the new <c>MessageTypes</c> list.
	/// </summary>
	/// <remarks>
	/// Only steps whose <c>MessageTypes</c> list is still empty are filled. The views and steps in the
	/// file must line up with those bound; otherwise nothing is carried for them.
	/// </remarks>
	private static void CarryMessageTypesIntoLists(SettingsRoot settingsRoot, string appSettingsJson, ILogger? logger)
	{
		var ackNackViews = settingsRoot.Settings.Monitoring.AckNackViews;

		using JsonDocument document = JsonDocument.Parse(appSettingsJson);

		// The ACK/NAK views as written in the file, to line up with those bound.
		if (!TryGetChild(document.RootElement, "Settings", out var settings) ||
			!TryGetChild(settings, "Monitoring", out var monitoring) ||
			!TryGetChild(monitoring, "AckNackViews", out var legacyMatchingEvents) ||
			legacyMatchingEvents.ValueKind != JsonValueKind.Array)
		{
			return;
		}

		// Views are paired with the bound list by position alone. A difference in count would pair
		// the wrong views, so nothing is carried for any view.
		if (legacyMatchingEvents.GetArrayLength() != ackNackViews.Count)
		{
			Log($"Settings migration: the settings file holds {legacyMatchingEvents.GetArrayLength()} ACK/NAK view(s) but {ackNackViews.Count} were bound, " +
				"so no 'MessageType' could be carried into the new 'MessageTypes' list.", logger);
			return;
		}

		int carried = 0;
		// Both indexes start at -1 because they are raised at the top of each pass, which makes
		// the first item index 0.
		int viewIndex = -1;

		foreach (var legacyView in legacyMatchingEvents.EnumerateArray())
		{
			viewIndex++;

			var ackNackView = ackNackViews[viewIndex];
			var matchingEvents = ackNackView.MatchingEvents;

			if (matchingEvents == null ||
				!TryGetChild(legacyView, "MatchingEvents", out var legacyMatchingEventView) ||
				legacyMatchingEventView.ValueKind != JsonValueKind.Array ||
				legacyMatchingEventView.GetArrayLength() != matchingEvents.Count)
			{
				Log($"Settings migration: ACK/NAK view '{ackNackView.Name}' (#{viewIndex}) has no 'MatchingEvents' array " +
					$"lining up with the {matchingEvents?.Count ?? 0} chain step(s) bound from it, so no 'MessageType' " +
					"could be carried into the new 'MessageTypes' list.", logger);
				continue;
			}

			int stepIndex = -1;

			foreach (var legacyExpectedEvent in legacyMatchingEventView.EnumerateArray())
			{
				stepIndex++;

				var expectedEvent = matchingEvents[stepIndex];

				// A step that already has message types keeps them. A missing or null MessageType
				// is skipped without a log entry.
				if (expectedEvent.MessageTypes.Count > 0 ||
					!legacyExpectedEvent.TryGetProperty("MessageType", out var legacyMessageType) ||
					legacyMessageType.ValueKind == JsonValueKind.Null)
				{
					continue;
				}

				if (legacyMessageType.ValueKind != JsonValueKind.String)
				{
					Log($"Settings migration: ACK/NAK view '{ackNackView.Name}' (#{viewIndex}) step #{stepIndex} holds a " +
						$"'MessageType' of kind {legacyMessageType.ValueKind} rather than a string, so it could not be " +
						"carried into the new 'MessageTypes' list.", logger);
					continue;
				}

				expectedEvent.MessageTypes.Add(new ExpectedMessageType
				{
					Name = legacyMessageType.GetString(),
				});

				carried++;
			}
		}

		if (carried > 0)
		{
			Log($"Settings migration: carried {carried} ACK/NAK 'Message Type' value(s) into the new 'Message Types' list.", logger);
		}
	}

	/// <summary>
	/// Gets a child property of a JSON object with ordinal casing.
	/// </summary>
	/// <param name="element">The element to search; non-objects never match.</param>
	/// <param name="propertyName">The property to look for.</param>
	/// <param name="value">The property value when found.</param>
	/// <returns><c>true</c> when an object holds the property.</returns>
	private static bool TryGetChild(JsonElement element, string propertyName, out JsonElement value)
	{
		// TryGetProperty throws on anything that is not an object, so the kind is checked first.
		// The name match is ordinal and case-sensitive.
		if (element.ValueKind == JsonValueKind.Object && element.TryGetProperty(propertyName, out value))
		{
			return true;
		}

		value = default;
		return false;
	}

	/// <summary>
	/// Ensures every view/chain <c>ConfigurationId</c> is populated and unique, replacing any duplicate
	/// rather than deleting it.
	/// </summary>
	/// <remarks>
	/// The work is done by <see cref="SettingsValidationService.FixDuplicateConfigurationIds" />.
	/// </remarks>
	/// <param name="settingsRoot">The bound settings file.</param>
	/// <param name="logger">The logger to record the fix with.</param>
	/// <returns><c>true</c> when any id had to be replaced.</returns>
	private static bool EnsureDistinctConfigurationIds(SettingsRoot settingsRoot, ILogger logger)
	{
		bool replaced = new SettingsValidationService().FixDuplicateConfigurationIds(settingsRoot);

		if (replaced)
		{
			Log("Settings migration: duplicate configuration ids replaced so every view and interval is distinct.", logger);
		}

		return replaced;
	}

	/// <summary>
	/// Saves the updated settings file to disk.
	/// </summary>
	/// <param name="app">The <see cref="WebApplication" /> containing the settings file.</param>
	/// <param name="settingsRoot">The <see cref="SettingsRoot" /> instance containing the updated settings.</param>
	/// <returns>A <see cref="Task" /> representing the save asynchronous operation.</returns>
	private static async Task SaveAppSettings(WebApplication app, SettingsRoot settingsRoot)
	{
		var logger = app.Services.GetRequiredService<ILogger<Program>>();
		logger.LogDebug("Saving updated settings file.");

		// Use the saving service from the application services so the
		// settings are stored in the same backend the agent reads
		// at runtime.
		// Create a DI scope so scoped services may resolve properly.
		var scopeFactory = app.Services.GetRequiredService<IServiceScopeFactory>();

		// The scope is disposed as soon as the save finishes, releasing any scoped services the
		// save service used.
		using (var scope = scopeFactory.CreateScope())
		{
			var settingsService = scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>();

			await settingsService.SaveAsync(settingsRoot);
		}

		Log("Settings schema updated and saved.", logger);

		// Ensure configuration provider reloads so the app picks the change
		// (WebApplicationBuilder.Configuration is an IConfigurationRoot implementation).
		if (app.Configuration is IConfigurationRoot configurationRoot)
		{
			logger.LogDebug("Reloading configuration to reflect the updated settings file.");
			// The reload makes the running configuration see the saved file without a restart.
			configurationRoot.Reload();
		}
	}

	/// <summary>
	/// Copies <c>Settings.json</c> aside so its contents can be carried over without the legacy file
	/// being the agent's only remaining JSON settings store.
	/// </summary>
	/// <remarks>
	/// The copy is written to <see cref="LegacyWorkingCopyFileName" /> beside the legacy file, replacing
	/// any earlier copy, and is removed once the import has succeeded and the legacy file is retired.
	/// </remarks>
	/// <param name="legacySettingsFilePath">The absolute path to <c>Settings.json</c>.</param>
	/// <param name="logger">The logger to record what was done to the file with.</param>
	public static void TakeLegacySettingsWorkingCopy(string legacySettingsFilePath, ILogger? logger = null)
	{
		if (!File.Exists(legacySettingsFilePath))
		{
			return;
		}

		// GetDirectoryName returns null for a root path. The empty fallback makes Combine produce
		// a bare file name relative to the current directory.
		string directory = Path.GetDirectoryName(legacySettingsFilePath) ?? string.Empty;

		// Overwrite is on, so a copy left by an earlier failed run is replaced with the current
		// contents.
		File.Copy(legacySettingsFilePath, Path.Combine(directory, LegacyWorkingCopyFileName), true);
		Log($"Settings migration: '{LegacySettingsFileName}' copied to '{LegacyWorkingCopyFileName}' before import.", logger);
	}

	/// <summary>
	/// Moves <c>Settings.json</c> out of the way once its contents have been imported and the new settings are in
	/// place.
	/// </summary>
	/// <remarks>
	/// It is moved rather than deleted, kept until the operator has verified the migrated configuration.
	/// The working copy is removed afterwards.
	/// </remarks>
	/// <param name="contentRootPath">The <see cref="IWebHostEnvironment.ContentRootPath" /> holding the settings files.</param>
	/// <param name="logger">The logger to record what was done to the file with.</param>
	public static void RetireLegacySettingsFile(string contentRootPath, ILogger? logger = null)
	{
		string legacySettingsFilePath = Path.Combine(contentRootPath, LegacySettingsFileName);

		if (!File.Exists(legacySettingsFilePath))
		{
			return;
		}

		// Overwrite is on, so a backup from an earlier import is replaced.
		File.Move(legacySettingsFilePath, Path.Combine(contentRootPath, LegacyBackupFileName), true);

		Log($"Settings migration: '{LegacySettingsFileName}' kept as '{LegacyBackupFileName}' after a successful import. It holds the legacy secrets as " +
			"the legacy agent wrote them — remove it once the migrated configuration has been verified.", logger);

		string workingCopyFilePath = Path.Combine(contentRootPath, LegacyWorkingCopyFileName);

		// The working copy is deleted only after the move has succeeded. If the move throws, both
		// files stay.
		if (File.Exists(workingCopyFilePath))
		{
			File.Delete(workingCopyFilePath);
		}
	}

	/// <summary>
	/// Accounts for a <c>Settings.json.migrating</c> a run left on disk because it did not end in a successful import.
	/// </summary>
	/// <param name="settingsRoot">The bound settings that are being saved — usually past the import by now.</param>
	/// <param name="contentRootPath">The <see cref="IWebHostEnvironment.ContentRootPath" /> holding the settings files.</param>
	/// <param name="logger">The logger to record what was found with.</param>
	/// <remarks>
	/// <para>
	/// A working copy is normally deleted when the legacy file is retired. When the settings are already
	/// past the legacy import and <c>Settings.json</c> is still there, the retirement is finished now.
	/// </para>
	/// <para>
	/// Otherwise the leftover copy is reported, since it is a verbatim copy of the legacy
	/// <c>Settings.json</c> and may hold unprotected secrets.
	/// </para>
	/// </remarks>
	private static void ReconcileLegacySettingsFiles(SettingsRoot settingsRoot, string contentRootPath, ILogger? logger)
	{
		string workingCopyFilePath = Path.Combine(contentRootPath, LegacyWorkingCopyFileName);

		if (!File.Exists(workingCopyFilePath))
		{
			return;
		}

		string legacySettingsFilePath = Path.Combine(contentRootPath, LegacySettingsFileName);
		// The file is treated as already imported only when the saved version is past the import.
		// Otherwise the copy is reported below and left in place.
		bool settingsAlreadyMigrated = SettingsSchemaConversionVersions.IsPastLegacyImport(settingsRoot.Version);

		if (settingsAlreadyMigrated && File.Exists(legacySettingsFilePath))
		{
			// An earlier run imported Settings.json and saved the settings but did not
			// retire the file. Finish the retirement rather than reporting a leftover.
			Log($"Settings migration: an earlier run imported '{LegacySettingsFileName}' but did not finish retiring it. Finishing now.", logger);
			RetireLegacySettingsFile(contentRootPath, logger);
			return;
		}

		Log($"Settings migration: '{LegacyWorkingCopyFileName}' is left over from an import that did not complete. It is a verbatim copy of the " +
			"legacy file and may hold unprotected secrets — remove it once it is no longer needed.", logger);
	}

	/// <summary>
	/// Writes to the console and, when a logger is available, to the logger.
	/// </summary>
	private static void Log(string message, ILogger? logger, Exception? exception = null)
	{
		// Every message always goes to the console, so it is still seen when no logger has been
		// resolved.
		Console.WriteLine(message);

		if (exception is not null)
		{
			Console.WriteLine(exception);

			if (logger is not null)
			{
				// Messages that come with an exception are logged as warnings. All others are
				// logged as information.
				logger.LogWarning(exception, "{Message}", message);
			}

			return;
		}

		if (logger is not null)
		{
			logger.LogInformation("{Message}", message);
		}
	}
}
