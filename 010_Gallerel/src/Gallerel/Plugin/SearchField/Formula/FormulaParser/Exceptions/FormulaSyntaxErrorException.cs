namespace Gallerel.Plugin.SearchField.Formula.FormulaParser.Exceptions;

/// <summary>
/// A formula that cannot be parsed; the message names the line and column, e.g.
/// "Syntax Error Formula (1:6) Expected (, found EOF".
/// </summary>
public class FormulaSyntaxErrorException : Exception
{
    public FormulaSyntaxErrorException(string description, ISource source, int location)
        : base($"Syntax Error {source.Name} ({new Location(source, location).Line}:{new Location(source, location).Column}) {description}")
    {
        Description = description;
    }

    public string Description { get; }
}
