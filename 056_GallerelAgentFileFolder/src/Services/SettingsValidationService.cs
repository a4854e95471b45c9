/*
 * Checks the File Folder Agent's monitoring settings and returns every problem found as a list of
 * coded errors, and also offers two in-place repairs: new IDs for configurations whose ID is
 * missing or repeated, and generated display names for schedule intervals. Validate runs
 * per-section validators in a fixed order, and all of them append to one shared error list.
 * Applications and categories are checked first, then each protocol section (SMB, FTP, SSH, NFS),
 * then a pass across all protocols. Most checks use one of two shared helpers. HasDuplicates
 * compares case-sensitively and skips empty values. FindFirstDuplicateName ignores case and skips
 * blank values.
 */
using Gallerel.Agent.FileFolder.Abstractions;
using Gallerel.Agent.FileFolder.Settings;
using Gallerel.Agent.FileFolder.Settings.Configurations;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.SettingsProtection;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Gallerel.Agent.FileFolder.Services;

/// <summary>
/// Validates configuration for the File Folder Agent.
/// </summary>
public class SettingsValidationService : ISettingsValidationService
{
	/// <summary>
	/// Validates the provided settings and returns a list of errors (if any).
	/// </summary>
	/// <param name="settings"></param>
	/// <returns></returns>
	public List<ErrorDto> Validate(SettingsRoot settings)
	{
		// All validators write into this one list, so one call can report many problems at once.
		// Later checks still run after earlier ones have failed.
		var errors = new List<ErrorDto>();
		var monitoring = settings.Settings?.Monitoring;

		// Settings with no monitoring section produce an empty list, the same result as fully
		// valid settings.
		if (monitoring == null) return errors;

		ValidateApplications(monitoring.Applications, errors);
		ValidateCategories(monitoring.Categories, errors);
		// Only the SMB check receives the categories; the FTP, SSH and NFS checks verify
		// application references but not category references.
		ValidateSmbFolders(monitoring.Folders, monitoring.Applications, monitoring.Categories, monitoring.IntervalInSeconds, errors);
		ValidateFtpLocations(monitoring.FtpLocations, monitoring.Applications, monitoring.IntervalInSeconds, errors);
		ValidateSshLocations(monitoring.SshLocations, monitoring.Applications, monitoring.IntervalInSeconds, errors);
		ValidateNfsLocations(monitoring.NfsLocations, monitoring.Applications, monitoring.IntervalInSeconds, errors);
		// Runs last and reads the raw monitoring object, so it sees every protocol list regardless
		// of what the earlier checks reported.
		ValidateCrossConfigurationUniqueness(monitoring, errors);
		return errors;
	}

	/// <summary>
	/// Reports at most one APP-002 and one APP-003, however many duplicates exist, and does not say
	/// which entries collide.
	/// </summary>
	private static void ValidateApplications(List<ApplicationConfig>? apps, List<ErrorDto> errors)
	{
		// A null or empty list is accepted; it only matters when a location refers to an
		// application, which is checked per location.
		if (apps == null || apps.Count == 0) return;

		// HasDuplicates compares names case-sensitively, so "Finance" and "finance" are not
		// reported as duplicates here.
		if (HasDuplicates(apps, x => x.Name))
		{
			errors.Add(new()
			{
				Code = "APP-002",
				Title = "Duplicate error",
				Message = "Duplicate applications with the same name are not permitted. Please ensure that each application has a unique name"
			});
		}
		// IDs are turned into strings so the string-based helper can be reused; equal IDs always
		// give equal strings.
		if (HasDuplicates(apps, x => x.ApplicationId.ToString()))
		{
			errors.Add(new()
			{
				Code = "APP-003",
				Title = "Duplicate error",
				Message = "Duplicate application IDs are not permitted. Please ensure that each ID is unique"
			});
		}
	}

	/// <summary>
	/// Same pattern as ValidateApplications: at most one CAT-002 and one CAT-003 per call.
	/// </summary>
	private static void ValidateCategories(List<CategoryConfig>? cats, List<ErrorDto> errors)
	{
		if (cats == null || cats.Count == 0) return;

		if (HasDuplicates(cats, x => x.Name))
		{
			errors.Add(new()
			{
				Code = "CAT-002",
				Title = "Duplicate error",
				Message = "Duplicate categories with the same name are not permitted. Please ensure that each category has a unique name"
			});
		}
		if (HasDuplicates(cats, x => x.CategoryId.ToString()))
		{
			errors.Add(new()
			{
				Code = "CAT-003",
				Title = "Duplicate error",
				Message = "Duplicate category IDs are not permitted. Please ensure that each ID is unique"
			});
		}
	}

