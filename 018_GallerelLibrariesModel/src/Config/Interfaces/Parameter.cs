namespace Gallerel.Libraries.Model.Config.Interfaces;

/// <summary>
/// Represents a configuration parameter by defining its key, value, data type, and description.
/// </summary>
/// <remarks>Parameter is an abstract base class intended to be inherited by concrete parameter
/// types. It provides standard properties for storing parameter details that are commonly used in configuration
/// scenarios.</remarks>
public abstract class Parameter : ConfigCreatedChangedItem, IParameter
{
    /// <summary>
    /// Gets or sets the unique key used to identify this instance within the application.
    /// </summary>
    public string Key { get; set; }

    /// <summary>
    /// Gets or sets the value associated with this instance.
    /// </summary>
    public string Value { get; set; }

    /// <summary>
    /// Gets or sets the data type associated with the current parameter or value.
    /// </summary>
    public string DataType { get; set; }

    /// <summary>
    /// Gets or sets the description of the item or parameter.
    /// </summary>
    public string Description { get; set; }
}
