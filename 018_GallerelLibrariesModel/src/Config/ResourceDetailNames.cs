/*
 * Holds eight string constants, each valued exactly as its own name, so code can name resource
 * detail fields without repeating literal strings.
 */
namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// 🔑 Provides a list of valid filter names of ResourceDetails.
    /// </summary>
    public static class ResourceDetailNames
    {
        /// <summary>
        /// These are const values copied into each assembly that uses them, so changing one needs
        /// those assemblies rebuilt.
        /// </summary>
        public const string StatusCode = "StatusCode";
        public const string Name = "Name";
        public const string Description = "Description";
        public const string MonitorAgent = "MonitorAgent";
        public const string Category = "Category";
        public const string Application = "Application";
        public const string LogText = "LogText";
        public const string ErrorCode = "ErrorCode";
    }
}
