using System;

namespace Gallerel.Libraries.Plugins.Core.Alarms;

/// <summary>
/// Contain information about a product's status
/// </summary>
public class ProductStatus 
{
    /// <summary>
    /// True if the product is running a trial
    /// </summary>
    public bool IsTrial { get; set; }

    /// <summary>
    /// Gets or sets the UTC time when the Trial mode expires.
    /// </summary>
    public DateTime? ExpirationDate { get; set; }
}
