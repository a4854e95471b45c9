namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>Result for a single BizTalk port found during dead port analysis.</summary>
public record DeadPortResultDto(
	/// <summary>Port type.</summary>
	string PortType,
	/// <summary>Port/ReceiveLocation name.</summary>
	string PortName,
	/// <summary>BizTalk application name.</summary>
	string ApplicationName,
	/// <summary>Human-readable state label.</summary>
	string StateLabel,
	/// <summary>Plain-English explanation of why this port was classified in its state.</summary>
	string Explanation);

/// <summary>Complete dead port analysis report for a BizTalk application.</summary>
public record DeadPortReportDto(
	/// <summary>BizTalk application name analyzed.</summary>
	string ApplicationName,
	/// <summary>Ports found during the analysis.</summary>
	List<DeadPortResultDto> Results,
	/// <summary>Total number of ports analyzed.</summary>
	int TotalPortsAnalyzed);