	/// <summary>
	/// Checks each SMB folder for valid references, timespans, filters, polling interval and
	/// schedules. A folder with several problems adds several errors.
	/// </summary>
	private static void ValidateSmbFolders(List<SmbFolderConfiguration>? folders, List<ApplicationConfig>? apps, List<CategoryConfig>? cats, int globalIntervalInSeconds, List<ErrorDto> errors)
	{
		if (folders == null) return;

		// Names are compared ignoring case, so "Share" and "SHARE" collide. Only the first
		// duplicate name found is reported, even when there are several.
		var duplicateName = FindFirstDuplicateName(folders, x => x.Name);
		if (duplicateName != null)
		{
			errors.Add(new()
			{
				Code = "SMB-DUP-NAME",
				Title = "Duplicate error",
				Message = $"Duplicate SMB folder name '{duplicateName}' found. Each SMB folder configuration must have a unique name"
			});
		}

		// An ApplicationId of 0 means no application is referenced, so the existence check is
		// skipped. Any other ID must match an entry, and a null application list makes every
		// non-zero ID fail.
		foreach (var folder in folders)
		{
			// SMB-001 - Validate that referenced application exists in this configuration (when provided).
			if (folder.ApplicationId != 0 && (apps == null || !apps.Any(a => a.ApplicationId == folder.ApplicationId)))
			{
				errors.Add(new()
				{
					Code = "SMB-001",
					Title = "Mismatch",
					Message = $"SMB Folder configuration '{folder.Name}' is configured to use ApplicationId '{folder.ApplicationId}', which does not exist in the Applications collection"
				});
			}

			// Only negative values raise SMB-006. Zero passes this check and also skips the
			// existence check below, so zero acts as "no category".
			if (folder.CategoryId < 0)
			{
				errors.Add(new()
				{
					Code = "SMB-006",
					Title = "Invalid",
					Message = $"SMB Folder configuration '{folder.Name}' has invalid CategoryId '{folder.CategoryId}'. CategoryId must be greater than zero"
				});
			}

			// Example: CategoryId 7 with categories {3, 5} adds SMB-002. CategoryId 0 adds
			// nothing.
			if (folder.CategoryId > 0 && (cats == null || !cats.Any(c => c.CategoryId == folder.CategoryId)))
			{
				errors.Add(new()
				{
					Code = "SMB-002",
					Title = "Mismatch",
					Message = $"SMB Folder configuration '{folder.Name}' is configured to use CategoryId '{folder.CategoryId}', which does not exist in the Categories collection"
				});
			}

			// A null or missing timespan string fails TimeSpan.TryParse, so both thresholds are
			// effectively required.
			ValidateTimeSpan(folder.WarningTimeSpan, $"SMB Folder configuration '{folder.Name}'", "Warning Timespan", "SMB-003", errors);

			ValidateTimeSpan(folder.ErrorTimeSpan, $"SMB Folder configuration '{folder.Name}'", "Error Timespan", "SMB-004", errors);
			// Both exclude lists share code SMB-005, so the code alone does not tell which list
			// holds the duplicate.
			ValidateExclusions(folder.ExcludeChildFolders, x => x.Name, folder.Name, "Exclude Child Folders", "SMB-005", errors);
			ValidateExclusions(folder.ExcludeChildFoldersByRegEx, x => x.Expression, folder.Name, "Exclude Child Folders by RegEx", "SMB-005", errors);
			// Exclude expressions compile with the default engine, so backreferences and
			// lookarounds are allowed there.
			ValidateRegexExpressions(folder.ExcludeChildFoldersByRegEx, x => x.Expression, folder.Name, "Exclude Child Folders by RegEx", "SMB", errors, RegexOptions.None);
			ValidateExclusions(folder.IncludeChildFoldersByRegEx, x => x.Expression, folder.Name, "Include Child Folders by RegEx", "SMB-INCLUDE-002", errors);
			// Include expressions must compile under NonBacktracking. A construct that the default
			// engine accepts can still fail here, giving SMB-REGEX-002.
			ValidateRegexExpressions(folder.IncludeChildFoldersByRegEx, x => x.Expression, folder.Name, "Include Child Folders by RegEx", "SMB", errors, RegexOptions.NonBacktracking);
			ValidateIncludeRequiresChildFolders(folder, "SMB", errors);

			// Polling intervals are only checked when set; see ValidateSourceIntervalInSeconds for
			// how the minimum is worked out.
			ValidateSourceIntervalInSeconds(folder.IntervalInSeconds, globalIntervalInSeconds, $"SMB Folder configuration '{folder.Name}'", "SMB", errors);

			ValidateSchedulingIntervals(folder.SchedulingIntervals, folder.Name, "SMB", errors);
		}
	}

