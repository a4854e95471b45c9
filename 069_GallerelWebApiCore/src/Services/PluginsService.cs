/*
 * Reports plugins that failed to load, and finds the plugins folder next to the running assembly,
 * creating it if needed. For each failed plugin file it gathers the loader messages and writes
 * them to the log with the correlation id. It then saves one critical audit entry per file.
 */
using System.Reflection;

using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Utils.Helpers;
using Gallerel.Libraries.Common.Assemblies;

namespace Gallerel.WebAPICore.Services;

public class PluginsService
{
	private readonly ILogger<PluginsService> _logger;
	private readonly AuditManager _auditManager;

	public PluginsService(ILogger<PluginsService> logger, AuditManager auditManager)
	{
		_logger = logger;
		_auditManager = auditManager;
	}

	public void LogNotLoadedPlugins(LogAuditHelper logAuditHelper, List<PluginLoadingError>? notLoadedPluginInstances)
	{
		// A null list means there is nothing to report.
		if (notLoadedPluginInstances != null)
		{
			var notLoadedPluginInstancesCached = new HashSet<string>();

			foreach (var plugin in notLoadedPluginInstances)
			{
				// Deduplication is by filename only, so a second failed instance from the same
				// file is skipped.
				if (notLoadedPluginInstancesCached.Add(plugin.Filename)) /* To avoid logging the same plugin multiple times. */
				{
					List<string> loaderExceptionMessages = new();

					// This is an exact type match, so a subclass of ReflectionTypeLoadException
					// gets no detailed messages.
					if (plugin.Exception.GetType() == typeof(ReflectionTypeLoadException))
					{
						var exceptions = ((ReflectionTypeLoadException)plugin.Exception).LoaderExceptions;

						foreach (var exception in exceptions)
						{
							var loaderExceptionMessage = exception.Message ?? "";

							// Each loader exception is logged, but its message is kept only once
							// for the summary, in first-seen order.
							if (!loaderExceptionMessages.Contains(loaderExceptionMessage))
							{
								loaderExceptionMessages.Add(loaderExceptionMessage);
							}

							_logger.LogError(exception, $"{logAuditHelper.CorrelationId} {loaderExceptionMessage}");
						}
					}

					// Aggregate without a seed would throw on an empty list, hence the count
					// check; messages A and B produce "Detailed Error: A, B".
					var message = loaderExceptionMessages.Count > 0 ? $"Could not load Custom Field plugin \"{plugin.Instance}\" from file \"{plugin.Filename}\"! Error: {plugin.Exception.Message}, Detailed Error: {loaderExceptionMessages.Aggregate((current, next) => current + ", " + next)}" : $"Could not load Custom Field plugin \"{plugin.Instance}\" from file \"{plugin.Filename}\"! Error: {plugin.Exception.Message}";

					_logger.LogCritical(plugin.Exception, $"{logAuditHelper.CorrelationId} {message}");

					_auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Error, LogAuditLevel.Critical));
				}
			}
		}
	}

	public string GetAssemblyPluginDirectory()
	{
		var path = Assembly.GetExecutingAssembly().CodeBase;

		var uri = new UriBuilder(path);

		// The file URI path is unescaped, so %20 becomes a space before the folder name is taken.
		var dirNamePath = Path.Combine(Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path))!, "plugins");

		if (!Directory.Exists(dirNamePath))
		{
			Directory.CreateDirectory(dirNamePath);
		}

		return dirNamePath;
	}
}
