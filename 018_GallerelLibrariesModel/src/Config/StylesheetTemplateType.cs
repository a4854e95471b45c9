namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Represents the template format type for transform endpoints.
    /// </summary>
    public enum StylesheetTemplateType : byte
    {
        /// <summary>
        /// XSLT/XQuery template format (native .NET XslTransform API)
        /// </summary>
        XSLT = 0,

        /// <summary>
        /// Liquid template format (F#Plus.Data.LiquidParser NuGet package)
        /// </summary>
        Liquid = 1,
        DotLiquid = Liquid
    }
}
