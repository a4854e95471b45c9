using System;
using System.Linq;
using Microsoft.Extensions.AI;
using Gallerel.Libraries.Model.Config;
using SystemParameters = Gallerel.Libraries.Model.Config.SystemParameters;

namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>
/// Maps the AI settings' reasoning setting onto Microsoft.Extensions.AI, which has no
/// reasoning *off* value — off means sending no <see cref="ReasoningOptions"/> at all.
/// </summary>
public static class ReasoningMapping
{
    /// <summary>
    /// <c>Ollama</c>, an empty value, and an unknown value all mean "no reasoning setting".
    /// </summary>
    public static ReasoningOptions? For(string provider, string effort) =>
        provider == "Ollama" || string.IsNullOrEmpty(effort) ||
        !SystemParameters.AiReasoningEfforts.All.Contains(effort)
            ? null
            : new ReasoningOptions { Effort = Enum.Parse<ReasoningEffort>(effort) };
}
