/*
 * Holds an error code and message and gives value equality over both, so errors deserialized
 * separately compare equal when their text matches.
 */
namespace Gallerel.Libraries.Azure.Models.LogicApps.Common;

using System;
using System.Collections.Generic;

using Newtonsoft.Json;

/// <summary>
/// Simple Error POCO.
/// </summary>
public class SimpleError : IEquatable<SimpleError>
{
    /// <summary>
    /// Gets or sets the code.
    /// </summary>
    [JsonProperty("code")]
    public string Code { get; set; }

    /// <summary>
    /// Gets or sets the message.
    /// </summary>
    [JsonProperty("message")]
    public string Message { get; set; }

    public override bool Equals(object obj)
    {
        return Equals(obj as SimpleError);
    }

    public bool Equals(SimpleError other)
    {
        // Both fields compare ordinally and case-sensitively, and null equals null.
        return other != null &&
               this.Code == other.Code &&
               this.Message == other.Message;
    }

    public override int GetHashCode()
    {
        var hashCode = -1809243720;
        // Each step multiplies the running value by the same constant and adds the next field's
        // hash, so field order changes the result, and null fields add 0.
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Code);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Message);
        return hashCode;
    }
}
