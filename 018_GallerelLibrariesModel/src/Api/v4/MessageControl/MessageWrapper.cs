using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Model.Api.v4.MessageControl;

/// <summary>
/// An object with information about destionation for a message.
/// </summary>
public class MessageWrapper
{
	/// <summary>
	/// Available destinations.
	/// </summary>
	public List<MessageDestination> Destinations { get; set; }

	/// <summary>
	/// Indicates if a Route Only Control Panel is using this Wrapper.
	/// </summary>
	public bool AllowAnyDestination { get; set; }
}

/// <summary>
/// An object with information about destionation for a message.
/// </summary>
public class MessageDestination
{
	/// <summary>
	/// The Event that initiated this flow.
	/// </summary>
	public Guid EventId { get; set; }

	/// <summary>
	/// The Event stored in this LogDatabase.
	/// </summary>
	public int LogDatabaseId { get; set; }

	/// <summary>
	/// Destination type.
	/// </summary>
	public MessageDestinationType DestinationType { get; set; }

	/// <summary>
	/// Write to File.
	/// </summary>
	public MessageToFile File { get; set; }

	/// <summary>
	/// Write to MSMQ.
	/// </summary>
	public MessageToMsmq Msmq { get; set; }

	/// <summary>
	/// Write to ActiveMq.
	/// </summary>
	public MessageToActiveMq ActiveMq { get; set; }

	/// <summary>
	/// Write to Webhook.
	/// </summary>
	public MessageToWebhook Webhook { get; set; }

	/// <summary>
	/// Comment to be added to the resulting message.
	/// </summary>
	public string Comment { get; set; }
}

/// <summary>
/// A destination for a message to be routed to another Transport, e.g. File or MSMQ.
/// </summary>
public abstract class MessageToBase : Interfaces.IDestinationBase
{
	/// <summary>
	/// The MessageEncoding of the Body, can be changed to something else.
	/// </summary>
	[JsonConverter(typeof(FormerMessageEncodingConverter))]
	public MessageEncodingType? MessageEncoding { get; set; }

	/// <summary>
	/// The message body as Raw.
	/// </summary>
	public byte[] Body { get; set; }

	/// <summary>
	/// The message body as Text.
	/// </summary>
	public string BodyText { get; set; }

	/// <summary>
	/// Indicates if Body/Context have been edited in Control Panel.
	/// </summary>
	public bool Edited { get; set; }

	/// <summary>
	/// The source MessageEncoding of the Body information.
	/// </summary>
	public MessageEncodingType? SourceMessageEncoding { get; set; }
}

/// <summary>
/// A destination for file.
/// </summary>
public class MessageToFile : MessageToBase, Interfaces.IDestinationFile
{
	/// <summary>
	/// Filename where the message should be written.
	/// </summary>
	public string Filename { get; set; }

	/// <summary>
	/// Path where the message should be written.
	/// </summary>
	public string Path { get; set; }

	/// <summary>
	/// Overwrite file if exists.
	/// </summary>
	public bool Overwrite { get; set; }
}

/// <summary>
/// A destination for MSMQ.
/// </summary>
public class MessageToMsmq : MessageToBase, Interfaces.IDestinationMsmq
{
	/// <summary>
	/// MSMQ Label.
	/// </summary>
	public string Label { get; set; }

	/// <summary>
	/// Destination e.g. Computername\PrivateName.
	/// </summary>
	public string Destination { get; set; }

	/// <summary>
	/// Transactional logging MSMQ messages.
	/// </summary>
	public bool Transactional { get; set; }
}

/// <summary>
/// A destination for ActiveMq.
/// </summary>
public class MessageToActiveMq : MessageToBase, Interfaces.IDestinationActiveMq
{
	/// <summary>
	/// Promoted Properties that should be included in the message.
	/// </summary>
	public List<MessageContext> Context { get; set; }

	/// <summary>
	/// Connectionstring.
	/// </summary>
	public string ConnectionString { get; set; }

	/// <summary>
	/// ActiveMQ Destination.
	/// </summary>
	public string Destination { get; set; }

	/// <summary>
	/// The correlation Id.
	/// </summary>
	public string CorrelationId { get; set; }

	/// <summary>
	/// The destination type.
	/// </summary>
	public Interfaces.ActiveMqDestinationType DestinationType { get; set; }

