using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.NonEvents.Settings.LegacySettings;

/// <summary>
/// A legacy protected string: a value plus a flag indicating whether the
/// source element carried the protected (encrypted) form. The migration
/// reads this shape; it is not written by any runtime code afterwards.
/// </summary>
public sealed class LegacyProtectedString
{
	/// <summary>
	/// The value. Null or empty means no value was present.
	/// </summary>
	public string? Value { get; init; }

	/// <summary>
	/// True if the source was the {"Protected": "base64..."} wrapper.
	/// </summary>
	public bool IsEncrypted { get; init; }

	/// <summary>
	/// The unset/empty value.
	/// </summary>
	public static LegacyProtectedString Empty => new() { Value = null, IsEncrypted = false };
}

/// <summary>
/// System.Text.Json converter for the legacy encrypted-or-plaintext element shape. The legacy
/// file stores each protected string either as a plain JSON string or as an object wrapping a
/// single base64-encoded string: {"Protected": "base64..."} (or "EncryptedValue").
///
/// This converter only *reads* the legacy encrypted-or-plaintext wrapper. It does not perform
/// decryption - it reports whether the source was the encrypted form so the migration can decrypt
/// with the legacy key.
/// </summary>
public sealed class LegacyProtectedStringConverter : JsonConverter<LegacyProtectedString>
{
	/// <summary>
	/// Maps each token shape to a value without throwing. A plain string, null or any other token
	/// yields IsEncrypted false. Only a wrapper object with a non-empty string under a recognised
	/// key yields true.
	/// </summary>
	public override LegacyProtectedString Read(
		ref Utf8JsonReader reader,
		Type typeToConvert,
		JsonSerializerOptions options)
	{
		switch (reader.TokenType)
		{
			case JsonTokenType.String:
				var plain = reader.GetString();
				// An empty plain string maps to a null Value, so "" and null look the same to the
				// migration.
				return new LegacyProtectedString { Value = string.IsNullOrEmpty(plain) ? null : plain, IsEncrypted = false };

			case JsonTokenType.StartObject:
				string? encrypted = null;
				// Walks the properties until the wrapper's EndObject. This leaves the reader on
				// that token, as a converter must.
				while (reader.Read() && reader.TokenType != JsonTokenType.EndObject)
				{
					if (reader.TokenType == JsonTokenType.PropertyName)
					{
						var name = reader.GetString();
						// Moves onto the property value. A nested object or array is then skipped
						// whole, or else its inner tokens would be read as this wrapper's
						// properties.
						reader.Read();
						if (string.Equals(name, "Protected", StringComparison.OrdinalIgnoreCase) ||
							string.Equals(name, "EncryptedValue", StringComparison.OrdinalIgnoreCase))
						{
							// The first recognised key wins. With both "Protected" and
							// "EncryptedValue" present, the later one is ignored. A non-string
							// value under either key counts as no value.
							if (encrypted is null)
							{
								// A key whose value is an object or array is skipped below, so its
								// inner tokens are not walked by the loop above.
								encrypted = reader.TokenType == JsonTokenType.String
									? reader.GetString()
									: null;
							}

							reader.Skip();
						}
						else
						{
							reader.Skip();
						}
					}
				}

				return new LegacyProtectedString
				{
					Value = string.IsNullOrEmpty(encrypted) ? null : encrypted,
					IsEncrypted = !string.IsNullOrEmpty(encrypted)
				};

			case JsonTokenType.Null:
				return LegacyProtectedString.Empty;

			default:
				// Skip consumes a whole array or object, so the surrounding deserialization
				// carries on after it.
				reader.Skip();
				return LegacyProtectedString.Empty;
		}
	}

	public override void Write(
        Utf8JsonWriter writer,
        LegacyProtectedString value,
        JsonSerializerOptions options)
    {
        // Writes only the bare string. A value read from the wrapper form comes back out as a
        // plain string.
        writer.WriteStringValue(value.Value);
    }
}
