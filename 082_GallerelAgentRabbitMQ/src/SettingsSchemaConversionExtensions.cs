using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.RabbitMQ.Services;
using Gallerel.Agent.RabbitMQ.Settings;
using Gallerel.Agent.RabbitMQ.Settings.OldSettingsModelSchemaBeforeDevKit;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.RabbitMQ;

public static class SettingsSchemaConversionExtensions
{
	private const string SerilogGallerelOverrideKey = "Gallerel";

	/// <summary>
	/// Fills <paramref name="settingsRoot"/> from the legacy flat v1.7 model before Dev Kit.
	/// </summary>
	/// <param name="oldSettingsModel">Legacy v1.7 settings model.</param>
	/// <param name="settingsRoot">Current DTO graph being populated in place.</param>
	/// <param name="logger">Optional; one debug message when envelope <c>Debug</c> is applied as Serilog settings.</param>
	public static void ConvertToNewSchema(this Settings.OldSettingsModelSchemaBeforeDevKit.SettingsModelVersion17 oldSettingsModel, SettingsRoot settingsRoot, ILogger logger = null)
	{
		// With no legacy model, settingsRoot is left untouched. That includes Environment, Serilog
		// and Version.
		if (oldSettingsModel == null)
		{
			return;
		}

		// These sections must exist before the interval and broker writes below, which dereference
		// them without further null checks.
		settingsRoot.Settings ??= new AgentSettingsModel();
		settingsRoot.Settings.Monitoring ??= new Gallerel.Agent.RabbitMQ.Settings.Monitoring();

		if (!string.IsNullOrWhiteSpace(oldSettingsModel.Environment))
		{
			settingsRoot.Environment = oldSettingsModel.Environment;
		}

		// This always overwrites any existing "Gallerel" override. The legacy flag wins over
		// whatever the current file already held.
		ApplyDebugToSerilogOverride(settingsRoot, oldSettingsModel.Debug, logger);

		// Any interval at or below 60 seconds is raised to 60, and larger values are kept. For
		// example, 0 or 30 becomes 60, while 90 stays 90.
		if (settingsRoot.Settings.Monitoring.IntervalInSeconds <= 60)
		{
			settingsRoot.Settings.Monitoring.IntervalInSeconds = 60;
		}

		// This replaces the whole broker list rather than merging into it. A missing legacy
		// Brokers array yields an empty list, never null.
		settingsRoot.Settings.Monitoring.Brokers =
			oldSettingsModel.Brokers?.Select(oldBroker => oldBroker.ToNewSchema(logger)).ToList() ??
			[];

		// The version is stamped only after all fields are copied, so an exception earlier leaves
		// the previous version in place.
		settingsRoot.Version = "2.0.1";
	}

	/// <summary>
	/// Writes per-logger Serilog overrides under <c>Gallerel</c> using legacy <c>Debug</c> (false -> Error, true -> Debug).
	/// </summary>
	private static void ApplyDebugToSerilogOverride(SettingsRoot settingsRoot, bool debug, ILogger logger)
	{
		// Legacy Debug true maps to "Debug"; false maps to "Error", the same level used as the
		// default below.
		var mappedLevel = debug ? "Debug" : "Error";

		EnsureSerilogOverrideSection(settingsRoot);
		settingsRoot.Serilog.LogLevel.MinimumLevel.Override[SerilogGallerelOverrideKey] = mappedLevel;

		logger?.LogDebug(
			"Settings migration: legacy 'Debug' ({Debug}) applied as Serilog minimum level '{Level}' for '{Override}'.",
			debug,
			mappedLevel,
			SerilogGallerelOverrideKey);
	}

