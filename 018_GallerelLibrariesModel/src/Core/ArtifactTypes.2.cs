/*
 * Names the deployable components as fixed string constants, so every caller compares against one
 * shared spelling.
 */
namespace Gallerel.Libraries.Model.Core;

public static class ArtifactTypes
{
	public static readonly string WebClient = "WebClient";
	public static readonly string WebAPI = "WebAPI";
	public static readonly string LogAPI = "LogAPI";
	public static readonly string LoggingService = "LoggingService";
	public static readonly string MonitoringService = "MonitoringService";
}
