/*
 * Adds an action tracking id to the base correlation and gives value equality over both ids, with
 * a hash built from the same two strings so equal instances hash alike.
 */
namespace Gallerel.Libraries.Azure.Models.LogicApps.Common;

using System.Collections.Generic;

using Newtonsoft.Json;

/// <summary>
/// Action Correlation POCO.
/// </summary>
public class ActionCorrelation : Correlation
{
    /// <summary>
    /// Gets or sets the action tracking identifier.
    /// </summary>
    [JsonProperty("actionTrackingId")]
    public string ActionTrackingId { get; set; }

    public override bool Equals(object obj)
    {
        // A plain Correlation, or any other type, casts to null here, so it never equals an
        // ActionCorrelation.
        return Equals(obj as ActionCorrelation);
    }

    public bool Equals(ActionCorrelation other)
    {
        return other != null &&
               this.ClientTrackingId == other.ClientTrackingId &&
               this.ActionTrackingId == other.ActionTrackingId;
    }

    public override int GetHashCode()
    {
        var hashCode = 35129533;
        // A null id hashes to 0, so instances with null ids still hash consistently with Equals.
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ClientTrackingId);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ActionTrackingId);
        return hashCode;
    }
}  
