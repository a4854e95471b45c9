/*
 * Writes a Contract as a JSON object of seven of its own fields, then adds its Service and System.
 * Each of these two is a nested object from its own simple converter, or null when absent.
 */
#nullable enable

using Gallerel.Libraries.Model.Config;

using Newtonsoft.Json;
using System;

namespace Gallerel.WebClientCore.JsonConverters;

public class ContractSimpleJsonConverter : JsonConverter
{
  public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
  {
    // The null-forgiving cast does no check, so the caller must pass a non-null Contract; a null
    // would fail at the first property read.
    Contract contract = (Contract)value!;

    writer.WriteStartObject();

    writer.WritePropertyName("ContractId");
    writer.WriteValue(contract.ContractId);

    writer.WritePropertyName("Name");
    writer.WriteValue(contract.Name);

    writer.WritePropertyName("Description");
    writer.WriteValue(contract.Description);

    writer.WritePropertyName("ArtifactRenaming");
    writer.WriteValue(contract.ArtifactRenaming);

    writer.WritePropertyName("IsDeleted");
    writer.WriteValue(contract.IsDeleted);

    writer.WritePropertyName("Changed");
    writer.WriteValue(contract.Changed);

    writer.WritePropertyName("Created");
    writer.WriteValue(contract.Created);


    writer.WritePropertyName("Service");
    if (contract.Service != null)
    {

      // Calling WriteJson directly writes the Service object as the value of the property just
      // named, whatever converters the serializer has registered.
      ServiceSimpleJsonConverter serviceSimpleJsonConverter = new ();
      serviceSimpleJsonConverter.WriteJson(writer, contract.Service, serializer);

    }
    else
      writer.WriteNull();

    writer.WritePropertyName("System");
    // System gets the same null check as Service, so its property name is always followed by a
    // value.
    if (contract.System != null)
    {

      SystemSimpleJsonConverter systemSimpleJsonConverter = new ();
      systemSimpleJsonConverter.WriteJson(writer, contract.System, serializer);

    }
    else
      writer.WriteNull();

    writer.WriteEndObject();
  }

  public override object? ReadJson(JsonReader reader, Type objectType,
   object? existingValue, JsonSerializer serializer)
  {
    throw new NotImplementedException();
  }

  public override bool CanConvert(Type objectType)
  {
    return true;
  }
}
