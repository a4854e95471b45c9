namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// 🔑 Represents known SearchField data types for internal consumption.
/// These values align with the standardized data type list in appsettings.json SearchFields.DataTypes
/// </summary>
public enum KnownSearchFieldDataTypes
{
    /// <summary>
    /// 🔘 Text data type (nvarchar, up to 4000 characters) - Used for Context properties, JSON paths, XPath expressions
    /// </summary>
    Text = 1,

    /// <summary>
    /// 🔘 Integer data type (Int32) - Used for whole numbers, counts, quantities
    /// </summary>
    Integer = 2,

    /// <summary>
    /// 🔘 Long Integer data type (Int64) - Used for large whole numbers
    /// </summary>
    LongInteger = 3,

    /// <summary>
    /// 🔘 Real Number with 2 Decimals data type (Decimal(19,2)) - Used for decimal numbers, fees, prices, monetary values
    /// </summary>
    RealNumberWith2Decimals = 4,

    /// <summary>
    /// 🔘 GUID data type (uniqueidentifier) - Used for unique identifiers, IDs, correlation IDs
    /// </summary>
    GUID = 5,

    /// <summary>
    /// 🔘 Double data type (Float/Real) - Used for floating-point numbers, scientific calculations
    /// </summary>
    Double = 6,

    /// <summary>
    /// 🔘 DateTime with Offset data type (DateTime) - Used for dates with timezone information, timestamps
    /// </summary>
    DateTimeWithOffset = 7,

    /// <summary>
    /// 🔘 Bitwise (Integer) data type (Int32) - Used for flag fields where each bit represents a state (e.g., pub/sub flags, permission flags).
    /// Supports "Flag is set" / "Flag is not set" operator pairs evaluated via bitwise AND.
    /// </summary>
    BitwiseInteger = 8,
    DateTime = DateTimeWithOffset,
    Int = Integer,
    Long = LongInteger,
    Guid = GUID,
    Float = RealNumberWith2Decimals,
}
