using System;
using System.Collections.Generic;

using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.LogicApps.ResourceLogs;

/// <summary>
/// POCO for the properties of a message contained in a Function App action payload fetched from the Azure Storage Container blob.
/// Not to be confused with <see cref="FunctionAppLogMessageProperties"/>,
/// which is a POCO for the <see cref="FunctionAppLogMessage.Message"/> exposed by Azure Log Analytics,
/// as returned by the Azure Management (ARM) Query REST API endpoint.
/// </summary>
public class FunctionAppLogProperties : IEquatable<FunctionAppLogProperties>
{
    /// <summary>
    /// Gets or sets the name of the application.
    /// </summary>
    [JsonProperty("appName")]
    public string AppName { get; set; }

    /// <summary>
    /// Gets or sets the category.
    /// </summary>
    [JsonProperty("category")]
    public string Category { get; set; }

    /// <summary>
    /// Gets or sets the event identifier.
    /// </summary>
    [JsonProperty("eventId")]    
    public int? EventId { get; set; }

    /// <summary>
    /// Gets or sets the name of the event.
    /// </summary>
    [JsonProperty("eventName")]
    public string EventName { get; set; }

    /// <summary>
    /// Gets or sets the name of the function.
    /// </summary>
    [JsonProperty("functionName")]
    public string FunctionName { get; set; }

    /// <summary>
    /// Gets or sets the host instance identifier.
    /// </summary>
    [JsonProperty("hostInstanceId")]
    public string HostInstanceId { get; set; }

    /// <summary>
    /// Gets or sets the host version.
    /// </summary>
    [JsonProperty("hostVersion")]
    public string HostVersion { get; set; }

    /// <summary>
    /// Gets or sets the message (log = trace) level.
    /// Example values: Warning, Trace, Information.
    /// </summary>
    [JsonProperty("level")]
    public string Level { get; set; }

    /// <summary>
    /// Gets or sets the level (log = trace) identifier.
    /// </summary>
    [JsonProperty("levelId")]
    public int LevelId { get; set; }

    /// <summary>
    /// Gets or sets a normalized version of the message that replaces individual argument placeholders (GUIDs) with "[GUID]" .
    /// </summary>
    public string Message { get; set; }

    /// <summary>
    /// Gets or sets the message.
    /// </summary>
    [JsonProperty("message")]
    public string OriginalMessage { get; set; }

    /// <summary>
    /// Gets or sets the process identifier.
    /// </summary>
    [JsonProperty("processId")]
    public int ProcessId { get; set; }

    /// <summary> 
    /// Gets or sets the role instance value.
    /// </summary>
    [JsonProperty("roleInstance")]
    public string RoleInstance { get; set; }

    /// <summary>
    /// Determine equality.
    /// </summary>
    /// <param name="obj">Object to determine equality of.</param>
    /// <returns>True if equal, False otherwise.</returns>
    public override bool Equals(object obj)
    {
        // The cast yields null for any other type, so comparing with a
        // non-FunctionAppLogProperties object returns false.
        return Equals(obj as FunctionAppLogProperties);
    }

    /// <summary>
    /// Determine equality using another instance of the same object.
    /// </summary>
    /// <param name="other">Object to determine equality of.</param>
    /// <returns>True if equal, False otherwise.</returns>
    public bool Equals(FunctionAppLogProperties other)
    {
        // Every property takes part, so both the normalized Message and the OriginalMessage must
        // match. Two entries that differ only in a GUID in the original text are therefore
        // unequal. String comparison is ordinal and case-sensitive, and two null strings are
        // equal.
        return other != null &&
               AppName == other.AppName &&
               Category == other.Category &&
               EventId == other.EventId &&
               EventName == other.EventName &&
               FunctionName == other.FunctionName &&
               HostInstanceId == other.HostInstanceId &&
               HostVersion == other.HostVersion &&
               Level == other.Level &&
               LevelId == other.LevelId &&
               Message == other.Message &&
               OriginalMessage == other.OriginalMessage &&
               ProcessId == other.ProcessId &&
               RoleInstance == other.RoleInstance;
    }

    /// <summary>
    /// Get a hash code.
    /// </summary>
    /// <returns>The hash code.</returns>
    public override int GetHashCode()
    {
        // The hash combines exactly the properties compared in Equals, so equal instances always
        // hash alike. Adding a property to Equals without adding it here keeps that rule. Adding
        // it here but not to Equals breaks it.
        var hashCode = 1365843880;
        // EqualityComparer handles null, so a null string hashes to a fixed value instead of
        // throwing.
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(AppName);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Category);
        // A null EventId hashes consistently, so two null EventIds hash alike and also compare
        // equal.
        hashCode = hashCode * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(EventId);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(EventName);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(FunctionName);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(HostInstanceId);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(HostVersion);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Level);
        hashCode = hashCode * -1521134295 + EqualityComparer<int>.Default.GetHashCode(LevelId);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Message);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(OriginalMessage);
        hashCode = hashCode * -1521134295 + EqualityComparer<int>.Default.GetHashCode(ProcessId);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(RoleInstance);
        // Integer overflow wraps in the default unchecked context, so large intermediate products
        // are expected.
        return hashCode;
    }
}