	/// <summary>
	/// Mirrors the SMB checks except that CategoryId is not validated; FTP-DUP-NAME compares names
	/// ignoring case.
	/// </summary>
	private static void ValidateFtpLocations(List<FtpLocationConfiguration>? locations, List<ApplicationConfig>? apps, int globalIntervalInSeconds, List<ErrorDto> errors)
	{
		if (locations == null) return;

		var duplicateName = FindFirstDuplicateName(locations, x => x.Name);
		if (duplicateName != null)
		{
			errors.Add(new()
			{
				Code = "FTP-DUP-NAME",
				Title = "Duplicate error",
				Message = $"Duplicate FTP location name '{duplicateName}' found. Each FTP location configuration must have a unique name"
			});
		}

		foreach (var location in locations)
		{
			// Same rule as SMB: ApplicationId 0 skips the check, and a null application list makes
			// any other ID fail.
			if (location.ApplicationId != 0 && (apps == null || !apps.Any(a => a.ApplicationId == location.ApplicationId)))
			{
				errors.Add(new()
				{
					Code = "FTP-001",
					Title = "Mismatch",
					Message = $"FTP configuration {location.Name} is set to use ApplicationId '{location.ApplicationId}', which is not present in the Applications collection"
				});
			}

			ValidateTimeSpan(location.WarningTimeSpan, $"FTP Folder configuration {location.Name}", "Warning Timespan", "FTP-003", errors);
			ValidateTimeSpan(location.ErrorTimeSpan, $"FTP Folder configuration {location.Name}", "Error Timespan", "FTP-004", errors);
			ValidateExclusions(location.ExcludeChildFolders, x => x.Name, location.Name, "Exclude Child Folders", "FTP-005", errors);
			ValidateExclusions(location.ExcludeChildFoldersByRegEx, x => x.Expression, location.Name, "Exclude Child Folders by RegEx", "FTP-005", errors);
			ValidateRegexExpressions(location.ExcludeChildFoldersByRegEx, x => x.Expression, location.Name, "Exclude Child Folders by RegEx", "FTP", errors, RegexOptions.None);
			ValidateExclusions(location.IncludeChildFoldersByRegEx, x => x.Expression, location.Name, "Include Child Folders by RegEx", "FTP-INCLUDE-002", errors);
			ValidateRegexExpressions(location.IncludeChildFoldersByRegEx, x => x.Expression, location.Name, "Include Child Folders by RegEx", "FTP", errors, RegexOptions.NonBacktracking);
			ValidateIncludeRequiresChildFolders(location, "FTP", errors);

			ValidateSourceIntervalInSeconds(location.IntervalInSeconds, globalIntervalInSeconds, $"FTP Folder configuration {location.Name}", "FTP", errors);

			ValidateSchedulingIntervals(location.SchedulingIntervals, location.Name, "FTP", errors);
		}
	}

