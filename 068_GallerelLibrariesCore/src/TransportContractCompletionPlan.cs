using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

/// <summary>
/// A planned completion action for a transport contract.
/// </summary>
/// <param name="Action">What completion does to <paramref name="Contract"/>.</param>
/// <param name="Contract">The transport contract the action applies to.</param>
public sealed record TransportContractCompletionPlan(TransportContractCompletionAction Action, TransportContract Contract);
