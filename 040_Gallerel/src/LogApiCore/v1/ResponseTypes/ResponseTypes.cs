/*
 * Plain response records that each pair an integer enum value with its name, so clients receive
 * both the number and its readable label.
 */
namespace Gallerel.LogApiCore.v1.ResponseTypes
{
    public class LogEventEndPointTypeEnumName
    {
        public int EndPointTypeId { get; set; }

        public string EnumName { get; set; }
    }

    public class LogEventEndPointDirectionEnumName
    {
        public int EndPointDirection { get; set; }

        public string EnumName { get; set; }
    }

    public class LogEventEventDirectionEnumName
    {
        /// <summary>
        /// Unlike the other two records, this value is nullable, so an event may carry no
        /// direction.
        /// </summary>
        public int? EventDirection { get; set; }

        public string EnumName { get; set; }
    }
}