	/// <summary>
	/// Like FTP, with one extra requirement that at least one authentication method is switched on.
	/// </summary>
	private static void ValidateSshLocations(List<SshLocationConfiguration>? locations, List<ApplicationConfig>? apps, int globalIntervalInSeconds, List<ErrorDto> errors)
	{
		if (locations == null) return;

		var duplicateName = FindFirstDuplicateName(locations, x => x.Name);
		if (duplicateName != null)
		{
			errors.Add(new()
			{
				Code = "SSH-DUP-NAME",
				Title = "Duplicate error",
				Message = $"Duplicate SSH location name '{duplicateName}' found. Each SSH location configuration must have a unique name"
			});
		}

		foreach (var location in locations)
		{
			// Only checks that a flag is enabled, not that the matching credentials are present.
			if (!location.UsePrivateKeyEnabled && !location.UseUsernamePasswordEnabled)
			{
				errors.Add(new()
				{
					Code = "SSH-Config-001",
					Title = "Invalid",
					Message = $"The SFTP (SSH) configuration '{location.Name}' is invalid. Please provide at least one authentication method"
				});
			}

			if (location.ApplicationId != 0 && (apps == null || !apps.Any(a => a.ApplicationId == location.ApplicationId)))
			{
				errors.Add(new()
				{
					Code = "SSH-001",
					Title = "Mismatch",
					Message = $"SSH configuration {location.Name} is set to use ApplicationId '{location.ApplicationId}', which is not present in the Applications collection"
				});
			}

			ValidateTimeSpan(location.WarningTimeSpan, $"SSH configuration {location.Name}", "Warning Timespan", "SSH-003", errors);
			ValidateTimeSpan(location.ErrorTimeSpan, $"SSH configuration {location.Name}", "Error Timespan", "SSH-004", errors);
			ValidateExclusions(location.ExcludeChildFolders, x => x.Name, location.Name, "Exclude Child Folders", "SSH-005", errors);
			// Unlike SMB, FTP and NFS, SSH gives the regex exclude list its own code, SSH-006,
			// apart from the plain exclude list's SSH-005.
			ValidateExclusions(location.ExcludeChildFoldersByRegEx, x => x.Expression, location.Name, "Exclude Child Folders by RegEx", "SSH-006", errors);
			ValidateRegexExpressions(location.ExcludeChildFoldersByRegEx, x => x.Expression, location.Name, "Exclude Child Folders by RegEx", "SSH", errors, RegexOptions.None);
			ValidateExclusions(location.IncludeChildFoldersByRegEx, x => x.Expression, location.Name, "Include Child Folders by RegEx", "SSH-INCLUDE-002", errors);
			ValidateRegexExpressions(location.IncludeChildFoldersByRegEx, x => x.Expression, location.Name, "Include Child Folders by RegEx", "SSH", errors, RegexOptions.NonBacktracking);
			ValidateIncludeRequiresChildFolders(location, "SSH", errors);

			ValidateSourceIntervalInSeconds(location.IntervalInSeconds, globalIntervalInSeconds, $"SSH configuration {location.Name}", "SSH", errors);

			ValidateSchedulingIntervals(location.SchedulingIntervals, location.Name, "SSH", errors);
		}
	}

	/// <summary>
	/// Like FTP, plus a check that impersonation and the user/group-ID option are not both enabled.
	/// </summary>
	private static void ValidateNfsLocations(List<NfsLocationConfiguration>? locations, List<ApplicationConfig>? apps, int globalIntervalInSeconds, List<ErrorDto> errors)
	{
		if (locations == null) return;

		var duplicateName = FindFirstDuplicateName(locations, x => x.Name);
		if (duplicateName != null)
		{
			errors.Add(new()
			{
				Code = "NFS-DUP-NAME",
				Title = "Duplicate error",
				Message = $"Duplicate NFS location name '{duplicateName}' found. Each NFS location configuration must have a unique name"
			});
		}

		foreach (var location in locations)
		{
			// NFS-001 - Validate that referenced application exists in this configuration (when provided).
			if (location.ApplicationId != 0 && (apps == null || !apps.Any(a => a.ApplicationId == location.ApplicationId)))
			{
				errors.Add(new()
				{
					Code = "NFS-001",
					Title = "Mismatch",
					Message = $"NFS folder configuration '{location.Name}' is set to use Application ID '{location.ApplicationId}', which does not exist in the Applications collection"
				});
			}

			ValidateTimeSpan(location.WarningTimeSpan, $"NFS Folder configuration {location.Name}", "Warning Timespan", "NFS-003", errors);
			ValidateTimeSpan(location.ErrorTimeSpan, $"NFS Folder configuration {location.Name}", "Error Timespan", "NFS-004", errors);

			// A null Impersonation object counts as disabled, so the error needs impersonation
			// explicitly enabled together with UseIdEnabled.
			if ((location.Impersonation?.Enabled ?? false) && location.UseIdEnabled)
			{
				errors.Add(new()
				{
					Code = "NFS-003",
					Title = "Invalid",
					Message = $"NFS Folder configuration {location.Name} is configured to use both Windows impersonation and group-/user-id which is ambiguous (uncheck one of them)"
				});
			}

			ValidateExclusions(location.ExcludeChildFolders, x => x.Name, location.Name, "Exclude Child Folders", "NFS-005", errors);
			ValidateExclusions(location.ExcludeChildFoldersByRegEx, x => x.Expression, location.Name, "Exclude Child Folders by RegEx", "NFS-005", errors);
			ValidateRegexExpressions(location.ExcludeChildFoldersByRegEx, x => x.Expression, location.Name, "Exclude Child Folders by RegEx", "NFS", errors, RegexOptions.None);
			ValidateExclusions(location.IncludeChildFoldersByRegEx, x => x.Expression, location.Name, "Include Child Folders by RegEx", "NFS-INCLUDE-002", errors);
			ValidateRegexExpressions(location.IncludeChildFoldersByRegEx, x => x.Expression, location.Name, "Include Child Folders by RegEx", "NFS", errors, RegexOptions.NonBacktracking);
			ValidateIncludeRequiresChildFolders(location, "NFS", errors);

			ValidateSourceIntervalInSeconds(location.IntervalInSeconds, globalIntervalInSeconds, $"NFS Folder configuration {location.Name}", "NFS", errors);

			ValidateSchedulingIntervals(location.SchedulingIntervals, location.Name, "NFS", errors);
		}
	}

