namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// 🔑 Describes values for static SearchField expressions.
/// </summary>
public enum StaticSearchFieldExpressionTypeId
{
    /// <summary>
    /// 🔘 Value refers to a Context property or SearchField.
    /// </summary>
    ContextKey = 1
}
