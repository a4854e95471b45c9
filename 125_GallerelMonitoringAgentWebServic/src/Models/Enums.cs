/*
 * Holds the category display names and the small enums of the agent. DataSetHelper.GetColor
 * matches all six DefaultColors values to RGB triples.
 */
namespace Gallerel.MonitoringAgent.WebServices.Models
{
    public static class WebServicesCategoryName
    {
        /// <summary>
        /// These are the same strings that CategoriesHelper assigns as Name values.
        /// </summary>
        public const string WEBSERVICE = "Web Service";
        public const string CERTIFICATE = "Web Service - Certificate";
    }

    public enum DefaultColors
    {
        Blue,
        Gray,
        LightGray,
        Green,
        Yellow,
        Red
    }

    public enum ExpressionType
    {
        RegEx,
        RegExIsMatch,
        XPath,
        JsonPath
    }

    public enum GraphType
    {
        Line,
        Bar,
        Pie
    }

    public enum LogicalOperator
    {
        AND,
        OR
    }

    public enum SourceType
    {
        File,
        Store,
        Input
    }
}