	/// <summary>
	/// Cross-configuration-type validation: detects configurations that produce the same
	/// tracked-resource key (Name + Category + ApplicationId) across different protocol types.
	/// </summary>
	private static void ValidateCrossConfigurationUniqueness(MonitoringSettings monitoring, List<ErrorDto> errors)
	{
		// Collect all (normalizedName, categoryId, appId, protocolType, displayName) tuples.
		var allConfigs = new List<(string NormalizedName, int Category, int ApplicationId, string ConfigType, string DisplayName)>();

		// Locations with blank names are skipped; FindFirstDuplicateName also ignores blank names
		// within a protocol.
		foreach (var folder in monitoring.Folders?.Where(x => !string.IsNullOrWhiteSpace(x.Name)) ?? [])
			allConfigs.Add((folder.Name.ToLowerInvariant(), folder.CategoryId, folder.ApplicationId, "SMB", folder.Name));

		foreach (var ftp in monitoring.FtpLocations?.Where(x => !string.IsNullOrWhiteSpace(x.Name)) ?? [])
			allConfigs.Add((ftp.Name.ToLowerInvariant(), ftp.CategoryId, ftp.ApplicationId, "FTP", ftp.Name));

		foreach (var ssh in monitoring.SshLocations?.Where(x => !string.IsNullOrWhiteSpace(x.Name)) ?? [])
			allConfigs.Add((ssh.Name.ToLowerInvariant(), ssh.CategoryId, ssh.ApplicationId, "SSH", ssh.Name));

		foreach (var nfs in monitoring.NfsLocations?.Where(x => !string.IsNullOrWhiteSpace(x.Name)) ?? [])
			allConfigs.Add((nfs.Name.ToLowerInvariant(), nfs.CategoryId, nfs.ApplicationId, "NFS", nfs.Name));

		// Group by normalized name + category + applicationId, then check for cross-type duplicates.
		var duplicateGroups = allConfigs
			.GroupBy(x => new { x.NormalizedName, Category = x.Category == 0 ? x.ConfigType : x.Category.ToString(), x.ApplicationId })
			.Where(g => g.Select(x => x.ConfigType).Distinct().Count() > 1);

		// Grouping lowercases the name. A category of 0 is replaced by the protocol name, so
		// uncategorised configurations from different protocols never share a key. Only groups
		// with more than one protocol are reported. Example: SMB "Data" with category 5 and app 1,
		// and FTP "data" with category 5 and app 1, share the key ("data", "5", 1) and give one
		// error. Two SMB entries with that key give no error here.
		foreach (var group in duplicateGroups)
		{
			// Lists every member of the group, including any same-protocol repeats, using the
			// original spelling of each name.
			var types = string.Join(", ", group.Select(x => $"'{x.DisplayName}' ({x.ConfigType})"));
			errors.Add(new()
			{
				Code = "CFG-DUP-RESOURCE",
				Title = "Duplicate resource key",
				Message = $"Multiple configurations produce the same resource key (Name='{group.Key.NormalizedName}', Category={group.Key.Category}, ApplicationId={group.Key.ApplicationId}): {types}"
			});
		}
	}

