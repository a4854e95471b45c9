/*
 * Sends Newtonsoft serialization of RepositoryBinding to its own ToJson writer, which the
 * converter can call because both are in this assembly. CanRead is false, so reading falls back to
 * Newtonsoft's default handling and ReadJson is never used.
 */
namespace Gallerel.Libraries.Contracts.LogRestApi.Context.RepositoryBinding.JsonConverters;

using System;
using Newtonsoft.Json;

public class RepositoryBindingConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(RepositoryBinding);
    }

    public override bool CanRead => false;

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        throw new NotImplementedException("Unnecessary because CanRead is false. The type will skip the converter.");
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        var repositoryBinding = (RepositoryBinding)value;
        repositoryBinding.ToJson(writer);
    }
}
