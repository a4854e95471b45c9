/*
 * Exception that can carry an optional DisplayFieldType and search field id, both null unless they
 * are set after construction.
 */
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebClientCore.Exceptions;

public class SearchFieldException : System.Exception
{
    public DisplayFieldType? DisplayFieldType { get; set; }
    public int? SearchFieldId { get; set; }

    public SearchFieldException()
    { }

    public SearchFieldException(string message)
        : base(message)
    { }

    public SearchFieldException(string message, System.Exception inner)
        : base(message, inner)
    { }
}