	/// <summary>
	/// Repairs duplicated or missing configuration IDs in the loaded agent settings so that each configuration
	/// has a unique, non-empty ID.
	/// </summary>
	/// <param name="agentSettings">The settings instance to repair (mutated in place).</param>
	public void FixDuplicateConfigurationIds(SettingsRoot agentSettings)
	{
		// Changes only the ConfigurationId of entries in the settings passed in; nothing is
		// returned or validated.
		var monitoring = agentSettings.Settings?.Monitoring;
		if (monitoring == null) return;

		// The fixed order SMB, FTP, SSH, NFS decides which entry keeps a shared ID: the first one
		// in this order keeps it.
		var allConfigs = new List<BaseLocationConfiguration>();
		allConfigs.AddRange(monitoring.Folders ?? []);
		allConfigs.AddRange(monitoring.FtpLocations ?? []);
		allConfigs.AddRange(monitoring.SshLocations ?? []);
		allConfigs.AddRange(monitoring.NfsLocations ?? []);

		// Guid.Empty is never added to the set, so it cannot make a later configuration look like
		// a duplicate.
		var seen = new HashSet<Guid>();
		foreach (var config in allConfigs)
		{
			// Regenerate when ID is missing or already used by an earlier configuration.
			if (config.ConfigurationId == Guid.Empty || !seen.Add(config.ConfigurationId))
			{
				// Example: two FTP entries share ID A and an SSH entry has an empty ID. The first
				// FTP entry keeps A, and the second FTP entry and the SSH entry each get a new
				// Guid.
				config.ConfigurationId = Guid.NewGuid();
			}
		}
	}

	/// <summary>
	/// Validates that the per-configuration polling interval (if set) is at least 60 seconds
	/// and at least the global polling interval.
	/// </summary>
	private static void ValidateSourceIntervalInSeconds(int? sourceInterval, int globalIntervalInSeconds, string configName, string prefix, List<ErrorDto> errors)
	{
		// A null interval means the configuration uses the global interval, so there is nothing to
		// check.
		if (sourceInterval == null) return;

		// With a global interval of 30 the minimum is 60, and with 120 it is 120. A per-source
		// value of 90 fails in the second case.
		var minimum = Math.Max(60, globalIntervalInSeconds);

		// The comparison uses a nullable int, but nulls have already returned, so it is a plain
		// numeric check.
		if (sourceInterval < minimum)
		{
			errors.Add(new()
			{
				Code = $"{prefix}-INTERVAL-001",
				Title = "Invalid",
				Message = $"{configName} has an invalid 'Polling Interval' ({sourceInterval}s). The value must be at least 60 seconds and not less than the global polling interval ({globalIntervalInSeconds}s)"
			});
		}
	}

	// --- Helpers ---

	private static bool HasDuplicates<T>(IEnumerable<T> items, Func<T, string?> selector)
	{
		// Uses the default case-sensitive string grouping and skips null or empty keys.
		// Whitespace-only keys are compared like other strings.
		return items
			.Where(x => !string.IsNullOrEmpty(selector(x)))
			.GroupBy(selector)
			.Any(g => g.Count() > 1);
	}

	/// <summary>
	/// Returns the key of the first group, in first-appearance order, that holds more than one
	/// item, or null when every name is unique.
	/// </summary>
	private static string? FindFirstDuplicateName<T>(IEnumerable<T> items, Func<T, string?> selector)
	{
		// Ignores case and skips whitespace-only names, so it is stricter than HasDuplicates.
		return items
			.Where(x => !string.IsNullOrWhiteSpace(selector(x)))
			.GroupBy(selector, StringComparer.OrdinalIgnoreCase)
			.FirstOrDefault(g => g.Count() > 1)?.Key;
	}

	/// <summary>
	/// The parsed value is thrown away; only whether it parses matters. Standard TimeSpan formats
	/// such as "00:15:00" or "1.02:00:00" pass.
	/// </summary>
	private static void ValidateTimeSpan(string? value, string configName, string fieldName, string errorCode, List<ErrorDto> errors)
	{
		// TimeSpan.TryParse uses the current culture's format rules here.
		if (!TimeSpan.TryParse(value, out _))
		{
			errors.Add(new()
			{
				Code = errorCode,
				Title = "Invalid",
				Message = $"{configName} has invalid '{fieldName}' ('{value}')"
			});
		}
	}

