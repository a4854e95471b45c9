/*
 * Describes a call to an API-management operation, adding the operation's template parameters,
 * name, full URL and product to the generic request data.
 */
using Gallerel.Libraries.Azure.Models.ApiManagementServices;
using System.Collections.Generic;

namespace Gallerel.Agent.Azure
{
    public class InvokeApiObject : InvokeObject
    {
        public List<ParameterContract> TemplateParameters { get; set; }

        public string OperationName { get; set; }

        public string FullRequestUrl { get; set; }

        public string ApiProductName { get; set; }
    }
}
