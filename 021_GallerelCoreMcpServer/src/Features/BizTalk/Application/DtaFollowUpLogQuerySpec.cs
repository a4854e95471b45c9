namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// A proposed DTA database query with the filters it was built from.
/// </summary>
public record DtaFollowUpLogQuerySpec(
	/// <summary>BizTalk application name filter.</summary>
	string ApplicationName,
	/// <summary>BizTalk service name filter.</summary>
	string ServiceName,
	/// <summary>Message type filter.</summary>
	string MessageType,
	/// <summary>Lower bound on log entry creation date (nullable).</summary>
	DateTime? FromDate,
	/// <summary>Upper bound on log entry creation date (nullable).</summary>
	DateTime? ToDate,
	/// <summary>The filled-in SQL query.</summary>
	string SuggestedDtaSql,
	/// <summary>Plain-English explanation of what the query does and what it will return.</summary>
	string Explanation);
