/*
 * Checks application configuration and reports each problem as a ConfigurationErrorsException.
 * VerifyIfSettingsFileExists reads a file path from appSettings under the given key and confirms
 * the file is on disk. GetAndVerifyConnectionString looks up a named connection string and rejects
 * a missing or blank entry. It then passes the entry to IsConnectionStringValid for a syntax check
 * and returns the raw string.
 */
using System;
using System.Configuration;
using System.Data.Common;
using System.IO;

namespace Gallerel.Libraries.Service.Validate
{
    public static class SettingsFileValidate
    {
        public static void VerifyIfSettingsFileExists(string appSettingsKeyName)
        {
            // The blank check comes first so File.Exists below is never handed a null or
            // whitespace path.
            if (String.IsNullOrWhiteSpace(ConfigurationManager.AppSettings[appSettingsKeyName]))
            {
                //-----------------------------------
                // App.config is corrupt
                //-----------------------------------

                throw new ConfigurationErrorsException($"AppSettings Key '{appSettingsKeyName}' is missing");
            }

            // File.Exists returns false rather than throwing for malformed or unreadable paths, so
            // those are also reported as a missing file.
            if (!File.Exists(ConfigurationManager.AppSettings[appSettingsKeyName].ToString()))
            {
                //-----------------------------------
                // Settings file is missing
                //-----------------------------------

                throw new ConfigurationErrorsException($"File '{ConfigurationManager.AppSettings[appSettingsKeyName]}' for AppSettings with Key '{appSettingsKeyName}' is missing");
            }
        }

        public static string GetAndVerifyConnectionString(string name)
        {
            // The indexer returns null for an unknown name, which the test below reports the same
            // way as a blank value.
            var connectionStringSettings = ConfigurationManager.ConnectionStrings[name];

            if (connectionStringSettings == null || String.IsNullOrWhiteSpace(connectionStringSettings.ConnectionString))
            {
                //-----------------------------------
                // ConnectionString is missing
                //-----------------------------------

                throw new ConfigurationErrorsException($"ConnectionString with Name '{name}' is missing or is empty");
            }

            // Only the syntax is checked; no connection is opened, so an unreachable server still
            // passes.
            if (!IsConnectionStringValid(connectionStringSettings, out var error))
            {
                //-----------------------------------
                // ConnectionString is corrupt
                //-----------------------------------

                throw new ConfigurationErrorsException($"ConnectionString with Name '{name}' contains error(s) '{error}'");
            }

            return connectionStringSettings.ConnectionString;
        }

        /// <summary>
        /// Parsing with the provider-neutral DbConnectionStringBuilder checks only key=value
        /// syntax, and the parser's message is returned through error. A null settings object also
        /// lands in the catch and yields false.
        /// </summary>
        public static bool IsConnectionStringValid(ConnectionStringSettings connectionStringSettings, out string error)
        {
            try
            {
                DbConnectionStringBuilder csBuilder = new DbConnectionStringBuilder();
                csBuilder.ConnectionString = connectionStringSettings.ConnectionString;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }

            error = null;
            return true;
        }
    }
}