	/// <summary>
	/// Verifies that every non-empty expression in the supplied list compiles under the named
	/// <see cref="RegexOptions"/>. Pass <see cref="RegexOptions.NonBacktracking"/> for include
	/// filters and <see cref="RegexOptions.None"/> for exclude filters.
	/// </summary>
	private static void ValidateRegexExpressions<T>(
		List<T>? items,
		Func<T, string?> selector,
		string configName,
		string fieldName,
		string prefix,
		List<ErrorDto> errors,
		RegexOptions compileOptions)
	{
		// Each expression is compiled once just to check it; the Regex object is thrown away.
		if (items == null || items.Count == 0) return;

		foreach (var expression in items.Select(selector))
		{
			// Blank expressions are not compiled and raise no error.
			if (string.IsNullOrWhiteSpace(expression)) continue;

			try
			{
				// NonBacktracking throws NotSupportedException for constructs such as
				// backreferences or lookarounds. A syntax error throws an
				// ArgumentException-derived exception.
				_ = new Regex(expression, compileOptions);
			}
			catch (NotSupportedException nse)
			{
				// Each failing expression adds its own error, so one list can produce several
				// REGEX errors.
				errors.Add(new()
				{
					Code = $"{prefix}-REGEX-002",
					Title = "Invalid",
					Message = $"{fieldName} expression '{expression}' uses a construct that is not supported by the linear-time matching engine used for this filter. Reason: {nse.Message} Configuration: '{configName}'"
				});
			}
			catch (ArgumentException ae)
			{
				errors.Add(new()
				{
					Code = $"{prefix}-REGEX-001",
					Title = "Invalid",
					Message = $"{fieldName} expression '{expression}' is not a valid regular expression ({ae.Message}). Configuration: '{configName}'"
				});
			}
		}
	}

	/// <summary>
	/// <c>IncludeChildFoldersByRegEx</c> without <c>IncludeChildFolders=true</c> never gets applied
	/// because only the root folder is read; surface that misconfiguration as an error so the user
	/// does not silently lose files.
	/// </summary>
	private static void ValidateIncludeRequiresChildFolders(BaseLocationConfiguration location, string prefix, List<ErrorDto> errors)
	{
		// With child folders enabled the include expressions take effect, so nothing is checked.
		if (location.IncludeChildFolders) return;
		// A list that is empty or holds only blank expressions is treated as having no include
		// filter.
		if (location.IncludeChildFoldersByRegEx == null || !location.IncludeChildFoldersByRegEx.Any(x => !string.IsNullOrWhiteSpace(x.Expression))) return;

		errors.Add(new()
		{
			Code = $"{prefix}-INCLUDE-001",
			Title = "Invalid",
			Message = $"'Include Child Folders by RegEx' has no effect unless 'Include child folders' is enabled, because only the configured root folder is read. Enable child folders or remove the expressions. Configuration: '{location.Name}'"
		});
	}

	/// <summary>
	/// Produces at most one duplicate error per list, using the given code, and does not name the
	/// repeated value.
	/// </summary>
	private static void ValidateExclusions<T>(List<T>? items, Func<T, string?> selector, string configName, string fieldName, string errorCode, List<ErrorDto> errors)
	{
		// Lists of zero or one item cannot hold duplicates, so the grouping is skipped.
		if (items == null || items.Count <= 1) return;

		// Compares case-sensitively and ignores null or empty values.
		if (HasDuplicates(items, selector))
		{
			errors.Add(new()
			{
				Code = errorCode,
				Title = "Duplicate error",
				Message = $"Duplicate {fieldName} are not allowed. Please ensure all names are unique. Configuration: '{configName}'"
			});
		}
	}

