namespace Gallerel.Libraries.Model.Config.Interfaces;

/// <summary>
/// Key-value parameter with a data type kept as a string beside the value.
/// </summary>
public abstract class Parameter : ConfigCreatedChangedItem, IParameter
{
    /// <summary>
    /// Key
    /// </summary>
    public string Key { get; set; }

    /// <summary>
    /// Value
    /// </summary>
    public string Value { get; set; }

    /// <summary>
    /// Data type for Value
    /// </summary>
    public string DataType { get; set; }

    /// <summary>
    /// Description for the parameter
    /// </summary>
    public string Description { get; set; }
}
