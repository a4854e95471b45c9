/*
 * Holds the outcome of checking logging against an exclusion rule as a kind plus an optional
 * description.
 */
using Microsoft.Extensions.Options;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System.Text.Json;

using Gallerel.Agent.AzureLogicApps.Extensions;
using Gallerel.Agent.AzureLogicApps.Models;
using Gallerel.Agent.AzureLogicApps.Services.Caching;

namespace Gallerel.Agent.AzureLogicApps.Services.MiddlewareServices;

public enum LoggingExcludeMatchKind
{
    NotExcluded = 0,
    Skipped = 1,
    Excluded = 2
}

public sealed record LoggingExcludeMatchResult(LoggingExcludeMatchKind Kind, string? Description = null)
{
    /// <summary>
    /// Shared instances for the two outcomes that carry no description. An Excluded result is
    /// constructed each time with its own description.
    /// </summary>
    public static readonly LoggingExcludeMatchResult NotExcluded = new(LoggingExcludeMatchKind.NotExcluded);
    public static readonly LoggingExcludeMatchResult Skipped = new(LoggingExcludeMatchKind.Skipped);
}
