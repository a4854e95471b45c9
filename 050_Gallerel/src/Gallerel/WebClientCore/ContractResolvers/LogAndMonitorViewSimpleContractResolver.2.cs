/*
 * Attaches a compact custom JSON converter to a fixed set of log view, monitor view and
 * configuration model types when Newtonsoft.Json builds their contracts. Every other type keeps
 * the default contract unchanged. DefaultContractResolver caches contracts by type, so the type
 * check runs when a type is first resolved, not on each serialization. The constructor clears the
 * naming strategy, so the properties of types without a converter keep their declared names.
 */
using System;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using Gallerel.Libraries.Model.Api.v4.LiveMonitor;
using Gallerel.Libraries.Model.Config;
using Gallerel.WebClientCore.JsonConverters;

namespace Gallerel.WebClientCore.ContractResolvers
{
    /// <summary>
    /// ContractResolver that holds logic for how to serialize/deserialize LogViews
    /// </summary>
    public class LogAndMonitorViewSimpleContractResolver : DefaultContractResolver
    {
        /// <summary>
        /// Clears the naming strategy so property names are kept as declared.
        /// </summary>
        public LogAndMonitorViewSimpleContractResolver()
        {
            // This is set in the constructor because contracts are cached once built, so changing
            // it later would not affect types already resolved.
            NamingStrategy = null;
        }

        protected override JsonContract CreateContract(Type objectType)
        {
            // The base call builds the full default contract first; the switch only replaces its
            // Converter, so unlisted types keep default serialization.
            var contract = base.CreateContract(objectType);

            // Matching uses exact type equality, so a class derived from LogView or any other
            // listed type gets no converter and is serialized by default rules.
            switch (objectType)
            {
                case var t when t == typeof(LogView):
                    contract.Converter = new LogViewSimpleJsonConverter();
                    break;

                case var t when t == typeof(Integration):
                    contract.Converter = new IntegrationSimpleJsonConverter();
                    break;

                case var t when t == typeof(Service):
                    contract.Converter = new ServiceSimpleJsonConverter();
                    break;

                case var t when t == typeof(Contract):
                    contract.Converter = new ContractSimpleJsonConverter();
                    break;

                case var t when t == typeof(MessageType):
                    contract.Converter = new MessageTypeSimpleJsonConverter();
                    break;

                case var t when t == typeof(EndPoint):
                    contract.Converter = new EndPointSimpleJsonConverter();
                    break;

                // The name is fully qualified because a bare System would refer to the System
                // namespace.
                case var t when t == typeof(Gallerel.Libraries.Model.Config.System):
                    contract.Converter = new SystemSimpleJsonConverter();
                    break;

                case var t when t == typeof(LogAgent):
                    contract.Converter = new LogAgentSimpleJsonConverter();
                    break;

                case var t when t == typeof(EndPointType):
                    contract.Converter = new EndPointTypeSimpleJsonConverter();
                    break;

                case var t when t == typeof(MonitorView):
                    contract.Converter = new MonitorViewSimpleJsonConverter();
                    break;

                case var t when t == typeof(LiveResource):
                    contract.Converter = new ResourceSimpleJsonConverter();
                    break;

                case var t when t == typeof(Category):
                    contract.Converter = new CategorySimpleJsonConverter();
                    break;

                case var t when t == typeof(Application):
                    contract.Converter = new ApplicationSimpleJsonConverter();
                    break;

                case var t when t == typeof(MonitorAgent):
                    contract.Converter = new MonitorAgentSimpleJsonConverter();
                    break;

                // Any type not listed above, including primitives and collections, falls through
                // here with its default contract.
                default:
                    break;
            }

            // The converter set above is used for that type wherever it appears, including when it
            // is nested inside another serialized object.
            return contract;
        }
    }
}
