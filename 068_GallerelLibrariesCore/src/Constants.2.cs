/*
 * Holds the config database connection-string name. Using the older name constant is a compile
 * error, not a warning.
 */
namespace Gallerel.Libraries.Core
{
    public static class Constants
    {
        [System.Obsolete("Use GallerelConfigDatabaseConnectionStringName", true)]
        public const string IMConfigConnectionStringName = "IMConfig";

        public const string GallerelConfigDatabaseConnectionStringName = "GallerelConfig";
    }
}
