/*
 * Builds one API Management operation row. The constructor copies display fields from the
 * operation, composes the request path from the API path and the operation URL template, and
 * serializes the template parameters to a JSON string for the page. Computed properties then
 * derive the full gateway URL and a colour class from the HTTP method. The constructor
 * dereferences both apiOP.Properties and api.Properties, so both must be non-null.
 */
using Gallerel.Libraries.Azure.Models.ApiManagementServices;
using Gallerel.Libraries.Common.Generic;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace Gallerel.Agent.Azure.Models.ViewModels
{
    public class OperationView
    {
        public OperationView(Operation apiOP, string apiName, string apiManagementServiceName, API api)
        {
            ApiManagementServiceName = apiManagementServiceName;
            Name = apiOP.Properties.DisplayName;
            Description = apiOP.Properties.Description;
            Method = apiOP.Properties.Method;
            RequestUrl = GetRequestUrl(apiOP, apiName, api);
            OperationTemplateParameters = StringfyTemplateParameters(apiOP.Properties.TemplateParameters);
        }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Method { get; set; }
        public string AzurePortalUrl { get; set; }
        public string RequestUrl { get; set; }
        public string OperationTemplateParameters { get; set; }
        /// <summary>
        /// DELETE, PUT and POST each get their own class. Every other method, GET included, keeps
        /// the green default.
        /// </summary>
        public string HttpMethodtextColor
        {
            get
            {
                string textColor = "text-success";

                if (Strings.Compare(Method, "DELETE", true))
                {
                    textColor = "text-danger";
                }
                else
                if (Strings.Compare(Method, "PUT", true))
                {
                    textColor = "text-warning";
                }
                else
                if (Strings.Compare(Method, "POST", true))
                {
                    textColor = "text-info";
                }

                return textColor;
            }
        }
        public string ApiManagementServiceName { get; }

        /// <summary>
        /// Example: Path "orders" and urlTemplate "/items/{id}" give "/orders/items/{id}". An empty
        /// or null Path leaves just the template.
        /// </summary>
        private static string GetRequestUrl(Operation apiOP, string apiName, API api)
        {
            string suffix = string.Empty;
            if (!string.IsNullOrEmpty(api.Properties.Path))
            {
                suffix = "/" + api.Properties.Path;
            }

            return suffix + apiOP.Properties.urlTemplate;
        }

        /// <summary>
        /// Prefixes the https scheme and the service name to the gateway host suffix. The name is
        /// used as given, not lowercased as in OperationViewModel.ApiBaseUrl.
        /// </summary>
        public string FullRequestUrl
        {
            get
            {
                return "https://" + ApiManagementServiceName + ".azure-api.net" + RequestUrl;
            }
        }

        /// <summary>
        /// Writes JSON with single quotes and HTML-escaped strings, so the text contains no double
        /// quotes and HTML-sensitive characters inside strings are escaped. The writers are
        /// disposed before the builder is read, which flushes any buffered output into sb; reading
        /// inside the using blocks could return incomplete JSON.
        /// </summary>
        private static string StringfyTemplateParameters(List<ParameterContract> templateParameters)
        {
            var jsonSerializerSettings = new JsonSerializerSettings();
            jsonSerializerSettings.StringEscapeHandling = StringEscapeHandling.EscapeHtml;

            StringBuilder sb = new StringBuilder();
            using (StringWriter sw = new StringWriter(sb))
            using (JsonTextWriter jtw = new JsonTextWriter(sw))
            {
                jtw.QuoteChar = '\'';

                JsonSerializer ser = JsonSerializer.Create(jsonSerializerSettings);
                ser.Serialize(jtw, templateParameters);
            }

            return sb.ToString();
        }
    }
}
