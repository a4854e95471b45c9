namespace Gallerel.Plugin.SearchField.Formula.FormulaParser;

/// <summary>
/// Interface to represent A GraphQL source file
/// </summary>
public interface ISource
{
    /// <summary>
    /// Gets the body of the source file.
    /// </summary>
    string Body { get; set; }

    /// <summary>
    /// Gets the name of the source file.
    /// </summary>
    string Name { get; set; }
}
