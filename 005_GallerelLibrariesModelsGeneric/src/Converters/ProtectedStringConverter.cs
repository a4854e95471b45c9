/*
 * Serializes ProtectedString values to JSON in a form chosen by ProtectedStringConverterSettings:
 * a bare string, an object with a plain Value, an object with a Windows DPAPI-protected Protected
 * field (optionally with the writing Username), or, in Replace mode, a generated placeholder key
 * whose ciphertext is recorded in an IProtectedModel. Reading accepts the object forms, decrypting
 * Protected through ProtectedHelper, and maps bare strings back through an optional replacement
 * dictionary. ProtectedHelper holds the Base64 and ProtectedData round trip, which
 * ProtectedModelConverter also uses.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading;
using Gallerel.Libraries.Models.Generic.Base.Data;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Models.Generic.Converters
{
    internal static class ProtectedHelper
    {
        /// <summary>
        /// The same fixed bytes are passed as optional entropy to both Protect and Unprotect, so
        /// ciphertext produced here can only be unprotected with this exact value.
        /// </summary>
        internal static byte[] Entropy => System.Text.Encoding.UTF8.GetBytes("ENTROPY_PLACEHOLDER");

        internal static string Unprotect(string protectedValue)
        {
            try
            {
                var decryptedValue = Convert.FromBase64String(protectedValue);
                // CurrentUser scope ties the ciphertext to the Windows account that created it. A
                // CryptographicException, such as one raised for another account's data, is
                // swallowed and null is returned, whereas invalid Base64 raises FormatException to
                // the caller.
                var unProtectedValue = ProtectedData.Unprotect(decryptedValue, Entropy, DataProtectionScope.CurrentUser);

                return System.Text.Encoding.UTF8.GetString(unProtectedValue);
            }
            catch (CryptographicException)
            {
            }
            return null;
        }

        internal static string Protect(ProtectedString value)
        {
            // Encrypts the UTF-8 bytes of value.ToString() and returns them as Base64, the form
            // Unprotect expects.
            var _value = System.Text.Encoding.UTF8.GetBytes(value.ToString());
            return Convert.ToBase64String(ProtectedData.Protect(_value, Entropy, DataProtectionScope.CurrentUser));
        }
    }

    public class ProtectedStringConverter : JsonConverter<ProtectedString>
    {
        private const string PROPERTY_VALUE = "Value";
        private const string PROPERTY_PROTECTED = "Protected";
        private const string PROPERTY_USERNAME = "Username";
        private const string HIDDEN_PROTECTED_VALUE_GALLEREL = "GALLEREL";

        /// <summary>
        /// Receives placeholder-to-ciphertext pairs in Replace mode. It is set only by the
        /// constructors that take an IProtectedModel, and by the settings-plus-model constructor
        /// only when the settings are Replace.
        /// </summary>
        private readonly IProtectedModel _protectedModel;
        /// <summary>
        /// Maps bare string tokens back to ProtectedString values when reading.
        /// </summary>
        private readonly ProtectedModelReplacementDictionary _replacementDictionary;

        private readonly ProtectedStringConverterSettings _settings;

        /// <summary>
        /// Per-instance counter behind the placeholder keys; Interlocked keeps increments distinct
        /// across threads, and the first key uses 1.
        /// </summary>
        private long _counter;

        private long GetNext() => Interlocked.Increment(ref _counter);

        /// <summary>
        /// Leaves _settings at the enum's default value and both lookups null.
        /// </summary>
        public ProtectedStringConverter()
        {
        }

        public ProtectedStringConverter(ProtectedStringConverterSettings settings)
        {
            _settings = settings;
        }

        public ProtectedStringConverter(ProtectedStringConverterSettings settings, IProtectedModel protectedModel)
        {
            _settings = settings;

            // For any setting other than Replace, the model is ignored and WriteJson records
            // nothing.
            if (_settings == ProtectedStringConverterSettings.Replace)
            {
                _protectedModel = protectedModel;

                // Ensures the dictionary exists, so WriteJson can add entries without a null
                // check.
                if (_protectedModel.ProtectedValues == null)
                {
                    _protectedModel.ProtectedValues = new Dictionary<string, string>();
                }
            }
        }

        public ProtectedStringConverter(IProtectedModel protectedModel)
        {
            _settings = ProtectedStringConverterSettings.Replace;
            _protectedModel = protectedModel;

            if (_protectedModel.ProtectedValues == null)
            {
                _protectedModel.ProtectedValues = new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// Forces Replace mode for reading with a lookup dictionary. With no IProtectedModel,
        /// placeholders written by this instance are not recorded anywhere.
        /// </summary>
        public ProtectedStringConverter(ProtectedModelReplacementDictionary replacementDictionary)
        {
            _settings = ProtectedStringConverterSettings.Replace;
            _replacementDictionary = replacementDictionary;
        }


        /// <summary>
        /// Deserialize JSON content to ProtectedString object.
        /// 
        /// Lookup hack for XML/JSON engine for string values that are replaced with replacement values on sending.    
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="objectType"></param>
        /// <param name="existingValue"></param>
        /// <param name="hasExistingValue"></param>
        /// <param name="serializer"></param>
        /// <returns>ProtectedValue object.</returns>
        public override ProtectedString ReadJson(JsonReader reader, System.Type objectType, ProtectedString existingValue,
            bool hasExistingValue, JsonSerializer serializer)
        {
            // Common
            string value;
            string unProtecedValue;
            string encryptedValue;
            string userName;

            try
            {
                // Reads the object form property by property until its closing brace. Only Value,
                // Protected and Username are taken, and each only when its value is a string.
                if (reader.TokenType == JsonToken.StartObject)
                {
                    value = null;
                    unProtecedValue = null;
                    encryptedValue = null;
                    userName = null;

                    do
                    {
                        reader.Read();

                        if (reader.TokenType == JsonToken.PropertyName)
                        {
                            // Plain 
                            if (string.Compare((string)reader.Value, PROPERTY_VALUE, false) == 0)
                            {
                                reader.Read();
                                if (reader.TokenType == JsonToken.String)
                                {
                                    value = (string)reader.Value;
                                }
                            }

                            // Protected
                            else if (string.Compare((string)reader.Value, PROPERTY_PROTECTED, false) == 0)
                            {
                                reader.Read();
                                if (reader.TokenType == JsonToken.String)
                                {
                                    encryptedValue = (string)reader.Value;

                                    // Unprotect returns null when decryption fails, which sends
                                    // the result to the Value fallback below.
                                    unProtecedValue = ProtectedHelper.Unprotect(encryptedValue);
                                }
                            }

                            // Username
                            else if (string.Compare((string)reader.Value, PROPERTY_USERNAME, false) == 0)
                            {
                                reader.Read();
                                if (reader.TokenType == JsonToken.String)
                                {
                                    userName = (string)reader.Value;
                                }
                            }
                        }

                    } while (reader.TokenType != JsonToken.EndObject);

                    // A decrypted Protected value wins over Value. With no stored Username the
                    // current Windows account becomes the owner, and the ciphertext is kept so
                    // that a later write by the same account can reuse it.
                    if (unProtecedValue != null)
                    {
                        if (userName == null)
                        {
                            userName = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
                        }

                        return new ProtectedString(unProtecedValue, userName, true, encryptedValue);
                    }
                    else if (value != null)
                    {
                        return new ProtectedString(value);
                    }

                    // An object with neither usable field deserializes to null.
                    return null;
                }

                else if (_replacementDictionary != null 
                         && _replacementDictionary.TryGetValue((string)reader.Value, out var replacementValue))
                {
                    // A bare string that is a key in the replacement dictionary resolves to the
                    // stored ProtectedString instead of the key text.
                    return replacementValue;
                }

                // Any other bare string is converted directly through ProtectedString's string
                // conversion.
                return (ProtectedString)(string) reader.Value;
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        /// <summary>
        /// Serialize ProtectedString object into JSON content.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="value"></param>
        /// <param name="serializer"></param>
        public override void WriteJson(JsonWriter writer, ProtectedString value, JsonSerializer serializer)
        {
            // A null value writes JSON null. An empty or null inner Value writes an empty string
            // in every mode except AsString, which still writes ToString().
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            int length = 0;
            if (value.Value != null)
                length = value.Value.Length;

            // HIDE/ENCRYPT
            if (_settings != ProtectedStringConverterSettings.AsString && _settings != ProtectedStringConverterSettings.Replace)
            {
                // In the object modes, the setting chooses between a Protected field and a plain
                // Value field; AsString and Replace are handled further down.
                if (length > 0)
                {
                    writer.WriteStartObject();

                    if (_settings == ProtectedStringConverterSettings.Secure ||
                        _settings == ProtectedStringConverterSettings.Encrypt ||
                        _settings == ProtectedStringConverterSettings.EncryptIncludeUsername)
                    {
                        // Secure String
                        var protectedValue = ProtectedValueOrReuse(value);

                        // Secure, Encrypt and EncryptIncludeUsername all write the same
                        // ciphertext. Only EncryptIncludeUsername adds the writer's account, which
                        // ReadJson then uses as owner.
                        writer.WritePropertyName(PROPERTY_PROTECTED);
                        writer.WriteValue(protectedValue);

                        if (_settings == ProtectedStringConverterSettings.EncryptIncludeUsername)
                        {
                            var userName = System.Security.Principal.WindowsIdentity.GetCurrent().Name;

                            writer.WritePropertyName(PROPERTY_USERNAME);
                            writer.WriteValue(userName);
                        }
                    }
                    else
                    {
                        // Normal string
                        writer.WritePropertyName(PROPERTY_VALUE);
                        // Any other object-mode setting writes the plain text under Value, which
                        // ReadJson accepts when no Protected field is present.
                        writer.WriteValue(value.ToString());
                    }

                    writer.WriteEndObject();
                }
                else
                {
                    writer.WriteValue(string.Empty);
                }
            }
            // Note: This converter will only be used for replacement or standalone writing
            else if (_settings == ProtectedStringConverterSettings.Replace)
            {
                // Replace mode writes a placeholder instead of the text and records
                // placeholder-to-ciphertext in the model, so a holder of the model can map the
                // placeholder back to the ciphertext.
                if (length > 0)
                {
                    var protectedValue = ProtectedValueOrReuse(value);

                    string key;
                    var counter = GetNext();

                    int desiredLength;
                    const string fill = "_" + HIDDEN_PROTECTED_VALUE_GALLEREL;

                    // Counters up to 255 fit two hex digits and larger ones use four: counter 1
                    // gives GALLEREL_01 and counter 256 gives GALLEREL_0100. X4 is a minimum
                    // width, so counters past FFFF grow longer.
                    if (counter > 255)
                    {
                        // fill is nine characters, so 9+4 and 9+2 equal the key's own length.
                        // desiredLength therefore makes the placeholder at least as long as both
                        // the key and the original text.
                        desiredLength = Math.Max(length, fill.Length + 4);

                        key = $"{HIDDEN_PROTECTED_VALUE_GALLEREL}_{counter:X4}";
                    }
                    else
                    {
                        desiredLength = Math.Max(length, fill.Length + 2);

                        key = $"{HIDDEN_PROTECTED_VALUE_GALLEREL}_{counter:X2}";
                    }

                    // The placeholder is stored on the value itself, so serialization changes the
                    // ProtectedString passed in.
                    value.ReplacementValue = key;

                    int i = 0;

                    // Padding cycles through _GALLEREL until the length is matched. For example, a
                    // 14-character value with key GALLEREL_01 gets _GA appended, giving
                    // GALLEREL_01_GA.
                    while (value.ReplacementValue.Length < desiredLength)
                    {
                        // Pad with characters from the fill pattern until desiredLength is reached for this value to avoid conflicts with ValueX as return values

                        value.ReplacementValue = value.ReplacementValue + $"{fill[i % fill.Length]}";
                        i++;
                    }


                    // An existing key is overwritten with the new ciphertext. With no model, the
                    // placeholder is still written but no mapping is kept.
                    if (_protectedModel != null && !_protectedModel.ProtectedValues.ContainsKey(value.ReplacementValue))
                    {
                        _protectedModel.ProtectedValues.Add(value.ReplacementValue, protectedValue);
                    }
                    else if (_protectedModel != null)
                    {
                        _protectedModel.ProtectedValues[value.ReplacementValue] = protectedValue;
                    }

                    writer.WriteValue(value.ReplacementValue);
                }
                else
                {
                    writer.WriteValue(string.Empty);
                }
            }
            else
            {
                // AsString writes ToString() as a bare string with no protection.
                writer.WriteValue(value.ToString());
            }
        }

        /// <summary>
        /// Reuses the ciphertext read from JSON only when the value came from a Protected field and
        /// the current Windows account name equals its recorded Username. Otherwise it encrypts
        /// afresh under the current account, because CurrentUser-scope data from another account
        /// could not be unprotected here.
        /// </summary>
        private static string ProtectedValueOrReuse(ProtectedString value)
        {
            string protectedValue;
            if (value.WasProtected && value.EncryptedValue != null)
            {
                if (WindowsIdentity.GetCurrent().Name.CompareTo(value.Username) == 0)
                {
                    protectedValue = value.EncryptedValue;
                }
                else
                {
                    protectedValue = ProtectedHelper.Protect(value);
                }
            }
            else
            {
                protectedValue = ProtectedHelper.Protect(value);
            }

            return protectedValue;
        }
    }
}
