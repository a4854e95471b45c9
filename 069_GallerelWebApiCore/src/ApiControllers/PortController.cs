/*
 * Serves administrator-only read endpoints for ports. These are a paged listing, a single-port
 * fetch, and two views of a port's stored byte payload. The payload is decoded as UTF-8 JSON into
 * parcels and returned either as a plain list or wrapped in a pallet carrying the port's source
 * metadata and the requesting user's name. Every result, including the 404 for an unknown id, is
 * wrapped by ApiCollectionHelper into a collection envelope. The constructor stores the injected
 * managers and reads the contracts setting once through the shared application cache.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Text;
using ModelConfig = Gallerel.Libraries.Model.Config;
using ModelParcels = Gallerel.Libraries.Model.Parcels;
using Newtonsoft.Json;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Utils;
using Gallerel.WebAPICore.Helpers;
using LazyCache;
using Microsoft.Extensions.Logging;

namespace Gallerel.WebApiCore.ApiControllers
{
    [ApiController]
    [Route("api/Port")]
    public partial class PortController : ControllerBase
    {
        /// <summary>
        /// References supplied by dependency injection, stored unchanged by the constructor; the
        /// port actions read data through _portManager and the user name through _userService.
        /// </summary>
        readonly ILogger<PortController> _logger;
        readonly PortManager _portManager;
        readonly IntegrationManager _integrationManager;
        readonly ServiceManager _serviceManager;
        readonly MessageTypeManager _messageTypeManager;
        readonly EndPointManager _endPointManager;
        readonly SystemManager _systemManager;
        readonly ArticleManager _articleManager;
        readonly ArticleTagManager _articleTagManager;
        readonly ContractManager _contractManager;
        readonly CustomFieldManager _customFieldManager;
        readonly CustomMetaDataManager _customMetaDataManager;
        readonly LogAgentManager _logAgentManager;
        readonly UserManager _userManager;
        readonly RoleManager _roleManager;
        readonly LogViewManager _logViewManager;
        readonly ExternalInstanceManager _externalInstanceManager;
        readonly SystemParameterManager _systemParameterManager;
        readonly CustomValueManager _customValueManager;
        readonly TransportContractManager _transportContractManager;
        readonly Gallerel.Libraries.Authorization.Services.UserService _userService;

        /// <summary>
        /// Flag derived from a system parameter; it is fixed for the life of this controller
        /// instance once the constructor has run.
        /// </summary>
        private readonly bool _useContracts;

        /// <summary>
        /// Map from log-agent id to agent, held per controller instance; because ASP.NET Core
        /// creates a new controller for each request by default, its entries don't carry over
        /// between requests.
        /// </summary>
        readonly Dictionary<long, ModelConfig.LogAgent> logAgentsFetched = new Dictionary<long, ModelConfig.LogAgent>();

        const string TYPE_ADD = "Add";
        const string TYPE_EDIT = "Edit";

        /// <summary>
        /// Takes every dependency from the container, so each manager must be registered there or
        /// controller activation fails before any action runs.
        /// </summary>
        public PortController(
            ILogger<PortController> logger,
            IAppCache cache,
            PortManager portManager,
            IntegrationManager integrationManager,
            ServiceManager serviceManager,
            MessageTypeManager messageTypeManager,
            EndPointManager endPointManager,
            SystemManager systemManager,
            ArticleManager articleManager,
            ArticleTagManager articleTagManager,
            ContractManager contractManager,
            CustomFieldManager customFieldManager,
            CustomMetaDataManager customMetaDataManager,
            LogAgentManager logAgentManager,
            UserManager userManager,
            RoleManager roleManager,
            LogViewManager logViewManager,
            ExternalInstanceManager externalInstanceManager,
            SystemParameterManager systemParameterManager,
            CustomValueManager customValueManager,
            TransportContractManager transportContractManager,
            Gallerel.Libraries.Authorization.Services.UserService userService)
        {
            _logger = logger;
            _portManager = portManager;
            _integrationManager = integrationManager;
            _serviceManager = serviceManager;
            _messageTypeManager = messageTypeManager;
            _endPointManager = endPointManager;
            _systemManager = systemManager;
            _articleManager = articleManager;
            _articleTagManager = articleTagManager;
            _contractManager = contractManager;
            _customFieldManager = customFieldManager;
            _customMetaDataManager = customMetaDataManager;
            _logAgentManager = logAgentManager;
            _userManager = userManager;
            _roleManager = roleManager;
            _logViewManager = logViewManager;
            _externalInstanceManager = externalInstanceManager;
            _systemParameterManager = systemParameterManager;
            _customValueManager = customValueManager;
            _transportContractManager = transportContractManager;
            _userService = userService;

            // GetOrAdd runs the factory only when the key is absent from the cache, so the system
            // parameter is read once and later controllers reuse the cached result under this
            // shared key until it is evicted.
            _useContracts = cache.GetOrAdd("BaseApiController_UseContracts", () =>
            {
                // bool.Parse accepts "true" or "false" in any letter case; any other stored text
                // throws FormatException, which aborts construction and therefore the request.
                return bool.Parse(systemParameterManager.GetByKey(SystemParameterKeys.UseContracts).Value);
            });
        }

        #region Method: Get
        /// <summary>        
        /// Get all existing ports.
        /// </summary>
        [ProducesResponseType(typeof(IEnumerable<ModelConfig.Port>), 200)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), 401)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), 500)]
        [HttpGet()]
        [Route("")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", bool includeProcessed = false, string orderBy = null)
        {
            // Starts as an empty list so that when pagination validation rejects the request the
            // envelope still holds an empty collection rather than null.
            IEnumerable<ModelConfig.Port> ports = new List<ModelConfig.Port>();

            var totalNumberOfPorts = 0;

            // A null includeDeleted is treated as false, so by default only active ports are
            // counted and returned.
            if (includeDeleted == null ? false : (bool)includeDeleted)
            {
                // The total is counted before fetching so the pagination check can compare the
                // requested page against it, and the same total is reported in the response.
                totalNumberOfPorts = _portManager.CountAll(filter, includeProcessed);

                // When the check fails, no page is fetched, but the response is still 200 with the
                // real total and the requested page values.
                if (ValidationHelper.ValidPaginationGetAll(totalNumberOfPorts, numberOfItems, page))
                {
                    ports = _portManager.GetAll(numberOfItems, page, filter, includeProcessed, orderBy);
                }
            }
            else
            {
                // The active branch mirrors the one above, using the active-only count and fetch
                // so the total and the page come from the same set.
                totalNumberOfPorts = _portManager.CountAllActive(filter, includeProcessed);

                if (ValidationHelper.ValidPaginationGetAll(totalNumberOfPorts, numberOfItems, page))
                {
                    ports = _portManager.GetAllActive(numberOfItems, page, filter, includeProcessed, orderBy);
                }
            }

            // Pagination carries the total, the current page and the page size, letting a client
            // work out how many further pages to request.
            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ports, new Pagination(totalNumberOfPorts, page, numberOfItems));

            return Ok(apiCollection);
        }

        /// <summary>        
        /// Get an existing port based on id.
        /// </summary>
        [ProducesResponseType(typeof(ModelConfig.Port), 200)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), 401)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), 404)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), 500)]
        [HttpGet()]
        [Route("{id:int}")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Get(int id, bool basicModel = false)
        {
            // A lookup that finds nothing returns null here, which the next check turns into a
            // 404.
            var port = _portManager.GetById(id);

            if (port == null)
            {
                // The error envelope embeds the numeric 404 status and the requested id, so the
                // client can see which id failed.
                var errorApiCollection = ApiCollectionHelper.GetApiCollection((int)System.Net.HttpStatusCode.NotFound, $"Not Found, The provided port id '{id}' does not match with any of the existing ports.");

                return NotFound(errorApiCollection);
            }

            // With basicModel set, the payload bytes are cleared on the returned object, so the
            // response holds only the port's descriptive fields.
            if (basicModel == true)
            {
                // We just need to remove data for a smaller JSON response payload...
                port.Data = null;
            }

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, port);

            return Ok(apiCollection);
        }

        #region Method: Parcels
        /// <summary>        
        /// Get parcels from an existing port in an collection+json response format.
        /// </summary>
        [ProducesResponseType(typeof(IEnumerable<ModelParcels.Parcel>), 200)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), 401)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), 404)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), 500)]
        [HttpGet]
        [Route("{id:int}/Parcels")]
        [ActionName("Parcels")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Parcels(int id)
        {
            // Same lookup and 404 handling as Get, repeated because each action must reject an
            // unknown id before touching the payload.
            var port = _portManager.GetById(id);

            if (port == null)
            {
                var errorApiCollection = ApiCollectionHelper.GetApiCollection((int)System.Net.HttpStatusCode.NotFound, $"Not Found, The provided port id '{id}' does not match with any of the existing ports.");

                return NotFound(errorApiCollection);
            }

            // The payload is expected to be UTF-8 text holding a JSON array of parcels; a null
            // Data makes Encoding.GetString throw, and text that is not such an array fails in
            // deserialization, either way surfacing as an error response.
            List<ModelParcels.Parcel> parcels = JsonConvert.DeserializeObject<List<ModelParcels.Parcel>>(Encoding.UTF8.GetString(port.Data));

            // All parcels are returned at once, so the count is passed as the total while page and
            // page size are given as -1 instead of real paging values.
            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, parcels, new Pagination(parcels.Count, -1, -1));

            return Ok(apiCollection);
        }

        /// <summary>        
        /// Get pallet from an existing port in an collection+json response format.
        /// </summary>
        /// <remarks>The Pallet object consists of all Parcels that are part of the Port ended in the Port node</remarks>
        [ProducesResponseType(typeof(ModelParcels.Pallet), 200)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), 401)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), 404)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), 500)]
        [HttpGet]
        [Route("{id:int}/Pallet")]
        [ActionName("Pallet")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Pallet(int id)
        {
            // Same lookup and 404 handling as the other id-based actions.
            var port = _portManager.GetById(id);

            if (port == null)
            {
                var errorApiCollection = ApiCollectionHelper.GetApiCollection((int)System.Net.HttpStatusCode.NotFound, $"Not Found, The provided port id '{id}' does not match with any of the existing ports.");

                return NotFound(errorApiCollection);
            }

            // Decoded exactly as in Parcels, so both endpoints accept and reject the same stored
            // payloads.
            List<ModelParcels.Parcel> parcels = JsonConvert.DeserializeObject<List<ModelParcels.Parcel>>(Encoding.UTF8.GetString(port.Data));

            // Created is the server's local time when this request runs, not when the port was
            // stored, and CreatedBy is the name of the user making the request, so two calls for
            // the same port can yield different pallets.
            ModelParcels.Pallet pallet = new ModelParcels.Pallet
            {
                SourceVersion = port.Version,
                SourceCustomer = port.SourceCustomer,
                SourceEnvironment = port.SourceEnvironment,
                Data = parcels,
                Description = port.Description,
                Created = DateTime.Now,
                CreatedBy = _userService.GetCurrentUser().Name
            };

            // The pallet is returned as a single item with no pagination, unlike the Parcels list.
            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, pallet);

            return Ok(apiCollection);
        }
        #endregion
        #endregion
    }
}
