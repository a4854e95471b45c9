namespace Gallerel.Plugin.SearchField.Formula.FormulaParser.Cache;

/// <summary>
/// Contract for a lexeme cache.
/// </summary>
public interface ILexemeCache
{
    /// <summary>
    /// Gets or adds a name.
    /// </summary>    
    string GetName(string source, int start, int end);

    /// <summary>
    /// Gets or adds a int.
    /// </summary>    
    string GetInt(string source, int start, int end);

    /// <summary>
    /// Clears the values of the lexeme Cache.
    /// </summary>
    void Clear();
}
