/*
 * Holds the version strings for settings schema conversion: exact-match sets of accepted migration
 * and old-settings versions, plus one constant per schema step, with the highest version tied to
 * the encryption step.
 */
namespace Gallerel.Agent.MessageQueue
{
    public static class SettingsSchemaConversionVersions
    {
        public static readonly System.Collections.Generic.HashSet<string> AcceptedMigrationVersions = [
            "1.0.0",
            "1.0.1",
            "4.0.0",
        ];

        /// <summary>
        /// HashSet compares whole strings, so "3.1" and "3.1.0" are each listed.
        /// </summary>
        public static readonly System.Collections.Generic.HashSet<string> AcceptedOldSettingsVersions = [
            "3.1",
            "3.1.0",
        ];

        /// <summary>
        /// This points at SettingsEncryptionVersion, so a newer constant only becomes the highest
        /// once this line points to it.
        /// </summary>
        public static string HighestVersion => SettingsEncryptionVersion;

        public const string OldSettingsMigrationVersion = "3.1.0";
        public const string MigratedAppSettingsVersion = "4.0.1";
        public const string LazyLoadSchemaVersion = "4.0.2";
        public const string AnypointMqSpecificQueueTimeSpanSchemaVersion = "4.0.3";
        public const string EnsureMsmqListVersion = "4.1.0";
        public const string AutoForwardLevelVersion = "4.1.1";
        public const string SettingsEncryptionVersion = "9.0.0";
    }
}
