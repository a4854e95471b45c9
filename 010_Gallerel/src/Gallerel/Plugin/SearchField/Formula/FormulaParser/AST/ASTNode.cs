using Gallerel.Plugin.SearchField.Formula.FormulaParser;

namespace Gallerel.Plugin.SearchField.Formula.FormulaParser.AST;

/// <summary>
/// The kind of node is defined by a string value.
/// </summary>
public enum ASTNodeKind
{
    Expression = 0,
    OperationDefinition = 1,
    Body = 2,
    Context = 3,
    Field = 4,
    IntValue = 5,
    FloatValue = 6,
    StringValue = 7,
    BooleanValue = 8,
    Name = 9,
}

/// <summary>
/// Implemented by nodes that carry a formula name.
/// </summary>
public interface INamedNode
{
    FormulaName Name { get; set; }
}

/// <summary>
/// Implemented by nodes that take an ordered list of argument nodes.
/// </summary>
public interface IHasParametersNode
{
    List<ASTNode> Parameters { get; set; }
}

/// <summary>
/// The name of the formula
/// </summary>
public enum FormulaOperationType
{
    // Get from Context
    XPath,
    XPath2,
    JsonPath,
    JsonPathKey,
    RegEx,
    RegExGroup,
    Csv,
    // Math
    Count,
    Sum,
    Length,
    Min,
    Max,
    // Convert
    Base64Decode,
    Base64Encode,
    ToLowerCase,
    ToUpperCase,
    // Logic
    Equal,
    EndsWith,
    NotEqual,
    StartsWith,
    // Alter
    Replace,
    Substring,
    Concat,
    ConvertEncoding,
    RemoveBom,
    Average,
    IsNull,
    // Lookup
    SqlLookUp,
    ReplaceRegex
}

public enum FormulaOperationTypeGroup
{
    Extract,
    Math,
    Convert,
    Logical,
    ExtractComplex,
    Alter,
    String,
    Source
}
