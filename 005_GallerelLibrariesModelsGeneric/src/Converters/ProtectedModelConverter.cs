/*
 * Newtonsoft converter for string properties that may hold protected text. It returns the plain
 * text and, when given a dictionary, records each value there as a ProtectedString, keyed by the
 * last segment of its JSON path. CanWrite is false, so it is used only for reading.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.Base.Data;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Models.Generic.Converters
{
    public class ProtectedModelConverter : JsonConverter<string>
    {

        private Dictionary<string, ProtectedString> _replacementValues;

        public ProtectedModelConverter()
        {
        }


        public ProtectedModelConverter(Dictionary<string, ProtectedString> replacementValues)
        {
            _replacementValues = replacementValues;
        }


        public override bool CanRead => true;

        public override bool CanWrite => false;

        public override string ReadJson(JsonReader reader, System.Type objectType, string existingValue,
            bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.Value == null)
                return null;

            string unProtecedValue;
            try
            {
                // Unprotect decodes Base64 first. A value that is not Base64 throws
                // FormatException and is passed through unchanged, while a Base64 value that fails
                // to decrypt yields null.
                unProtecedValue = ProtectedHelper.Unprotect((string)reader.Value);
            }
            catch (System.FormatException)
            {
                unProtecedValue = (string)reader.Value;
            }

            if (_replacementValues != null)
            {
                // Works for both new and old, $m.path.to.value
                var jsonPath = reader.Path.Substring(reader.Path.LastIndexOf('.') + 1);

                // Only the text after the last dot of reader.Path is used as the key. A path
                // without a dot is used whole, because LastIndexOf returns −1. Paths ending in the
                // same name share a key, and the first value read is kept.
                if (!_replacementValues.ContainsKey(jsonPath))
                {
                    var userName = System.Security.Principal.WindowsIdentity.GetCurrent().Name;

                    // The entry records the current Windows account as owner, marks the value as
                    // protected, and keeps the original token text as its encrypted form.
                    _replacementValues.Add(jsonPath, new ProtectedString(unProtecedValue, userName, true, (string)reader.Value));
                }
            }

            return unProtecedValue;
        }

        public override void WriteJson(JsonWriter writer, string value, JsonSerializer serializer)
        {
            throw new System.NotSupportedException();
        }
    }
}
