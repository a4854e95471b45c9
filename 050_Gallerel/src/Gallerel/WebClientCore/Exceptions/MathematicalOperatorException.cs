/*
 * Exception that can carry an optional DisplayFieldType, which is set through the property because
 * no constructor takes it.
 */
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebClientCore.Exceptions;

public class MathematicalOperatorException : System.Exception
{
    public DisplayFieldType? DisplayFieldType { get; set; }

    public MathematicalOperatorException()
    { }

    public MathematicalOperatorException(string message)
        : base(message)
    { }

    public MathematicalOperatorException(string message, System.Exception inner)
        : base(message, inner)
    { }
}