	private static void EnsureSerilogOverrideSection(SettingsRoot settingsRoot)
	{
		settingsRoot.Serilog ??= new SerilogSettingsModel();
		settingsRoot.Serilog.LogLevel ??= new Gallerel.Libraries.Agent.Settings.LogLevel();
		// "Error" becomes the default level only when the MinimumLevel section is created here. An
		// existing Default is kept.
		settingsRoot.Serilog.LogLevel.MinimumLevel ??= new MinimumLevel { Default = "Error" };
		settingsRoot.Serilog.LogLevel.MinimumLevel.Override ??= new Dictionary<string, string>();
	}

	/// <summary>
	/// Converts one legacy broker to the new schema.
	/// The legacy <c>Password</c> is decrypted with <c>UpdateSettingsSchema.DecryptOldString</c>;
	/// on success the plaintext value is carried into the new <see cref="RabbitMqBrokerSettings.Password"/>.
	/// </summary>
	/// <param name="oldBroker">Legacy broker shape from <c>Brokers[]</c> in older JSON.</param>
	/// <param name="logger">Optional; only used when decryption is cleared due to corrupt or foreign-user protection.</param>
	private static RabbitMqBrokerSettings ToNewSchema(this QueueManagerVersion17 oldBroker, ILogger logger = null)
	{
		if (oldBroker == null)
		{
			// A null entry still produces a default broker, so the new list keeps the same count
			// and order as the legacy array.
			return new RabbitMqBrokerSettings();
		}

		return new RabbitMqBrokerSettings
		{
			Name = oldBroker.Name ?? string.Empty,
			Enabled = oldBroker.Enabled,
			Description = oldBroker.Description,
			ApiUri = oldBroker.APIUri ?? string.Empty,
			Username = oldBroker.Username ?? string.Empty,
			Password = oldBroker.Password.ConvertLegacyProtectedString("Password", oldBroker.Name, logger),
			Timeout = oldBroker.Timeout,
			QueueQuota = oldBroker.QueueQuota.ToNewSchema(),
			FreeDisk = oldBroker.FreeDisk.ToNewSchema(),
			FreeMemory = oldBroker.FreeMemory.ToNewSchema(),
			SpecificQueues = oldBroker.SpecificQueues?.Select(ToNewSchema).ToList() ?? [],
			SpecificFreeDisk = oldBroker.SpecificFreeDisk?.Select(ToNewSchema).ToList() ?? [],
			SpecificFreeMemory = oldBroker.SpecificFreeMemory?.Select(ToNewSchema).ToList() ?? [],
			ExcludeFilters = oldBroker.ExcludeFilters?.Select(ToNewSchema).ToList() ?? []
		};
	}

	private static QuotaTimeLimit ToNewSchema(this QuotaTimeLimitVersion17 old)
	{
		if (old == null)
		{
			// The null-handling converters return default instances, so nested threshold objects
			// are never null after migration.
			return new QuotaTimeLimit();
		}

		return new QuotaTimeLimit
		{
			WarningQuota = old.WarningQuota,
			ErrorQuota = old.ErrorQuota,
			WarningTimeSpan = old.WarningTimeSpan,
			ErrorTimeSpan = old.ErrorTimeSpan,
			EvaluationType = old.EvaluationType,
			WarningLimit = old.WarningLimit,
			ErrorLimit = old.ErrorLimit
		};
	}

	private static Limit ToNewSchema(this LimitVersion17 old)
	{
		if (old == null)
		{
			return new Limit();
		}

		return new Limit
		{
			EvaluationType = old.EvaluationType,
			WarningLimit = old.WarningLimit,
			ErrorLimit = old.ErrorLimit
		};
	}

	private static QuotaLimit ToNewSchema(this QuotaLimitVersion17 old)
	{
		if (old == null)
		{
			return new QuotaLimit();
		}

		return new QuotaLimit
		{
			WarningQuota = old.WarningQuota,
			ErrorQuota = old.ErrorQuota,
			EvaluationType = old.EvaluationType,
			WarningLimit = old.WarningLimit,
			ErrorLimit = old.ErrorLimit
		};
	}

