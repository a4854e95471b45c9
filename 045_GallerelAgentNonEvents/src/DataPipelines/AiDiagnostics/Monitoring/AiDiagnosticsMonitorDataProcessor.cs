/*
 * Turns each AI diagnostics monitor message into a single resource with a fixed name, taking its
 * status from the message and its log text from that status. The resource is added, or replaces
 * the one with the same name, in the resource collection. When AI diagnostics is disabled in the
 * current settings, the message is ignored and that resource is removed instead. All work is
 * synchronous, and every call returns a completed task.
 */
using System.Threading.Channels;

using Microsoft.Extensions.Options;

using Gallerel.Agent.NonEvents.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;
using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Agent.NonEvents.DataPipelines.AiDiagnostics.Monitoring;

public class AiDiagnosticsMonitorDataProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
	private readonly IOptionsMonitor<AiDiagnosticsSettingsModel> _settingsMonitor;
	private readonly CategoryTypeService _categoryTypes;

	public SourceType HandledType => SourceType.AIDiagnostics;
	/// <summary>
	/// It reports complete from the start, and nothing in this class changes it.
	/// </summary>
	public bool InitialProsessingComplete => true;
	public ResourceCollection Resources { get; } = new();

	public AiDiagnosticsMonitorDataProcessor(CategoryTypeService categoryTypes, IOptionsMonitor<AiDiagnosticsSettingsModel> settingsMonitor)
	{
		_categoryTypes = categoryTypes;
		_settingsMonitor = settingsMonitor;
	}

	public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
	{
		// The setting is read on every message, so turning it off removes the resource at the next
		// message.
		if (!_settingsMonitor.CurrentValue.Enabled)
		{
			Resources.RemoveAll(r => r.Name == "Nod-AI-nite");
			return Task.CompletedTask;
		}

		var resource = GetResource(message);
		// Matching by name keeps at most one resource with this name in the collection.
		Resources.AddOrReplace(resource, r => r.Name == resource.Name);

		return Task.CompletedTask;
	}

	private Resource GetResource(MonitorUnionType message)
	{
		var resource = new Resource
		{
			Name = "Nod-AI-nite",
			Description = "AI-based diagnostics and log analysis",
			Application = "AI Diagnostics",
			ApplicationDescription = "AI-based diagnostics and log analysis",
			CategoryId = _categoryTypes.AiDiagnostics.CategoryId,
			StatusCode = message.AIDiagnosticsType.StatusCode,
		};

		// Any status other than Error or Warning gets the success text.
		if (resource.StatusCode == ResourceStatusCodeDto.Error)
		{
			resource.LogText = "AI detected errors in the system logs. Click Details to view analysis and recommended actions.";
		}
		else if (resource.StatusCode == ResourceStatusCodeDto.Warning)
		{
			resource.LogText = "AI detected warnings in the system logs. Click Details to view analysis and recommended actions.";
		}
		else
		{
			resource.LogText = "AI analysis completed successfully. No critical issues detected.";
		}

		return resource;
	}
}
