/*
 * Base for all binding parts: holds Name and by default writes {"Name":value}, the form
 * BindDomain, BindSystem and BindIntegration use unchanged; StringLength applies only during
 * validation.
 */
namespace Gallerel.Libraries.Contracts.LogRestApi.Context.RepositoryBinding.Base;

using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

public class BindBaseItem
{
    [StringLength(256)]
    public string Name { get; set; }

    /// <summary>
    /// BindBaseItem to json.
    /// </summary>
    /// <param name="writer"></param>
    internal virtual void ToJson(JsonWriter writer)
    {
        writer.WriteStartObject();

        writer.WritePropertyName("Name");
        writer.WriteValue(this.Name);

        writer.WriteEndObject();

    }
}
