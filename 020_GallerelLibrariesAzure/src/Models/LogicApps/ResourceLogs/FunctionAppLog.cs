/*
 * Wraps a resource log record whose Properties.OriginalMessage is a text line of key='value'
 * pairs. The first read of FunctionAppLogMessageProperties (directly or through AzureId or
 * WorkflowRuntimeLogProperties) parses that text once and caches the result. Parsing uses a static
 * map from JsonProperty names to properties of FunctionAppLogMessageProperties; the first
 * constructor to find the map null builds it. Equality and hashing use the base record fields and
 * Properties, never the parsed values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.LogicApps.ResourceLogs;

public class FunctionAppLog : ResourceLogBase, IEquatable<FunctionAppLog>
{
    [JsonIgnore]
    private FunctionAppLogMessageProperties _functionAppLogMessageProperties;

    /// <summary>
    /// Sets _functionAppLogMessageProperties from OriginalMessage with values from Azure Logic Apps Standard Functions.
    /// </summary>
    private void SetFunctionAppLogMessageProperties()
    {
        var result = new FunctionAppLogMessageProperties();

        var originalMessage = Properties.OriginalMessage;
        // Get Message
        Properties.Message = Regex.Match(originalMessage, ".+?[\\.:]").Value;

        // Replace single quotes with double quotes in JSON
        originalMessage = Regex.Replace(originalMessage, "(='{)(.+?)(}',|$)", s =>
            s.Groups[1].Value + s.Groups[2].Value.Replace("'", "\"") + s.Groups[3].Value);

        // Catch all key=value pairs
        var matches = Regex.Matches(originalMessage, @"(?<key>\w+)='(?<value>.*?)'(,|$)", RegexOptions.IgnoreCase);

        foreach (Match match in matches)
        {
            var key = match.Groups["key"].Value;

            // Keys without a matching JsonProperty name are dropped without error.
            if (!PropertiesByJsonName.ContainsKey(key))
                continue;

            var property = PropertiesByJsonName[key];

            var value = match.Groups["value"].Value;

            // Special handling for Guids
            if (property.PropertyType == typeof (Guid))
            {
                try
                {
                    if (!string.IsNullOrEmpty(value))
                        property.SetValue(result, Guid.Parse(value));
                }

                catch (Exception ex)
                {
                    throw new Exception(
                        $"There is a problem to convert the guid with {key} with value: {value}. Property type name: {property.PropertyType.Name}.",
                        ex);
                }

                continue;
            }

            // A non-numeric value for an int or long property throws here without the wrapping
            // used elsewhere.
            if (property.PropertyType == typeof (string) || property.PropertyType == typeof (int) ||
                property.PropertyType == typeof (long))
                property.SetValue(result, Convert.ChangeType(value, property.PropertyType));

            // JsonProperty => JSON key within the value
            else
            {
                // Any other property type is read by parsing the value text as JSON of that type.
                try
                {
                    property.SetValue(result, JsonConvert.DeserializeObject(value, property.PropertyType));
                }
                catch (Exception ex)
                {
                    throw new Exception(
                        $"There is a problem to convert {key} with value: {value}. Property type name: {property.PropertyType.Name}.",
                        ex);
                }
            }
        }

        // The result is cached only after every pair succeeds; after a throw the field stays null
        // and the next read parses again.
        _functionAppLogMessageProperties = result;
    }

    public FunctionAppLog()
    {
        if (PropertiesByJsonName == null)
        {
            var propertiesByJsonName = new Dictionary<string, PropertyInfo>();

            // The attribute is matched by type name, and each such property must pass its JSON
            // name as the first constructor argument; a duplicate name makes Add throw.
            var properties = typeof (FunctionAppLogMessageProperties).GetProperties()
                .Where(v => v.CustomAttributes.Any(cv => cv.AttributeType.Name == "JsonPropertyAttribute"));

            foreach (var property in properties)
            {
                var customJsonPropertyName = (string)
                    property.CustomAttributes.First(cv => cv.AttributeType.Name == "JsonPropertyAttribute")
                        .ConstructorArguments[0].Value;

                propertiesByJsonName.Add(customJsonPropertyName, property);
            }

            PropertiesByJsonName = propertiesByJsonName;
        }
    }

    /// <summary>
    /// Reading this triggers the parse: ResourceId ".../sites/app" with FlowName "orders" gives
    /// ".../sites/app/workflows/orders".
    /// </summary>
    [JsonIgnore]
    public string AzureId => ResourceId + "/workflows/" + FunctionAppLogMessageProperties.FlowName;

    private static Dictionary<string, PropertyInfo> PropertiesByJsonName { get; set; }

    [JsonProperty("properties")]
    public FunctionAppLogProperties Properties { get; set; }

    /// <summary>
    /// Passes through the parsed Properties; the setter discards any assigned value.
    /// </summary>
    [JsonIgnore]
    public WorkflowRuntimeLogProperties WorkflowRuntimeLogProperties
    {
        get => FunctionAppLogMessageProperties.Properties;
        set { }
    }

    /// <summary>
    ///     Access all properties directly. Do not use Properties.
    ///     Will also construct properties if empty.
    /// </summary>
    [JsonIgnore]
    public FunctionAppLogMessageProperties FunctionAppLogMessageProperties
    {
        get
        {
            // Properties and its OriginalMessage must be set before the first read, since the
            // regex calls need a non-null input.
            if (_functionAppLogMessageProperties == null)
                SetFunctionAppLogMessageProperties();

            return _functionAppLogMessageProperties;
        }
    }

    public bool Equals(FunctionAppLog other)
    {
        return other != null &&
               Time == other.Time &&
               ResourceId == other.ResourceId &&
               Category == other.Category &&
               Level == other.Level &&
               OperationName == other.OperationName &&
               EqualityComparer<FunctionAppLogProperties>.Default.Equals(Properties, other.Properties);
    }

    /// <summary>
    /// Folds the same six fields as Equals, so equal instances get equal hashes.
    /// </summary>
    public override int GetHashCode()
    {
        var hashCode = 1300325584;
        hashCode = hashCode * -1521134295 + Time.GetHashCode();
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ResourceId);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Category);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Level);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(OperationName);
        hashCode = hashCode * -1521134295 + EqualityComparer<FunctionAppLogProperties>.Default.GetHashCode(Properties);
        return hashCode;
    }
}
