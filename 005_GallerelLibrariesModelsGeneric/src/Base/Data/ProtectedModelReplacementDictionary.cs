/*
 * Reads a protected-model JSON document from a stream or a string and keeps a private lookup from
 * keys to ProtectedString values, which other code in the assembly queries through TryGetValue.
 * The lookup starts empty and is handed to ProtectedModelConverter during deserialization. Nothing
 * else here adds entries, so its contents are whatever that converter records.
 */
using System.Collections.Generic;
using System.IO;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Gallerel.Libraries.Models.Generic.Converters;

namespace Gallerel.Libraries.Models.Generic.Base.Data
{
    /// <summary>
    /// Manages replacement dictionary for protected values
    /// </summary>
    public class ProtectedModelReplacementDictionary
    {
        private readonly Dictionary<string, ProtectedString> _replacementValues;

        /// <summary>
        /// Constructor taking MessageRouteInfo.ProtectedModelJsonStream as an input argument
        /// </summary>
        /// <param name="iProtectedModelJsonStream"></param>
        public ProtectedModelReplacementDictionary(Stream iProtectedModelJsonStream)
        {
            _replacementValues = new Dictionary<string, ProtectedString>();

            // Disposing the StreamReader also closes the caller's stream, so the stream cannot be
            // read again after construction.
            using (var sr = new StreamReader(iProtectedModelJsonStream))
            using (var reader = new JsonTextReader(sr))
            {
                var serializer = new JsonSerializer();
                serializer.Converters.Add(new ProtectedModelConverter(_replacementValues));

                var protectedModel = serializer.Deserialize<ProtectedModel>(reader);
            }
        }

        /// <summary>
        /// Constructor taking ProtectedModelJsonString as an input argument
        /// </summary>
        /// <param name="iProtectedModelJsonString"></param>
        public ProtectedModelReplacementDictionary(string iProtectedModelJsonString)
        {
            _replacementValues = new Dictionary<string, ProtectedString>();
            var protectedModel = JsonConvert.DeserializeObject<ProtectedModel>(iProtectedModelJsonString, new ProtectedModelConverter(_replacementValues));
        }

        internal bool TryGetValue(string key, out ProtectedString protectedString)
        {
            // Dictionary.TryGetValue throws on a null key; the catch turns that into a false
            // result with a null output instead.
            try
            {
                return this._replacementValues.TryGetValue(key, out protectedString);
            }
            catch
            {
                protectedString = null;
                return false;
            }
        }
    }
}
