/*
 * A Newtonsoft contract resolver that attaches a short-form converter to each of a fixed set of
 * configuration and live resource types, so serializing them writes the compact shape those
 * converters produce. Every other type keeps the converter its default contract already had.
 */
using Newtonsoft.Json.Serialization;
using Gallerel.WebClientCore.JsonConverters;

namespace Gallerel.WebClientCore.ContractResolvers;

public class LogAndMonitorViewSimpleContractResolver : DefaultContractResolver
{
    public LogAndMonitorViewSimpleContractResolver()
    {
        // A null naming strategy keeps property names exactly as declared instead of renaming
        // them, for example to camel case.
        this.NamingStrategy = null;
    }

    protected override Newtonsoft.Json.Serialization.JsonContract CreateContract(System.Type objectType)
    {
        // The base call builds the normal contract first; only its converter is replaced, and the
        // base resolver caches the contract per type, so each converter is created once per type.
        var contract = base.CreateContract(objectType);

        // Matching uses exact type equality, so a subclass of a listed type gets no short-form
        // converter; serializing a List<LogView> keeps the list's default contract while each
        // LogView element uses LogViewSimpleJsonConverter.
        contract.Converter = objectType switch
        {
            var t when t == typeof(Libraries.Model.Config.LogView) => new LogViewSimpleJsonConverter(),
            var t when t == typeof(Libraries.Model.Config.Integration) => new IntegrationSimpleJsonConverter(),
            var t when t == typeof(Libraries.Model.Config.Service) => new ServiceSimpleJsonConverter(),
            var t when t == typeof(Libraries.Model.Config.Contract) => new ContractSimpleJsonConverter(),
            var t when t == typeof(Libraries.Model.Config.MessageType) => new MessageTypeSimpleJsonConverter(),
            var t when t == typeof(Libraries.Model.Config.EndPoint) => new EndPointSimpleJsonConverter(),
            var t when t == typeof(Libraries.Model.Config.System) => new SystemSimpleJsonConverter(),
            var t when t == typeof(Libraries.Model.Config.LogAgent) => new LogAgentSimpleJsonConverter(),
            var t when t == typeof(Libraries.Model.Config.EndPointType) => new EndPointTypeSimpleJsonConverter(),
            var t when t == typeof(Libraries.Model.Config.MonitorView) => new MonitorViewSimpleJsonConverter(),
            var t when t == typeof(Libraries.Model.Api.v4.LiveMonitor.LiveResource) => new ResourceSimpleJsonConverter(),
            var t when t == typeof(Libraries.Model.Config.Category) => new CategorySimpleJsonConverter(),
            var t when t == typeof(Libraries.Model.Config.Application) => new ApplicationSimpleJsonConverter(),
            var t when t == typeof(Libraries.Model.Config.MonitorAgent) => new MonitorAgentSimpleJsonConverter(),
            _ => contract.Converter
        };

        return contract;
    }
}
