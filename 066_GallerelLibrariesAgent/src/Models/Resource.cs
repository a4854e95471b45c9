using System.ComponentModel.DataAnnotations;

using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Libraries.Agent.Models;

/// <summary>
/// Represents a resource.
/// </summary>
public class Resource
{
    /// <summary>
    /// Gets or sets the name of the resource.
    /// </summary>
    /// <value>The name of the resource.</value>
    [Required(AllowEmptyStrings = false, ErrorMessage = "Name is required.")]
    public required string Name { get; set; }

    /// <summary>
    /// Gets or sets the description of the resource.
    /// </summary>
    /// <value>The description of the resource.</value>
    public string? Description { get; set; }

    /// <summary>
    /// Gets or sets the category ID of the resource. Use the Category ID that is required, see documentation for the Gallerel.Agent product.
    /// </summary>
    public int CategoryId { get; set; }

    // Application information

    /// <summary>
    /// Gets or sets the application ID of the resource.
    /// </summary>
    public int? ApplicationId { get; set; }

    /// <summary>
    /// Gets or sets the application of the resource.
    /// </summary>
    public string? Application { get; set; }

    /// <summary>
    /// Gets or sets the application description of the resource.
    /// </summary>
    public string? ApplicationDescription { get; set; }

    // Check-level data
    /// <summary>
    /// Gets or sets the status code of the resource.
    /// </summary>
    /// <value>The status code of the resource.</value>
    [Required(ErrorMessage = "StatusCode is required.")]
    public required ResourceStatusCodeDto StatusCode { get; set; }

    /// <summary>
    /// Gets or sets the text log of the resource.
    /// </summary>
    /// <value>The text log of the resource.</value>
    public string? LogText { get; set; }

    /// <summary>
    /// Gets or sets the error code of the resource.
    /// </summary>
    public int ErrorCode { get; set; }

    /// <summary>
    /// Gets or sets when (UTC) RemoveStaleResourcesBackgroundService removes the resource unless it
    /// is reported again; null keeps it.
    /// </summary>
    public DateTime? DeleteAfter { get; set; }
}
