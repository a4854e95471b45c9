/*
 * Three named modes, read from and written to JSON by StringEnumConverter as member names rather
 * than numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Gallerel.Libraries.Model.Config.SystemParameters;

[JsonConverter(typeof(StringEnumConverter))]
public enum LogStatusCodeAutoSyncMode
{
    Upsert = 0,
    CreateMissingOnly = 1,
    Disabled = 2
}
