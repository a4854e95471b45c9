namespace Gallerel.Libraries.Service
{
    using Gallerel.Libraries.Contracts.DataContracts;
    using Gallerel.Libraries.Contracts.ServiceContracts;
    using Api;
    using Newtonsoft.Json;
    using Gallerel.Libraries.Common.Generic;
    using Gallerel.Libraries.Models.Generic.Api;
    using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
    using Gallerel.Libraries.Models.Generic.Base.Data;
    using Gallerel.Libraries.Models.Generic.Converters;
    using Service.Contracts;
    using System;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Text;

    /// <summary>
    /// Derived services supply Source and the non-generic export and import, typically by calling
    /// the generic versions here with their own settings type.
    /// </summary>
    public abstract class MonitoringAgentServiceApiBase : ServiceApiBase, IMonitorAgentService
    {
        public abstract ApiCollection ExportConfiguration();

        public abstract ApiCollection ImportConfiguration(string settings);

        public abstract Source Source();

        public MonitoringAgentServiceApiBase(
            string version,
            ref ApiConnection apiConnection,
            string currentUser,
            ref IServiceSettings settings,
            Type executingDllType)
            : base(version, ref apiConnection, currentUser, ref settings, executingDllType)
        {
        }

        /// <summary>
        /// Exports the configuration for a MonitoringAgent service as a Json object.
        /// </summary>
        /// <typeparam name="T">A settings model type.</typeparam>
        /// <returns>An ApiCollection that contains the exported settings in Json format.</returns>
        public ApiCollection ExportConfiguration<T>()
        {
            try
            {
                // The authentication check sits inside the try, so a failure while checking is
                // logged and answered with a server error instead of propagating.
                if (!this.IsAuthenticated())
                {
                    return Response_Unauthorized();
                }

                var settings = ReadFromSettingsFileJson<T>();
                // With the default converter setting, the exported JSON goes out with an ETag and
                // the default protection of sensitive values.
                return ReturnSettingsModel(settings);
            }
            catch (Exception ex)
            {
                LogError("Failed to export configuration", ex);
                // Only the exception message goes back to the caller; the full exception is kept
                // in the log.
                var errorMessage = Response_InternalServerError("500", "Error", ex.Message, null);
                return errorMessage;
            }
        }

        /// <summary>
        /// Serializes (with Etag) data as ApiCollection_Json result.
        /// </summary>
        /// <typeparam name="T">A settings model type.</typeparam>
        /// <param name="settingsModel">The settings instance to return.</param>
        /// <returns>An ApiCollection with the serialized settings.</returns>
        private ApiCollection ReturnSettingsModel<T>(T settingsModel)
        {
            var jsonString = SettingsToJson(settingsModel);

            return Response_Ok_WithEtag(CreateCollection_SingleOk(jsonString));
        }

        /// <summary>
        /// Serializes a settings instance of a settings model.
        /// </summary>
        /// <typeparam name="T">A settings model type.</typeparam>
        /// <param name="settingsModel">The settings instance to serialize.</param>
        /// <param name="formatting">Optional Json formatting.</param>
        /// <param name="settings">Protect data or not!</param>
        /// <returns>A string with serialized settings.</returns>
        public static string SettingsToJson<T>(T settingsModel,
            Formatting? formatting = null,
            ProtectedStringConverterSettings settings = default(ProtectedStringConverterSettings))
        {
            using (var ms = new MemoryStream())
            {
                // The StreamWriter is never flushed or disposed here, so ms holds data only if
                // WriteSettings flushes it; otherwise the result is an empty string.
                WriteSettings<T>(new StreamWriter(ms), settingsModel, formatting, settings);

                // ToArray copies every written byte regardless of the stream's position, so no
                // rewind is needed before reading.
                var jsonAsByteArray = ms.ToArray();
                var json = Encoding.UTF8.GetString(jsonAsByteArray);

                return json;
            }
        }

        /// <summary>
        /// Deserializes a Json object into a settings instance of a specified settings model.
        /// </summary>
        /// <typeparam name="T">A settings model type.</typeparam>
        /// <param name="json">The Json to deserialize.</param>
        /// <param name="settings">Protect data or not!</param>
        /// <returns>The deserialized settings instance.</returns>
        public static T JsonToSettings<T>(
            string json,
            ProtectedStringConverterSettings settings = default(ProtectedStringConverterSettings))
        {
            // A null json makes the extension call fail before reading, surfacing as an exception
            // to the caller.
            using (StreamReader sr = new StreamReader(Strings.GenerateStreamFromString(json)))
            {
                // Only AddSensitiveDataExceptMasked builds a replacement dictionary from the raw
                // JSON; every other mode passes null to ReadSettings.
                if (settings == ProtectedStringConverterSettings.AddSensitiveDataExceptMasked)
                {
                    return ReadSettings<T>(sr, settings, new ProtectedModelReplacementDictionary(json));
                }

                return ReadSettings<T>(sr, settings, null);
            }
        }

        /// <summary>
        /// Imports the configuration into the currently running service.
        /// </summary>
        /// <typeparam name="T">A settings model type.</typeparam>
        /// <param name="settings">The configuration to import.</param>
        /// <returns>ApiCollection with SettingsModel.</returns>
        public ApiCollection ImportConfiguration<T>(string settings)
        {
            try
            {
                if (!this.IsAuthenticated())
                {
                    return Response_Unauthorized();
                }

                // The import is saved before anything is read back, so the response shows what the
                // settings file holds after the save, not the caller's input echoed.
                SaveConfiguration(settings);

                // If saving succeeds but this read throws, the new settings stay saved while the
                // caller gets a server error.
                var settingsModel = ReadFromSettingsFileJson<T>();
                return ReturnSettingsModel(settingsModel);
            }
            catch (Exception ex)
            {
                LogError("ImportConfiguration(): Failed to import configuration", ex);
                var errorMessage = Response_InternalServerError("500", "Error in ImportConfiguration", ex.Message, null);
                return errorMessage;
            }
        }

    }
}
