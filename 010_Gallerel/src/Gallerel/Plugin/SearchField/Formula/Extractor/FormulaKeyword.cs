using Gallerel.Plugin.SearchField.Formula.FormulaParser.AST;

namespace Gallerel.Plugin.SearchField.Formula.Extractor;

/// <summary>
/// A source or operation name of the formula language, its group and, for an operation, its type.
/// </summary>
public class FormulaKeyword
{
    public FormulaKeyword(string value, FormulaOperationTypeGroup group, FormulaOperationType? type = null)
    {
        Value = value;
        Group = group;
        Type = type;
    }

    public string Value { get; }

    public FormulaOperationTypeGroup Group { get; }

    public FormulaOperationType? Type { get; }
}
