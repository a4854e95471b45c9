/*
 * Supports plugin loading in two ways. It reports plugins that failed to load to the logger and to
 * the audit store. It also resolves the plugins folder next to the executing assembly, refusing
 * when the cached MaintenanceMode value is true. The constructor needs the config database
 * connection string because the directory lookup reaches the cache through it, so a missing value
 * fails at construction, not on first use.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using LazyCache;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.Common.Assemblies;
using Gallerel.Libraries.Common.Cache;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.SecretManagement.Exceptions;
using Gallerel.Libraries.Utils.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Gallerel.WebAPICore.Services
{
	public class PluginsService
	{
		private readonly ILogger<PluginsService> _logger;
		private readonly AuditManager _auditManager;
		private readonly string _configDatabaseConnectionString;

		public PluginsService(
			ILogger<PluginsService> logger,
			AuditManager auditManager,
			IOptionsSnapshot<ConnectionStringsSettingsModel> connectionStringsSettingsModelSnapshot)
		{
			_logger = logger;
			_auditManager = auditManager;

			var configDb = connectionStringsSettingsModelSnapshot.Value.GallerelConfigDatabaseConnectionString;
			// Null throws ArgumentNullException and empty or whitespace throws ArgumentException,
			// both from the constructor.
			ArgumentException.ThrowIfNullOrWhiteSpace(configDb, "GallerelConfigDatabase connection string is missing");
			_configDatabaseConnectionString = configDb;
		}

		public void LogNotLoadedPlugins(LogAuditHelper logAuditHelper, List<PluginLoadingError> notLoadedPluginInstances)
		{
			// A null list does nothing, and an empty list also produces no logs or audit records.
			if (notLoadedPluginInstances != null)
			{
				// Report each source DLL once. ReflectionTypeLoadException.LoaderExceptions is an array,
				// so its distinct inner messages are collected per DLL.
				var seenSources = new HashSet<string>();
				foreach (var notLoadedPluginInstance in notLoadedPluginInstances)
				{
					// HashSet.Add returns false for a filename already seen, so only the first
					// entry per file is reported; two entries for "a.dll" give one critical log
					// and one audit record.
					if (!seenSources.Add(notLoadedPluginInstance.Filename))
						continue;

					var detailedErrors = new List<string>();
					// The exact type is compared, so exceptions derived from
					// ReflectionTypeLoadException are not expanded into details.
					var exceptionType = notLoadedPluginInstance.Exception.GetType();

					if (exceptionType == typeof(ReflectionTypeLoadException))
					{
						var reflEx = (ReflectionTypeLoadException)notLoadedPluginInstance.Exception;
						// Every loader exception is logged on its own, even a repeated one; only
						// the detail list skips duplicate messages, and null messages become "".
						foreach (Exception lex in reflEx.LoaderExceptions)
						{
							var message = lex.Message ?? "";
							if (!detailedErrors.Contains(message))
								detailedErrors.Add(message);

							_logger.LogError(lex, $"{logAuditHelper.CorrelationId} {message}");
						}
					}

					string errorMessage;
					if (detailedErrors.Count > 0)
					{
						// Aggregate without a seed is safe here because Count is above zero; for
						// example, "A" and "B" join as "A, B".
						var concatenatedDetails = detailedErrors.Aggregate((current, next) => current + ", " + next);
						errorMessage = $"Could not load Custom Field plugin \"{notLoadedPluginInstance.Instance}\" from file \"{notLoadedPluginInstance.Filename}\"! Error: {notLoadedPluginInstance.Exception.Message}, Detailed Error: {concatenatedDetails}";
					}
					else
					{
						errorMessage = $"Could not load Custom Field plugin \"{notLoadedPluginInstance.Instance}\" from file \"{notLoadedPluginInstance.Filename}\"! Error: {notLoadedPluginInstance.Exception.Message}";
					}

					// Each reported file yields one critical log entry and one Failed, Critical
					// audit record carrying the same message.
					_logger.LogCritical(notLoadedPluginInstance.Exception, $"{logAuditHelper.CorrelationId} {errorMessage}");

					_auditManager.Save(logAuditHelper.CreateLog(errorMessage, LogAuditStatus.Failed, LogAuditLevel.Critical));
				}
			}
		}

		public string GetAssemblyPluginDirectory()
		{
			// Resolve the config repository directly and read the cached MaintenanceMode value.
			var repository = new CachingService(CacheManager.Instance.GetCache(_configDatabaseConnectionString));
			// The nullable read means a missing value and false both let loading continue; only
			// true throws.
			var maintenanceMode = repository.Get<bool?>("SystemParameters/MaintenanceMode");
			if (maintenanceMode == true)
				throw new FileLoadException("Gallerel is currently in Maintenance Mode, cannot load the Plugins");

			// Get the path to the executable file that is being executed
			string baseDirectory = Assembly.GetExecutingAssembly().CodeBase;

			// CodeBase is a file URI; UriBuilder.Path gives its escaped path, and unescaping turns
			// sequences such as "%20" back into spaces before the folder name is taken.
			UriBuilder uri = new(baseDirectory);
			string path = Uri.UnescapeDataString(uri.Path);

			// Get the folder that's in
			path = Path.Combine(Path.GetDirectoryName(path), "plugins");

			// The folder is created on first use, so callers always receive an existing directory.
			if (!Directory.Exists(path))
				Directory.CreateDirectory(path);

			return path;
		}
	}
}
