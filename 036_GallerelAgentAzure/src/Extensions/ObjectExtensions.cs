using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.Azure.Extensions;

/// <summary>
/// Extension methods for dictionary and object conversions.
/// </summary>
public static class ObjectExtensions
{
    /// <summary>
    /// Maps a dictionary with string keys and object values to a strongly-typed object.
    /// Uses JSON serialization to perform the conversion.
    /// </summary>
    /// <typeparam name="T">The target type to convert to.</typeparam>
    /// <param name="dictionary">The dictionary to convert.</param>
    /// <returns>An instance of T populated with values from the dictionary, or null if conversion fails.</returns>
    /// <example>
    /// var dict = new Dictionary&lt;string, object&gt; { {"Name", "Sample"}, {"Age", 25} };
    /// var person = dict.ToObject&lt;Person&gt;();
    /// </example>
    public static T? ToObject<T>(this IDictionary<string, object> dictionary) where T : class
    {
        // Null or empty input gives null, not an instance with default property values.
        if (dictionary == null || dictionary.Count == 0)
        {
            return null;
        }

        // Values are serialized by their runtime type. Case-insensitive binding lets a "name" key
        // fill a Name property.
        var json = JsonSerializer.Serialize(dictionary);
        return JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true
        });
    }

    /// <summary>
    /// Maps a dictionary with string keys and string values to a strongly-typed object.
    /// Uses JSON serialization to perform the conversion.
    /// </summary>
    /// <typeparam name="T">The target type to convert to.</typeparam>
    /// <param name="dictionary">The dictionary to convert.</param>
    /// <returns>An instance of T populated with values from the dictionary, or null if conversion fails.</returns>
    /// <example>
    /// var dict = new Dictionary&lt;string, string&gt; { {"Name", "John"}, {"Age", "25"} };
    /// var person = dict.ToObject&lt;Person&gt;();
    /// </example>
    public static T? ToObject<T>(this IDictionary<string, string> dictionary) where T : class
    {
        if (dictionary == null || dictionary.Count == 0)
        {
            return null;
        }

        // Every value is written as a JSON string, so "Age" = "25" reaches the deserializer as a
        // string token, not a number.
        var json = JsonSerializer.Serialize(dictionary);
        return JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            NumberHandling = JsonNumberHandling.AllowReadingFromString
        });
    }

    /// <summary>
    /// Converts an object to a dictionary by reflecting over its properties.
    /// </summary>
    /// <param name="source">The object to convert.</param>
    /// <param name="includeNullValues">Whether to include properties with null values.</param>
    /// <returns>A dictionary with property names as keys and property values as values.</returns>
    /// <example>
    /// var person = new Person { Name = "Sample", Age = 30 };
    /// var dict = person.AsDictionary();
    /// </example>
    public static Dictionary<string, object?> AsDictionary(this object source, bool includeNullValues = true)
    {
        // Null values are kept by default here, whereas AsDictionaryOfStrings drops them by
        // default.
        if (source == null)
        {
            return [];
        }

        // Includes inherited properties. A property hidden with "new" appears twice, and assigning
        // by key lets the later one overwrite instead of throwing on a duplicate key.
        var properties = source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
        var result = new Dictionary<string, object?>();

        foreach (var property in properties)
        {
            if (property.CanRead)
            {
                // Indexers are among the properties, and GetValue without an index throws for
                // them. They are skipped here along with getters that throw.
                try
                {
                    var value = property.GetValue(source);
                    if (includeNullValues || value != null)
                    {
                        result[property.Name] = value;
                    }
                }
                catch
                {
                    // Skip properties that cannot be read
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Converts an object to a dictionary with string values by reflecting over its properties.
    /// </summary>
    /// <param name="source">The object to convert.</param>
    /// <param name="includeNullValues">Whether to include properties with null values as empty strings.</param>
    /// <returns>A dictionary with property names as keys and property values converted to strings as values.</returns>
    /// <example>
    /// var person = new Person { Name = "Sample", Age = 30 };
    /// var dict = person.AsDictionaryOfStrings();
    /// </example>
    public static Dictionary<string, string?> AsDictionaryOfStrings(this object source, bool includeNullValues = false)
    {
        if (source == null)
        {
            return [];
        }

        var properties = source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
        var result = new Dictionary<string, string?>();

        foreach (var property in properties)
        {
            if (property.CanRead)
            {
                try
                {
                    var value = property.GetValue(source);
                    if (value != null)
                    {
                        // ToString uses the current culture for numbers and dates, so 1.5 may
                        // become "1,5".
                        result[property.Name] = value.ToString() ?? string.Empty;
                    }
                    else if (includeNullValues)
                    {
                        // A null and an empty string both end up as "", so the two cannot be told
                        // apart afterwards.
                        result[property.Name] = string.Empty;
                    }
                }
                catch
                {
                    // Skip properties that cannot be read
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Creates a deep clone of an object using JSON serialization.
    /// </summary>
    /// <typeparam name="T">The type of object to clone.</typeparam>
    /// <param name="source">The object to clone.</param>
    /// <returns>A deep clone of the source object.</returns>
    /// <example>
    /// var original = new Person { Name = "Neo", Age = 30 };
    /// var clone = original.DeepClone();
    /// </example>
    public static T? DeepClone<T>(this T source) where T : class
    {
        if (source == null)
        {
            return null;
        }

        // Serialization uses the static type T, so members that exist only on a derived runtime
        // type are lost. With default options only public properties are copied, and reference
        // cycles throw.
        var json = JsonSerializer.Serialize(source);
        return JsonSerializer.Deserialize<T>(json);
    }

    /// <summary>
    /// Checks if an object is null or has default value.
    /// </summary>
    /// <typeparam name="T">The type of the object.</typeparam>
    /// <param name="value">The value to check.</param>
    /// <returns>True if the value is null or default, false otherwise.</returns>
    public static bool IsNullOrDefault<T>(this T value)
    {
        if (value == null)
        {
            return true;
        }

        var type = typeof(T);
        // A non-null reference is never default, even an empty string.
        if (!type.IsValueType)
        {
            return false;
        }

        // Value types compare against their default: 0, false and Guid.Empty give true. An int?
        // holding 0 gives false because its default is null.
        return EqualityComparer<T>.Default.Equals(value, default);
    }

    /// <summary>
    /// Gets a property value by name using reflection.
    /// </summary>
    /// <param name="source">The source object.</param>
    /// <param name="propertyName">The name of the property.</param>
    /// <returns>The property value, or null if not found.</returns>
    /// <example>
    /// var person = new Person { Name = "Neo" };
    /// var name = person.GetPropertyValue&lt;string&gt;("Name");
    /// </example>
    public static T? GetPropertyValue<T>(this object source, string propertyName)
    {
        if (source == null || string.IsNullOrWhiteSpace(propertyName))
        {
            return default;
        }

        // The lookup is case-sensitive, so "name" does not find Name.
        var property = source.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
        if (property == null || !property.CanRead)
        {
            return default;
        }

        try
        {
            var value = property.GetValue(source);
            if (value is T typedValue)
            {
                return typedValue;
            }

            // Converts IConvertible values, such as int 25 to "25" or to long 25. Any failure
            // returns default, which looks the same as a stored default value.
            return value == null ? default : (T?)Convert.ChangeType(value, typeof(T));
        }
        catch
        {
            return default;
        }
    }

    /// <summary>
    /// Sets a property value by name using reflection.
    /// </summary>
    /// <param name="target">The target object.</param>
    /// <param name="propertyName">The name of the property.</param>
    /// <param name="value">The value to set.</param>
    /// <returns>True if the property was set successfully, false otherwise.</returns>
    public static bool SetPropertyValue(this object target, string propertyName, object? value)
    {
        if (target == null || string.IsNullOrWhiteSpace(propertyName))
        {
            return false;
        }

        var property = target.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
        if (property == null || !property.CanWrite)
        {
            return false;
        }

        try
        {
            if (value == null)
            {
                // For a non-nullable value-type property, reflection stores its default (for
                // example 0), and true is still returned.
                property.SetValue(target, null);
                return true;
            }

            if (property.PropertyType.IsAssignableFrom(value.GetType()))
            {
                property.SetValue(target, value);
                return true;
            }

            // For example, "42" set on an int property stores 42. A failed conversion returns
            // false and leaves the property unchanged.
            var convertedValue = Convert.ChangeType(value, property.PropertyType);
            property.SetValue(target, convertedValue);
            return true;
        }
        catch
        {
            return false;
        }
    }
}
