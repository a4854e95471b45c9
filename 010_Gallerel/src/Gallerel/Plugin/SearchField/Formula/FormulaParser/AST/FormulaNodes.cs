namespace Gallerel.Plugin.SearchField.Formula.FormulaParser.AST;

/// <summary>
/// A node of the parsed formula.
/// </summary>
public abstract class ASTNode
{
    public abstract ASTNodeKind Kind { get; }

    public FormulaLocation Location { get; set; }
}

/// <summary>
/// Start and end offsets of a node in the formula text.
/// </summary>
public class FormulaLocation
{
    public FormulaLocation(int start, int end)
    {
        Start = start;
        End = end;
    }

    public int Start { get; }

    public int End { get; }
}

/// <summary>
/// The whole formula: its definitions, whose values are concatenated.
/// </summary>
public class FormulaExpression : ASTNode
{
    public override ASTNodeKind Kind => ASTNodeKind.Expression;

    public List<ASTNode> Definitions { get; set; }
}

public class FormulaName : ASTNode
{
    public override ASTNodeKind Kind => ASTNodeKind.Name;

    public string Value { get; set; }
}

/// <summary>
/// An operation such as xpath('/a' body) with its parameters in order.
/// </summary>
public class FormulaOperationDefinition : ASTNode, INamedNode, IHasParametersNode
{
    public override ASTNodeKind Kind => ASTNodeKind.OperationDefinition;

    public FormulaName Name { get; set; }

    public List<ASTNode> Parameters { get; set; }
}

/// <summary>
/// The source body: the message body.
/// </summary>
public class FormulaBodyDefinition : ASTNode, INamedNode
{
    public override ASTNodeKind Kind => ASTNodeKind.Body;

    public FormulaName Name { get; set; }
}

/// <summary>
/// The source context('key'), contextKey('key') or context(regex('pattern')).
/// </summary>
public class FormulaContextDefinition : ASTNode, INamedNode, IHasParametersNode
{
    public override ASTNodeKind Kind => ASTNodeKind.Context;

    public FormulaName Name { get; set; }

    public List<ASTNode> Parameters { get; set; }
}

/// <summary>
/// The source field('name'): a value already extracted for the event.
/// </summary>
public class FormulaFieldDefinition : ASTNode, INamedNode, IHasParametersNode
{
    public override ASTNodeKind Kind => ASTNodeKind.Field;

    public FormulaName Name { get; set; }

    public List<ASTNode> Parameters { get; set; }
}

public abstract class FormulaValue : ASTNode
{
    public string Value { get; set; }
}

/// <summary>
/// A string, int, float or boolean literal, its kind given when it is made.
/// </summary>
public class FormulaScalarValue : FormulaValue
{
    private readonly ASTNodeKind _kind;

    public FormulaScalarValue(ASTNodeKind kind)
    {
        _kind = kind;
    }

    public override ASTNodeKind Kind => _kind;
}