	/// <summary>
	/// For each interval, checks that start and end times parse, and for 'Multiple days' schedules
	/// that at least one day is chosen and that a single-day range has start before end. Duplicate
	/// interval names are checked after the loop.
	/// </summary>
	private static void ValidateSchedulingIntervals(List<ScheduleInterval>? intervals, string configName, string prefix, List<ErrorDto> errors)
	{
		if (intervals == null || intervals.Count == 0) return;

		foreach (var interval in intervals)
		{
			// If parsing fails, startTime is left at TimeSpan.Zero, and the range check below
			// still uses that zero.
			if (!TimeSpan.TryParse(interval.Start?.Time, out var startTime))
			{
				errors.Add(new()
				{
					Code = $"{prefix}-STARTTIME-001",
					Title = "Invalid configuration",
					Message = $"[{configName} - {interval.DisplayName}] - The configuration parameter 'Start time' does not contain a valid time span (value='{interval.Start?.Time}')"
				});
			}

			// Same as start: a parse failure leaves endTime at zero, so two unparsable times
			// compare as 0 >= 0.
			if (!TimeSpan.TryParse(interval.End?.Time, out var endTime))
			{
				errors.Add(new()
				{
					Code = $"{prefix}-ENDTIME-001",
					Title = "Invalid configuration",
					Message = $"[{configName} - {interval.DisplayName}] - The configuration parameter 'End time' does not contain a valid time span (value='{interval.End?.Time}')"
				});
			}

			// Only MultipleDays schedules get the day and time-range checks; other types are
			// checked for parsable times only.
			if (interval.Type == ScheduleType.MultipleDays)
			{
				// The first and last entries of the day list are compared to spot a single-day
				// schedule.
				var firstDay = interval.DaysOfWeek?.FirstOrDefault();
				var lastDay = interval.DaysOfWeek?.LastOrDefault();

				// A null DaysOfWeek list makes both values null and raises EMPTY-002.
				if (firstDay == null)
				{
					errors.Add(new()
					{
						Code = $"{prefix}-EMPTY-002",
						Title = "Invalid configuration",
						Message = $"[{configName} - {interval.DisplayName}] - You must select at least one day to be evaluated using 'Multiple days' Schedule configuration"
					});
				}
				else if (firstDay == lastDay && startTime >= endTime)
				{
					// Example: days [Monday], start 18:00 and end 08:00 raise TIMERANGE-002. Days
					// [Monday, Tuesday] with the same times do not, because the range may run past
					// midnight into the next day.
					errors.Add(new()
					{
						Code = $"{prefix}-TIMERANGE-002",
						Title = "Invalid configuration",
						Message = $"[{configName} - {interval.DisplayName}] - Start time ({interval.Start?.Time}) is not allowed to be greater or equal than the end time ({interval.End?.Time}) for single day monitoring using 'Multiple days' Schedule configuration"
					});
				}
			}
		}

		// Duplicate schedule interval names.
		if (intervals.Count > 1 && HasDuplicates(intervals, x => x.DisplayName))
		{
			// HasDuplicates skips empty names, so unnamed intervals are only compared once
			// GenerateScheduleNames has filled in their names.
			errors.Add(new()
			{
				Code = $"{prefix}-006",
				Title = "Duplicate error",
				Message = $"Duplicates of 'Scheduled Configuration' (Display Name) are not permitted. Ensure unique names for intervals. Configuration: '{configName}'"
			});
		}
	}

	/// <summary>
	/// Pre-calculates and persists <c>DisplayName</c> for every <see cref="ScheduleInterval"/> that does not already have one.
	/// </summary>
	/// <param name="agentSettings">The settings instance to mutate in place.</param>
	public void GenerateScheduleNames(SettingsRoot agentSettings)
	{
		// Changes the settings in place. Intervals that already have a non-blank name are left
		// unchanged.
		var monitoring = agentSettings.Settings?.Monitoring;
		if (monitoring == null) return;

		// The four protocol sections are processed the same way; null sections are treated as
		// empty.
		foreach (var folder in monitoring.Folders ?? [])
			GenerateIntervalsDisplayNames(folder.SchedulingIntervals);

		foreach (var location in monitoring.FtpLocations ?? [])
			GenerateIntervalsDisplayNames(location.SchedulingIntervals);

		foreach (var location in monitoring.SshLocations ?? [])
			GenerateIntervalsDisplayNames(location.SchedulingIntervals);

		foreach (var location in monitoring.NfsLocations ?? [])
			GenerateIntervalsDisplayNames(location.SchedulingIntervals);
	}

	/// <summary>Assigns <c>DisplayName</c> to each interval that is empty, using <see cref="ScheduleInterval.AutoGeneratedDisplayName"/>.</summary>
	private static void GenerateIntervalsDisplayNames(List<ScheduleInterval>? intervals)
	{
		// A null interval list is skipped without change.
		if (intervals == null) return;
		foreach (var interval in intervals)
		{
			if (string.IsNullOrWhiteSpace(interval.DisplayName))
				interval.DisplayName = interval.AutoGeneratedDisplayName(intervals);
		}
	}

}
