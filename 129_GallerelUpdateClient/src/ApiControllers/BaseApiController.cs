using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web.Http;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Loggers;
using Gallerel.Libraries.Service.Models;
using Gallerel.UpdateClient.Helpers;
using LazyCache;
using Newtonsoft.Json;

namespace Gallerel.UpdateClient.ApiControllers
{
    /// <summary>
    /// What every API controller of the client shares: the settings file of customers, the versions folder, a cache,
    /// the Collection+JSON answers and the calls relayed to an update service.
    /// </summary>
    public abstract class BaseApiController : ApiController
    {
        private static readonly IAppCache SharedCache = new CachingService();

        protected readonly AppJsonHelper _appJsonHelper = new AppJsonHelper(DataFolder.Root);

        protected readonly IAppCache _cache = SharedCache;

        protected readonly Log4NetLogger Log;

        protected BaseApiController()
        {
            IServiceSettings settings = new ServiceSettings { ServiceName = "Gallerel Update Client", EnableDebugOutput = true };
            Log = new Log4NetLogger(ref settings);
        }

        /// <summary>
        /// The product versions uploaded to the client, one folder per version.
        /// </summary>
        protected string UpdatesFolder => GetPath("versions");

        protected string GetPath(string name) => DataFolder.GetPath(name);

        protected HttpResponseMessage Response_Ok(Collection collection)
        {
            return Json(HttpStatusCode.OK, new ApiCollection { Collection = collection });
        }

        /// <summary>
        /// OK with an ETag of the body; a request whose If-None-Match holds it gets 304.
        /// </summary>
        protected HttpResponseMessage Response_Ok_WithEtag(HttpRequestMessage request, Collection collection)
        {
            var body = JsonConvert.SerializeObject(new ApiCollection { Collection = collection });
            var etag = new EntityTagHeaderValue("\"" + Convert.ToBase64String(System.Security.Cryptography.SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(body))) + "\"");
            if (request?.Headers.IfNoneMatch.Contains(etag) == true)
                return new HttpResponseMessage(HttpStatusCode.NotModified);
            var response = new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(body, Encoding.UTF8, "application/json") };
            response.Headers.ETag = etag;
            return response;
        }

        protected HttpResponseMessage Response_NotFound(HttpRequestMessage request, string code, string title, string message)
        {
            return Json(HttpStatusCode.NotFound, new ApiCollection { Collection = new Collection { Error = new Error { Code = code, Title = title, Message = message } } });
        }

        protected HttpResponseMessage Response_Exception(HttpRequestMessage request, Exception exception, string message = null)
        {
            Log.LogError(message ?? exception.Message, exception);
            return Json(HttpStatusCode.InternalServerError, new ApiCollection
            {
                Collection = new Collection { Error = new Error { Code = "500", Title = "Internal Server Error", Message = message ?? exception.Message } }
            });
        }

        /// <summary>
        /// Posts the body to the update service's operation and answers its single result as T, or the service's
        /// error with its status.
        /// </summary>
        protected HttpResponseMessage PostToService<T>(string address, string operation, object body)
        {
            var response = Relay(address, operation, body, out var apiCollection);
            if (response != null)
                return response;
            return Response_Ok(new Collection { Items = new System.Collections.Generic.List<Item> { new Item { Data = apiCollection.ToObject<T>() } } });
        }

        /// <summary>
        /// Posts the body to the update service's search operation and answers its items as they are.
        /// </summary>
        protected HttpResponseMessage PostSearch(string address, string operation, object body)
        {
            return Relay(address, operation, body, out var apiCollection) ?? Response_Ok(apiCollection.Collection);
        }

        private HttpResponseMessage Relay(string address, string operation, object body, out ApiCollection apiCollection)
        {
            var requester = new ApiConnectionManager(address, UpdateServiceKey);
            var apiResponse = requester.PostAction(operation, body);
            apiCollection = string.IsNullOrEmpty(apiResponse.Body) ? null : JsonConvert.DeserializeObject<ApiCollection>(apiResponse.Body);
            if (apiCollection?.Collection?.Error != null || apiCollection == null)
            {
                var status = apiResponse.StatusCode == 0 ? HttpStatusCode.BadGateway : apiResponse.StatusCode;
                return Json(status == HttpStatusCode.OK ? HttpStatusCode.BadGateway : status, apiCollection ?? new ApiCollection
                {
                    Collection = new Collection { Error = new Error { Code = ((int)HttpStatusCode.BadGateway).ToString(), Title = "The update service did not answer", Message = apiResponse.Exception?.Message } }
                });
            }

            return null;
        }

        /// <summary>
        /// The update services' X-ApiKey, from the settings (appSettings UpdateServiceKey).
        /// </summary>
        protected static string UpdateServiceKey => UpdateHelper.UpdateServiceKey;

        private static HttpResponseMessage Json(HttpStatusCode status, ApiCollection apiCollection)
        {
            return new HttpResponseMessage(status) { Content = new StringContent(JsonConvert.SerializeObject(apiCollection), Encoding.UTF8, "application/json") };
        }
    }
}