	/// <summary>
	/// Should Basic Authentication be used to authenticate the user, default is false.
	/// </summary>
	public bool EnabledBasicAuthentication { get; set; }

	/// <summary>
	/// The Username if EnabledBasicAuthentication is set to True.
	/// </summary>
	public string Username { get; set; }

	/// <summary>
	/// The Password if EnabledBasicAuthentication is set to True.
	/// </summary>
	public string Password { get; set; }
}

/// <summary>
/// A destination for a Webhook.
/// </summary>
public class MessageToWebhook : MessageToBase, Interfaces.IDestinationWebhook
{
	/// <summary>
	/// Promoted Properties that should be included in the message.
	/// </summary>
	public List<MessageContext> Context { get; set; }

	/// <summary>
	/// URI to Webhook
	/// </summary>
	public string Uri { get; set; }

	/// <summary>
	/// Indicates if message should be signed and calling party should handle authentication on the webhook.
	/// </summary>
	public bool SecureWebhook { get; set; }
}

/// <summary>
/// Key & Value for a Context-Input.
/// </summary>
public class MessageContext
{
	/// <summary>
	/// The key.
	/// </summary>
	public string Key { get; set; }

	/// <summary>
	/// The value.
	/// </summary>
	public object Value { get; set; }
}

/// <summary>
/// A converter to read former enum-serialized values of MessageEncodingType.
/// </summary>
public class FormerMessageEncodingConverter : JsonConverter
{
	/// <summary>
	/// Determines whether the converter can convert the specified object type.
	/// </summary>
	/// <param name="objectType">The object type to check.</param>
	/// <returns><c>true</c> if the converter can convert the specified type; otherwise, <c>false</c>.</returns>
	public override bool CanConvert(Type objectType)
	{
		// Both the nullable and the plain enum type are accepted, so the converter works on either
		// property shape.
		return objectType == typeof(MessageEncodingType?) || objectType == typeof(MessageEncodingType);
	}

	/// <summary>
	/// Reads the JSON representation of the object.
	/// </summary>
	/// <param name="reader">The <see cref="JsonReader"/> to read from.</param>
	/// <param name="objectType">Type of the object.</param>
	/// <param name="existingValue">The existing value of the object being read.</param>
	/// <param name="serializer">The calling serializer.</param>
	/// <returns>The object value.</returns>
	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
	{
		switch (reader.TokenType)
		{
			// An explicit JSON null stays null, leaving the encoding unset.
			case JsonToken.Null:
				return null;
			// A numeric token is cast straight to the enum without a range check, so an unknown
			// number comes through as an undefined enum value.
			case JsonToken.Integer:
				return (MessageEncodingType)Convert.ToInt32(reader.Value);
			case JsonToken.String:
				var stringValue = (string)reader.Value;
				// An empty or whitespace-only string is read as no encoding instead of causing a
				// parse error.
				if (string.IsNullOrWhiteSpace(stringValue))
				{
					return null;
				}

				// The name is parsed ignoring case, so "utf8" and "UTF8" read the same. A numeric
				// string is also accepted by Enum.TryParse.
				if (Enum.TryParse(stringValue, true, out MessageEncodingType parsedValue))
				{
					return parsedValue;
				}

				throw new JsonSerializationException($"'{stringValue}' is not a {nameof(MessageEncodingType)}.");
			// For an object-shaped value, the whole object is loaded to move the reader past it,
			// and then null is returned. Without consuming it, the reader would be left inside the
			// object and the rest of the deserialization would fail.
			case JsonToken.StartObject:
				JToken.Load(reader);
				return null;
			default:
				// Any other token, such as an array or a boolean, throws rather than being
				// ignored.
				throw new JsonSerializationException($"Unexpected token {reader.TokenType} for a {nameof(MessageEncodingType)}.");
		}
	}

	/// <summary>
	/// Writes the JSON representation of the object.
	/// </summary>
	/// <param name="writer">The <see cref="JsonWriter"/> to write to.</param>
	/// <param name="value">The value.</param>
	/// <param name="serializer">The calling serializer.</param>
	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
	{
		if (value == null)
		{
			writer.WriteNull();
			return;
		}

		// Values are always written as integers, never as names, so the integer branch of ReadJson
		// reads them back.
		writer.WriteValue((int)(MessageEncodingType)value);
	}
}
