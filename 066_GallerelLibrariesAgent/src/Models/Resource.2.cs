/*
 * Holds the mutable state of one resource: Name and StatusCode must be set at initialization, and
 * the other members are optional, defaulting to null or zero.
 */
namespace Gallerel.Libraries.Agent.Models;

using Gallerel.Libraries.Agent.Dtos.Monitoring;

public class Resource
{
    public required string Name { get; set; }

    public string? Description { get; set; }
    public int CategoryId { get; set; }
    public int? ApplicationId { get; set; }
    public string? Application { get; set; }
    public string? ApplicationDescription { get; set; }
    public required ResourceStatusCodeDto StatusCode { get; set; }
    public string? LogText { get; set; }
    public int ErrorCode { get; set; }
}
