/*
 * Wraps a client tracking id and treats two instances as equal when those ids match, hashing only
 * that id so equal objects always hash alike.
 */
namespace Gallerel.Libraries.Azure.Models.LogicApps.Common;

using System;
using System.Collections.Generic;

using Newtonsoft.Json;

/// <summary>
/// Correlation POCO.
/// </summary>
public class Correlation : IEquatable<Correlation>
{
    /// <summary>
    /// Gets or sets the client tracking identifier.
    /// </summary>
    [JsonProperty("clientTrackingId")]
    public string ClientTrackingId { get; set; }

    public override bool Equals(object obj)
    {
        return Equals(obj as Correlation);
    }

    public bool Equals(Correlation other)
    {
        // Ordinal string comparison: two null ids count as equal, and a null other never does.
        return other != null &&
               this.ClientTrackingId == other.ClientTrackingId;
    }

    public override int GetHashCode()
    {
        var hashCode = 35129533;
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ClientTrackingId);
        return hashCode;
    }
}
