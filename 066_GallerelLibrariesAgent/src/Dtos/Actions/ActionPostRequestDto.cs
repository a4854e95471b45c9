/*
 * Request body for an action: resource, application and category names must be set, while Data is
 * optional.
 */
using System.Diagnostics.CodeAnalysis;

namespace Gallerel.Libraries.Agent.Dtos.Actions;

[ExcludeFromCodeCoverage(Justification = "Dto class")]
public class ActionPostRequestDto
{
    public required string ResourceName { get; set; }

    public required string ApplicationName { get; set; }

    public required string CategoryName { get; set; }

    public string? Data { get; set; }
}