	private static SpecificQueue ToNewSchema(this SpecificQueueVersion17 old)
	{
		if (old == null)
		{
			return new SpecificQueue();
		}
#pragma warning disable CS0618
		return new SpecificQueue
		{
			VirtualHostConfigName = old.VirtualHostConfigName,
			VirtualHostName = string.IsNullOrWhiteSpace(old.VirtualHostName) ? "/" : old.VirtualHostName,
			Name = old.Name ?? string.Empty,
			Description = old.Description,
			WarningQuota = old.WarningQuota,
			ErrorQuota = old.ErrorQuota,
			WarningTimeSpan = old.WarningTimeSpan,
			ErrorTimeSpan = old.ErrorTimeSpan,
			EvaluationType = old.EvaluationType,
			WarningLimit = old.WarningLimit,
			ErrorLimit = old.ErrorLimit
		};
#pragma warning restore CS0618
	}

	private static SpecificFreeDisk ToNewSchema(this SpecificFreeDiskVersion17 old)
	{
		if (old == null)
		{
			return new SpecificFreeDisk();
		}

		return new SpecificFreeDisk
		{
			Name = old.Name ?? string.Empty,
			Description = old.Description,
			EvaluationType = old.EvaluationType,
			WarningLimit = old.WarningLimit,
			ErrorLimit = old.ErrorLimit
		};
	}

	private static SpecificFreeMemory ToNewSchema(this SpecificFreeMemoryVersion17 old)
	{
		if (old == null)
		{
			return new SpecificFreeMemory();
		}

		return new SpecificFreeMemory
		{
			Name = old.Name ?? string.Empty,
			Description = old.Description,
			WarningQuota = old.WarningQuota,
			ErrorQuota = old.ErrorQuota,
			EvaluationType = old.EvaluationType,
			WarningLimit = old.WarningLimit,
			ErrorLimit = old.ErrorLimit
		};
	}

	private static ExcludeFilter ToNewSchema(this ExcludeFilterVersion17 old)
	{
		if (old == null)
		{
			return new ExcludeFilter();
		}

		return new ExcludeFilter
		{
			Filter = old.Filter ?? string.Empty,
			Enabled = old.Enabled
		};
	}

	/// <summary>
	/// Normalizes the legacy <c>JsonElement</c> and decrypts it with the legacy decryptor
	/// (<c>UpdateSettingsSchema.DecryptOldString</c>).
	/// If decryption succeeds the plaintext is returned; if it fails (value protected by another
	/// user or corrupt ciphertext) the setting is cleared and the user must enter it again.
	/// </summary>
	/// <param name="protectedValue">Legacy protected string element from settings file.</param>
	/// <param name="settingName">Setting key name (for warnings).</param>
	/// <param name="brokerName">Broker name (for warnings).</param>
	/// <param name="logger">Optional; skipped when decryption succeeds without logging.</param>
	private static string ConvertLegacyProtectedString(this JsonElement protectedValue, string settingName, string brokerName, ILogger logger)
	{
		// NormalizeProtectedString takes a nullable element, so the value is wrapped here. The
		// element itself is always present at this point.
		var legacyJsonFormat = new JsonElement?(protectedValue);

		var normalized = WebRequesterService.NormalizeProtectedString(legacyJsonFormat);

		// A null result means the legacy value could not be decrypted. This is handled below by
		// clearing the value instead of failing the whole migration.
		var decrypted = UpdateSettingsSchema.DecryptOldString(normalized.Protected);

		if (decrypted == null)
		{
			logger?.LogWarning(
				"Could not decrypt {SettingName} for broker '{BrokerName}' while importing the legacy settings file. " +
				"The value was protected by another user or on another machine, or it is corrupt. " +
				"It has been cleared and must be entered again.",
				settingName,
				brokerName ?? string.Empty);

			// Returns an empty string rather than null so the new Password is never null. The user
			// has to enter it again.
			return string.Empty;
		}

		return decrypted;
	}
}
