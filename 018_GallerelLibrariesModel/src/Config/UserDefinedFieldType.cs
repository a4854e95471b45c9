namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// 🔑 Describes roles for User Defined Fields.
/// </summary>
public enum UserDefinedFieldType
{
    /// <summary>
    /// 🔘 Indicates if using XPath expression
    /// </summary>
    Xpath = 1,

    /// <summary>
    /// 🔘  Indicates if using Regular Expression
    /// </summary>
    RegExp = 2,
}
