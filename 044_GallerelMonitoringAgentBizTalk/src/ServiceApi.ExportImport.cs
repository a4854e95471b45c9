/*
 * Exports or imports the agent's settings for an authenticated caller, always replying with the
 * stored settings as indented JSON. Both methods follow the same path: check authentication, read
 * the settings file into a SettingsModel, serialize it with Helpers.JsonCompat and wrap the text
 * in an OkSingle response. Any exception is logged through LogFailure and returned as an internal
 * server error. The class also holds a static lock and a static image cache shared by all
 * ServiceApi instances, plus small data-holder types.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Service;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Models.Actions;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings;

namespace Gallerel.MonitoringAgent.BizTalk
{
    public partial class ServiceApi : ServiceApiBase,
        Contracts.IBizTalkContract
    {
        /// <summary>
        /// Export current configuration settings.
        /// </summary>
        /// <remarks>
        /// Used by the UI
        /// </remarks>
        /// <returns>The settings file as JSON.</returns>
        public ApiCollection ExportConfiguration()
        {
            try
            {
                // Authentication is checked first, so an unauthenticated caller gets an
                // unauthorized reply before the settings file is touched.
                if (!IsAuthenticated())
                {
                    return Response_Unauthorized();
                }

                var settings = ReadFromSettingsFileJson<SettingsModel>();
                // The settings are turned back into text here, so the reply is the JSON text
                // carried as a single item.
                var content = Helpers.JsonCompat.ToJson(settings, Newtonsoft.Json.Formatting.Indented);

                return OkSingle(content);
            }
            catch (Exception ex)
            {
                // The status "500" and the title "Error" are fixed, and the exception is logged
                // along with the message.
                return Response_InternalServerError("500", "Error",
                    LogFailure("Failed to get export configuration", ex));
            }
        }

        /// <summary>
        /// Imports and overwrite current configuration settings.
        /// </summary>
        /// <remarks>
        /// Used by the UI
        /// </remarks>
        /// <returns>The new setting file as JSON.</returns>
        public ApiCollection ImportConfiguration(string settings)
        {
            try
            {
                // This check runs before SaveConfiguration, so an unauthenticated caller can never
                // overwrite the settings.
                if (!IsAuthenticated())
                {
                    return Response_Unauthorized();
                }

                //Save new configuration
                SaveConfiguration(settings);

                // The file is read back after saving, so the reply shows the settings as stored,
                // not the raw input string.
                var newSettings = ReadFromSettingsFileJson<SettingsModel>();

                var content = Helpers.JsonCompat.ToJson(newSettings, Newtonsoft.Json.Formatting.Indented);

                return OkSingle(content);
            }
            catch (Exception ex)
            {
                // A failure in saving, reading or serializing lands here, and the caller then gets
                // no settings back.
                return Response_InternalServerError("500", "Error",
                    LogFailure("Failed to get import configuration", ex));
            }
        }


        /// <summary>
        /// Because this lock is static, one lock object is shared by every ServiceApi instance.
        /// </summary>
        private static readonly object _orchestrationlock = new();

        /// <summary>
        /// The cache is static and keyed by string, and the concurrent dictionary allows access
        /// from several threads without the lock.
        /// </summary>
        private static readonly ConcurrentDictionary<string, CachedBytes> _orchestrationImageCache =
            new();

        #region MgmtInstance

        private sealed class CachedBytes
        {
            public byte[] Data
            {
                get;
                set;
            }

            /// <summary>
            /// StoredAt records when the bytes were cached, so an entry's age can be measured from
            /// it.
            /// </summary>
            public DateTimeOffset StoredAt
            {
                get;
                set;
            }
        }

        public class MgmtInstanceComment
        {
            /// <summary>
            /// The JsonProperty names fix the camelCase wire names "instanceIds" and "comment",
            /// whatever the C# property names are.
            /// </summary>
            [Newtonsoft.Json.JsonProperty("instanceIds")]
            public List<Guid> InstanceIds
            {
                get;
                set;
            }

            [Newtonsoft.Json.JsonProperty("comment")]
            public string Comment
            {
                get;
                set;
            }
        }

        #endregion

        #region Refresh Configuration

        private sealed class TrackingValidationResult
        {
            public bool IsValid
            {
                get;
                set;
            }

            public string ErrorMessage
            {
                get;
                set;
            }

            /// <summary>
            /// Holds the tracking settings that validation marked to change, next to IsValid and
            /// ErrorMessage.
            /// </summary>
            public IEnumerable<TrackingSettings> TrackingsToModify
            {
                get;
                set;
            }
        }

        #endregion
    }
}
