namespace Gallerel.Agent.NonEvents.Models;

/// <summary>
/// Lightweight result of an ignore-date match. Captures the source-JSON template the operator authored
/// (e.g. <c>3th TU mo,tue,we,th,fr</c>) alongside the actual calendar date it resolved to in a given
/// reference year. Used when the grace window or holiday calendar excludes an endpoint so operators
/// can see exactly which row fired the exclusion (v7.0.3+ transparency surfaces).
/// </summary>
/// <param name="Template">The matched template literal from the ignore-dates configuration.</param>
/// <param name="Resolved">The concrete <see cref="DateTime"/> the template resolves to in the reference year.</param>
public readonly record struct IgnoreDateMatch(string Template, DateTime Resolved);
