// Stand-in for the XrmTooling connector's CrmServiceClient (not served here): it hands each call
// to the served SDK's OrganizationWebProxyClient at the connection string's Url; sign-in is not
// rebuilt, so no token goes with the calls.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Sdk.Query;
using Microsoft.Xrm.Sdk.WebServiceClient;

namespace Microsoft.Xrm.Tooling.Connector
{
    public class CrmServiceClient
    {
        private const string OrganizationServicePath = "/XRMServices/2011/Organization.svc/web?SdkClientVersion=9.0";

        private readonly OrganizationWebProxyClient _client;
        private readonly Dictionary<string, Type> _proxyTypes;

        /// <summary>
        /// Connects as the real client does: a WhoAmI call to the organization; a failure is not
        /// thrown but kept in LastCrmError and LastCrmException.
        /// </summary>
        public CrmServiceClient(string crmConnectionString)
        {
            try
            {
                var builder = new DbConnectionStringBuilder { ConnectionString = crmConnectionString };
                var url = builder.TryGetValue("Url", out var value) ? (string)value : throw new ArgumentException("The connection string has no Url");

                _proxyTypes = AppDomain.CurrentDomain.GetAssemblies()
                    .Where(a => a.GetCustomAttributes(typeof(ProxyTypesAssemblyAttribute), false).Length > 0)
                    .SelectMany(a => a.GetTypes())
                    .Select(t => new { Type = t, Name = t.GetCustomAttribute<EntityLogicalNameAttribute>()?.LogicalName })
                    .Where(t => t.Name != null)
                    .ToDictionary(t => t.Name, t => t.Type);

                _client = new OrganizationWebProxyClient(new Uri(url.TrimEnd('/') + OrganizationServicePath), false);
                _client.Execute(new OrganizationRequest("WhoAmI"));
                IsReady = true;
            }
            catch (Exception ex)
            {
                LastCrmException = ex;
                LastCrmError = ex.Message;
            }
        }

        public bool IsReady { get; }

        public string LastCrmError { get; } = string.Empty;

        public Exception LastCrmException { get; }

        /// <summary>
        /// The request goes out by its name and parameters; the answer comes back as the typed
        /// response of the request's message when the SDK holds one.
        /// </summary>
        public OrganizationResponse Execute(OrganizationRequest request)
        {
            var response = _client.Execute(new OrganizationRequest(request.RequestName) { Parameters = request.Parameters, RequestId = request.RequestId });

            var responseType = request.GetType().Assembly.GetType(request.GetType().FullName.Substring(0, request.GetType().FullName.Length - "Request".Length) + "Response");
            if (responseType == null || !typeof(OrganizationResponse).IsAssignableFrom(responseType) || responseType.IsInstanceOfType(response))
            {
                return response;
            }

            var typed = (OrganizationResponse)Activator.CreateInstance(responseType);
            typed.ResponseName = response.ResponseName;
            typed.Results = response.Results;
            return typed;
        }

        /// <summary>
        /// Entities whose logical name a proxy types assembly declares come back as that class.
        /// </summary>
        public EntityCollection RetrieveMultiple(QueryBase query)
        {
            var result = _client.RetrieveMultiple(query);
            var toEntity = typeof(Entity).GetMethod(nameof(Entity.ToEntity));

            for (var i = 0; i < result.Entities.Count; i++)
            {
                if (_proxyTypes.TryGetValue(result.Entities[i].LogicalName ?? string.Empty, out var type) && !type.IsInstanceOfType(result.Entities[i]))
                {
                    result.Entities[i] = (Entity)toEntity.MakeGenericMethod(type).Invoke(result.Entities[i], null);
                }
            }

            return result;
        }
    }
}
