using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.AspNetCore.Extensions;

using System;
using System.Collections.Generic;
using System.Net;

namespace Gallerel.WebAPICore.ApiControllers
{
    /// <summary>
    /// Manage Active Directory Groups stuff...
    /// </summary>
    [Route("api/ActiveDirectoryGroups")]
    [ApiController]
    public class ActiveDirectoryGroupsController : ControllerBase
    {
        private readonly ILogger<ActiveDirectoryGroupsController> _logger;
        private readonly Libraries.Core.ActiveDirectoryGroupManager _activeDirectoryGroupManager;

        /// <summary>
        /// Provides methods for managing Active Directory Groups...
        /// </summary>
        /// <param name="logger">Logger to use.</param>
        /// <param name="activeDirectoryGroupManager">Active Directory Groups domain service.</param>
        public ActiveDirectoryGroupsController(ILogger<ActiveDirectoryGroupsController> logger, Gallerel.Libraries.Core.ActiveDirectoryGroupManager activeDirectoryGroupManager)
        {
            this._logger = logger;
            _activeDirectoryGroupManager = activeDirectoryGroupManager;
        }

        #region Read Active Directory Groups
        /// <summary>
        /// Gets the list of Active Directory Groups from your Gallerel installation...
        /// </summary>
        /// <param name="includeDeleted">Whether to include deleted Active Directory Groups or not.</param>
        /// <param name="numberOfItems">Specifies the number of Active Directory Groups you want to get. You activly need to use this paramter to retreive any Active Directory Groups. Default is 25</param>
        /// <param name="page">Specifies the page that you want to get from the server. It will only work if the number of existing Active Directory Groups is more than the specified 'numberOfItems' query parameter. Default is 1.</param>
        /// <param name="filter">Filter you want to use on the list. Supported columns for filter are Name, Description, Domain and Created</param>
        /// <param name="orderBy">Specifies the order by you want to use on the list. For example adding the query parameter 'orderBy=name desc' will sort the list of Active Directory Groups by propery 'name' in a descending order.</param>
        /// <response code="200"> Request is validated and the list of Active Directory Groups is included in the response body. Empty list if no Active Directory Groups exist.</response>    
        /// <response code="401">Unauthorized for resource.</response>
        /// <response code="500">An unexpected error occured at our service.</response>
        [ProducesResponseType(typeof(IEnumerable<Gallerel.Libraries.Model.Config.ActiveDirectoryGroup>), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), (int)HttpStatusCode.Unauthorized)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), (int)System.Net.HttpStatusCode.InternalServerError)]
        [Route("")]
        [HttpGet]
        [Authorize(Policy = "Administrator")]
        public ActionResult<Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection> List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null)
        {
            try
            {
                _logger.LogInformation("List ActiveDirectoryGroups...");

                var result = new List<Libraries.Model.Config.ActiveDirectoryGroup>();
                int totalNumberOfActiveDirectoryGroups = 0;
                int unfilteredCount = 0;

                // A null includeDeleted is treated the same as false, so only active groups are
                // counted and listed unless the caller asks for deleted ones explicitly.
                if (includeDeleted != null && includeDeleted.Value)
                {
                    // Get the total number of Active Directory Group...
                    totalNumberOfActiveDirectoryGroups = _activeDirectoryGroupManager.CountAll(filter);
                    // The unfiltered count must use the same deleted-or-active scope as the
                    // filtered count, or the header would compare totals from two different sets
                    // of groups.
                    unfilteredCount = UnfilteredCount(true, filter, totalNumberOfActiveDirectoryGroups);

                    // Set next page if it exists...
                    if (WebAPICore.Helpers.ValidationHelper.ValidPaginationGetAll(totalNumberOfActiveDirectoryGroups, numberOfItems, page))
                    {
                        // When the pagination check fails, result stays the empty list created
                        // above, so an out-of-range page still returns 200 with no items. The
                        // pagination block still carries the real total.
                        result = _activeDirectoryGroupManager.GetAll(numberOfItems, page, filter, orderBy);
                    }
                }
                else
                {
                    // Get the total number of Active Directory Group...
                    totalNumberOfActiveDirectoryGroups = _activeDirectoryGroupManager.CountAllActive(filter);
                    unfilteredCount = UnfilteredCount(false, filter, totalNumberOfActiveDirectoryGroups);

                    // Set next page if it exists...
                    if (WebAPICore.Helpers.ValidationHelper.ValidPaginationGetAll(totalNumberOfActiveDirectoryGroups, numberOfItems, page))
                    {
                        result = _activeDirectoryGroupManager.GetAllActive(numberOfItems, page, filter, orderBy);
                    }
                }

                // The pagination object is built from the caller's page and numberOfItems even
                // when no page was fetched, so clients can see the total alongside the page they
                // asked for.
                var collection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(
                    HttpContext,
                    result,
                    new Libraries.Models.Generic.Api.Collection_Json.Pagination(totalNumberOfActiveDirectoryGroups, page, numberOfItems),
                    new Dictionary<string, string>() { { "X-Unfiltered-Number-Of-Items", unfilteredCount.ToString() } });

                return Ok(collection);
            }
            catch (Exception exception)
            {
                // The exception is passed into the error collection and the message is logged with
                // the request URI; only List logs failures, while the other actions return the 500
                // body without logging.
                var collection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection((int)System.Net.HttpStatusCode.InternalServerError, "Failed to list Active Directory Groups with the specified parameters.", exception);
                _logger.LogError(exception, "Uri: '{ActiveDirectoryGroups_List_RequestUri}', {ActiveDirectoryGroups_List_ErrorMessage}", HttpContext.GetRequestUriString(), collection.GetErrorMessageForLog());

                // Return 500 Internal Server Error with a Collection+Json formatted message...
                return StatusCode(500, collection);
            }
        }
        #endregion Read Active Directory Groups

        #region Get Active Directory Groups
        /// <summary>
        /// Gets an Active Directory Group by its unique id...
        /// </summary>
        /// <param name="id">The unique id for the Active Directory Group to get.</param>
        /// <response code="200">Request is validated and the Active Directory Group that matches the identifier is included in the response body.</response>    
        /// <response code="401">Unauthorized for resource.</response>
        /// <response code="404">No Active Directory Group with the specified id could be found.</response>
        /// <response code="500">An unexpected error occured at our service.</response>
        [ProducesResponseType(typeof(Gallerel.Libraries.Model.Config.ActiveDirectoryGroup), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), (int)HttpStatusCode.Unauthorized)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), (int)HttpStatusCode.InternalServerError)]
        [Route("{id:int}")]
        [HttpGet]
        [Authorize(Policy = "Administrator")]
        public ActionResult<Libraries.Models.Generic.Api.Collection_Json.ApiCollection> Get(int id)
        {
            // Get Active Directory Group by its unique id!
            var ActiveDirectoryGroup = _activeDirectoryGroupManager.GetById(id);

            // Not found...
            if (ActiveDirectoryGroup == null)
            {
                // The explicit cast to a null error list picks the GetApiCollection overload that
                // takes a list rather than an exception.
                var notFoundResultcollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection((int)System.Net.HttpStatusCode.NotFound, $"The specified ActiveDirectoryGroupId '{id}' does not match with any of the existing Active Directory Groups.", (List<Libraries.Models.Generic.Api.Collection_Json.Error>)null);

                // Return 404 Not found with a Collection+Json formatted message...
                return NotFound(notFoundResultcollection);
            }

            // Success...
            var okResultcollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, ActiveDirectoryGroup);

            // Return 200 OK with a Collection+Json formatted message containing the Active Directory Group in the 'data'-property... 
            return Ok(okResultcollection);
        }
        #endregion Get Active Directory Groups

        #region Get Active Directory Groups by name
        /// <summary>
        /// Gets an Active Directory Group (Global) by group name...
        /// </summary>
        /// <remarks>
        /// A name can contain any combination of Unicode characters, except for the following:
        /// The following characters are invalid: <code> ' &lt; &gt; ? [ ] { } + = | \ / ,</code>
        /// A name cannot: <code>begin with a period (.), end with a period, or end with a space.</code>
        /// If a period is used in the name, it may not be the first character or the last character. 
        /// Two or more periods may not be used in succession.
        /// A name cannot contain a space or a symbolic character ( *,<code> ,+,/,:,;,&lt;,=,&gt;,?,[,\,],|,"</code>
        /// or ASCII control characters 1 through 31) because these characters are used as separators.
        /// </remarks>
        /// <param name="name">The name for the Active Directory Group to get.</param>
        /// <response code="200">Request is validated and the Active Directory Group that matches the identifier is included in the response body.</response>    
        /// <response code="401">Unauthorized for resource.</response>
        /// <response code="404">No Active Directory Group with the specified name could be found.</response>
        /// <response code="500">An unexpected error occured at our service.</response>
        [ProducesResponseType(typeof(Gallerel.Libraries.Model.Config.ActiveDirectoryGroup), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), (int)HttpStatusCode.Unauthorized)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), (int)HttpStatusCode.InternalServerError)]
        [Route("GetByFullName")]
        [HttpGet, ActionName("GetByFullName")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<Libraries.Models.Generic.Api.Collection_Json.ApiCollection> GetByName(string name)
        {
            // Get Active Directory Group by its name!
            var ActiveDirectoryGroup = _activeDirectoryGroupManager.GetByFullName(name);

            // Not found...
            if (ActiveDirectoryGroup == null)
            {
                var notFoundResultcollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection((int)System.Net.HttpStatusCode.NotFound, "The specified name ('" + name + "') for the Active Directory Group does not match with any of the existing Active Directory Groups.", (List<Libraries.Models.Generic.Api.Collection_Json.Error>)null);

                // Return 404 Not found with a Collection+Json formatted message...
                return NotFound(notFoundResultcollection);
            }

            // Success...
            var okResultcollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, ActiveDirectoryGroup);

            // Return 200 OK with a Collection+Json formatted message containing the Active Directory Group in the 'data'-property... 
            return Ok(okResultcollection);
        }
        #endregion #region Get Active Directory Groups by name

        #region Name
        /// <summary>
        /// Checks to see if the specified name is available (or not) for updating/adding for Active Directory Group..
        /// </summary>
        /// <param name="name">The name to check.</param>
        /// <param name="id">Active Directory Group Id for the Active Directory Group we will update.</param>
        /// <remarks>
        /// A name can contain any combination of Unicode characters, except for the following:
        /// The following characters are invalid: <code> ' &lt; &gt; ? [ ] { } + = | \ / ,</code>
        /// A name cannot: <code>begin with a period (.), end with a period, or end with a space.</code>
        /// If a period is used in the name, it may not be the first character or the last character. 
        /// Two or more periods may not be used in succession.
        /// A name cannot contain a space or a symbolic character ( *,<code> ,+,/,:,;,&lt;,=,&gt;,?,[,\,],|,"</code>
        /// or ASCII control characters 1 through 31) because these characters are used as separators.
        /// </remarks>
        /// <response code="200">Request is validated.</response>    
        /// <response code="400">Input validation error.</response>
        /// <response code="401">Unauthorized for resource.</response>
        /// <response code="500">An unexpected error occured at our service.</response>
        [ProducesResponseType(typeof(bool), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), (int)HttpStatusCode.Unauthorized)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), (int)HttpStatusCode.InternalServerError)]
        [Route("IsNameAvailable")]
        [Route("{id:int}/IsNameAvailable")]
        [HttpGet, ActionName("IsNameAvailable")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<Libraries.Models.Generic.Api.Collection_Json.ApiCollection> IsNameAvailable(string name, int? id = null)
        {
            try
            {
                // Validate parameters...
                if (string.IsNullOrWhiteSpace(name))
                {
                    var badRequestResultcollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection((int)System.Net.HttpStatusCode.BadRequest, "The 'name' parameter must be specified", (List<Libraries.Models.Generic.Api.Collection_Json.Error>)null);

                    // Return 400 BadRequest with a Collection+Json formatted message...
                    return BadRequest(badRequestResultcollection);
                }

                bool available = false;

                // With an id, the group being edited may keep its current name; without an id,
                // only the manager's answer counts. An unknown id returns 404 before any
                // availability check runs.
                if (id != null)
                {
                    var ActiveDirectoryGroup = _activeDirectoryGroupManager.GetById(id.Value);

                    // Not found...
                    if (ActiveDirectoryGroup == null)
                    {
                        var notFoundResultcollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection((int)System.Net.HttpStatusCode.NotFound, $"The specified ActiveDirectoryGroupId '{id}' does not match with any of the existing Active Directory Groups.", (List<Libraries.Models.Generic.Api.Collection_Json.Error>)null);

                        // Return 404 Not found with a Collection+Json formatted message...
                        return NotFound(notFoundResultcollection);
                    }


                    // A case-insensitive match against the group's own stored name counts as
                    // available, so renaming a group to a different casing of its own name is
                    // allowed.
                    if (string.Compare(ActiveDirectoryGroup.DomainGroupName, name, System.StringComparison.CurrentCultureIgnoreCase) == 0)
                        available = true;
                }

                // The manager is consulted only when the name is not already the group's own,
                // which saves a lookup in the common case of an unchanged name.
                if (available == false)
                {
                    available = _activeDirectoryGroupManager.IsNameAvailable(name);
                }

                var result = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(
                     HttpContext,
                     available,
                     null,
                     null);

                return Ok(result);
            }
            catch (Exception exception)
            {
                var collection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection((int)System.Net.HttpStatusCode.InternalServerError, $"Failed to check if the name '{name}' is available for the specified Active Directory Group, or not.", exception);

                // Return 500 Internal Server Error with a Collection+Json formatted message...
                return StatusCode(500, collection);
            }
        }
        #endregion Name

        #region Delete Active Directory Groups
        /// <summary>
        /// Deletes an Active Directory Group by its unique id...
        /// </summary>
        /// <param name="id">The unique id for the Active Directory Group to delete.</param>
        /// <param name="correlationId">Correlation GUID used for database audit logging</param>
        /// <response code="200">Request is validated</response>    
        /// <response code="401">Unauthorized for resource.</response>
        /// <response code="500">An unexpected error occured at our service.</response>
        [ProducesResponseType(typeof(bool), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), (int)HttpStatusCode.Unauthorized)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), (int)HttpStatusCode.InternalServerError)]
        [Route("{id:int}")]
        [HttpDelete]
        [Authorize(Policy = "Administrator")]
        public ActionResult<Libraries.Models.Generic.Api.Collection_Json.ApiCollection> Delete(int id, Guid? correlationId = null)
        {
            try
            {
                // Only the id is filled in on the model passed to Delete; every other field keeps
                // its default. The endpoint returns true on success and does not check beforehand
                // whether the id exists.
                _activeDirectoryGroupManager.Delete(new Libraries.Model.Config.ActiveDirectoryGroup() { ActiveDirectoryGroupId = id }, correlationId ?? Libraries.Common.Generic.SequentialGuid.NewSequentialGuid());

                // Success...
                var okResultcollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, true);

                // Return 200 OK with a Collection+Json formatted message containing true/false for the operation, '{ 'data' : [ { 'name': 'value', 'ok' : false }] }'... 
                return Ok(okResultcollection);
            }
            catch (Exception exception)
            {
                var collection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection((int)System.Net.HttpStatusCode.InternalServerError, "Failed to delete the Active Directory Group with the specified Id.", exception);

                // Return 500 Internal Server Error with a Collection+Json formatted message...
                return StatusCode(500, collection);
            }
        }
        #endregion Delete Active Directory Groups

        #region Restore Active Directory Groups
        /// <summary>
        /// Restore an Active Directory Group by its unique id...
        /// </summary>
        /// <param name="id">The unique id for the Active Directory Group to restore.</param>
        /// <param name="correlationId">Correlation GUID used for database audit logging</param>
        /// <response code="200">Request is validated</response>    
        /// <response code="401">Unauthorized for resource.</response>
        /// <response code="500">An unexpected error occured at our service.</response>
        [ProducesResponseType(typeof(bool), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), (int)HttpStatusCode.Unauthorized)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), (int)HttpStatusCode.InternalServerError)]
        [Route("{id:int}/Restore")]
        [HttpPut]
        [Authorize(Policy = "Administrator")]
        public ActionResult<Libraries.Models.Generic.Api.Collection_Json.ApiCollection> Restore(int id, Guid? correlationId = null)
        {
            try
            {
                // A correlation id is created whenever the caller omits one, so every delete,
                // restore and save reaches the manager with an audit id.
                _activeDirectoryGroupManager.Restore(id, correlationId ?? Libraries.Common.Generic.SequentialGuid.NewSequentialGuid());

                // Success...
                var okResultcollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, true);

                // Return 200 OK with a Collection+Json formatted message containing true/false for the operation, '{ 'data' : [ { 'name': 'value', 'ok' : false }] }'... 
                return Ok(okResultcollection);
            }
            catch (Exception exception)
            {
                var collection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection((int)System.Net.HttpStatusCode.InternalServerError, "Failed to restore the Active Directory Group with the specified Id.", exception);

                // Return 500 Internal Server Error with a Collection+Json formatted message...
                return StatusCode(500, collection);
            }
        }
        #endregion Restore Active Directory Groups

        #region UPDATE Active Directory Groups
        /// <summary>
        /// Updates an Active Directory Group by its unique id with the specified input...
        /// </summary>
        /// <remarks>
        /// A name can contain any combination of Unicode characters, except for the following:
        /// The following characters are invalid: <code> ' &lt; &gt; ? [ ] { } + = | \ / ,</code>
        /// A name cannot: <code>begin with a period (.), end with a period, or end with a space.</code>
        /// If a period is used in the name, it may not be the first character or the last character. 
        /// Two or more periods may not be used in succession.
        /// A name cannot contain a space or a symbolic character ( *,<code> ,+,/,:,;,&lt;,=,&gt;,?,[,\,],|,"</code>
        /// or ASCII control characters 1 through 31) because these characters are used as separators.
        /// </remarks>
        /// <param name="id">The unique id for the Active Directory Group to update.</param>
        /// <param name="data">The input in JSON format containing the Group name used with the Active Directory Group.</param>
        /// <param name="correlationId">Correlation GUID used for database audit logging</param>
        /// <response code="200">Request is validated and the Active Directory Group that matches the identifier is updated and the updated Active Directory Group is included in the response body. See the related GET.</response>
        /// <response code="400">Input validation error.</response>
        /// <response code="401">Unauthorized for resource.</response>
        /// <response code="404">No Active Directory Group with the specified id could be found.</response>
        /// <response code="500">An unexpected error occured at our service.</response>
        [ProducesResponseType(typeof(Gallerel.Libraries.Model.Config.ActiveDirectoryGroup), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), (int)HttpStatusCode.Unauthorized)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), (int)HttpStatusCode.InternalServerError)]
        [Route("{id:int}")]
        [HttpPut]
        [Authorize(Policy = "Administrator")]
        public ActionResult<Libraries.Models.Generic.Api.Collection_Json.ApiCollection> Edit(int id, Libraries.Model.Config.ActiveDirectoryGroup data, Guid? correlationId = null)
        {
            try
            {
                // Check if route Id is found...
                var ActiveDirectoryGroup = _activeDirectoryGroupManager.GetById(id);

                // Not found...
                if (ActiveDirectoryGroup == null)
                {
                    var notFoundResultcollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection((int)System.Net.HttpStatusCode.NotFound, $"The specified ActiveDirectoryGroupId '{id}' does not match with any of the existing Active Directory Groups.", (List<Libraries.Models.Generic.Api.Collection_Json.Error>)null);

                    // Return 404 Not found with a Collection+Json formatted message...
                    return NotFound(notFoundResultcollection);
                }

                bool available = false;

                // The stored name is compared case-insensitively in the current culture, so
                // keeping the group's own name, even with different casing, never counts as a
                // clash with itself. Only a real rename asks the manager whether the new name is
                // free.
                if (string.Compare(ActiveDirectoryGroup.DomainGroupName, data.DomainGroupName, System.StringComparison.CurrentCultureIgnoreCase) == 0)
                    available = true;
                else
                    available = _activeDirectoryGroupManager.IsNameAvailable(data.DomainGroupName);

                // Add id to Active Directory Group...
                data.ActiveDirectoryGroupId = id;
                // Domain and Name are always overwritten from DomainName and GroupName before
                // validation, so any Domain or Name values sent in the body are ignored. This
                // mapping happens on update only; Add saves the body as it arrives.
                data.Domain = data.DomainName;
                data.Name = data.GroupName;
                // Validation runs after the id and the mapped fields are set, so rules that check
                // Domain, Name or the id see the values that will be saved. Name and reserved-name
                // errors are appended to the same list, so one 400 response reports every problem
                // at once.
                var errorList = WebAPICore.Helpers.ValidationHelper.ValidateItem(data);

                // Ok if available OR it's the from and the same Id!
                if (!available)
                {
                    errorList.Add(new Libraries.Models.Generic.Api.Collection_Json.Error() { Title = "Group name", Message = $"The Group name is already in use" });
                }

                // Administrators is renamed automatically and not allowed...
                if (Libraries.Common.Generic.Strings.Compare(data.GroupName, "Administrators", ignoreCase: true))
                {
                    errorList.Add(new Libraries.Models.Generic.Api.Collection_Json.Error() { Title = "Group name", Message = $"The specified group name 'Administrators' is not allowed by a Gallerel internal policy" });
                }

                // Stop if not validated...
                if (errorList.Count > 0)
                {
                    var badRequestResultcollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection((int)System.Net.HttpStatusCode.BadRequest, "Input error(s)", errorList);

                    // Return 400 BadRequest with a Collection+Json formatted message...
                    return BadRequest(badRequestResultcollection);
                }

                // The reserved-name and duplicate-name checks above run before Save, so a request
                // that fails them never reaches the manager.
                var result = _activeDirectoryGroupManager.Save(data, correlationId ?? Libraries.Common.Generic.SequentialGuid.NewSequentialGuid());

                // Success...
                var okResultcollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, result);

                // Return 200 OK with a Collection+Json formatted message containing the Active Directory Group in the 'data'-property... 
                return Ok(okResultcollection);
            }
            catch (Exception exception)
            {
                var collection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection((int)System.Net.HttpStatusCode.InternalServerError, "Failed to update the Active Directory Group with the specified Id.", exception);

                // Return 500 Internal Server Error with a Collection+Json formatted message...
                return StatusCode(500, collection);
            }
        }
        #endregion UPDATE Active Directory Groups

        #region ADD Active Directory Groups
        /// <summary>
        /// Adds a new Active Directory Group with the specified input...
        /// </summary>
        /// <param name="data">The input in JSON format containing the Active Directory Group.</param>
        /// <param name="correlationId">Correlation GUID used for database audit logging</param>
        /// <response code="201">Request is validated and the new Active Directory Group is added and the new Active Directory Group is included in the response body</response>
        /// <response code="400">Input validation error.</response>
        /// <response code="401">Unauthorized for resource.</response>
        /// <response code="500">An unexpected error occured at our service.</response>
        [ProducesResponseType(typeof(Gallerel.Libraries.Model.Config.ActiveDirectoryGroup), (int)HttpStatusCode.Created)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), (int)HttpStatusCode.Unauthorized)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), (int)HttpStatusCode.InternalServerError)]
        [Route("")]
        [ActionName("Add")]
        [HttpPost]
        [Authorize(Policy = "Administrator")]
        public ActionResult<Libraries.Models.Generic.Api.Collection_Json.ApiCollection> Add(Libraries.Model.Config.ActiveDirectoryGroup data, Guid? correlationId = null)
        {
            try
            {
                // Validation runs before the availability lookup, and both results go into one
                // list, so the caller sees format errors and a name clash together.
                var errorList = WebAPICore.Helpers.ValidationHelper.ValidateItem(data);

                // Add has no existing group to compare against, so any name the manager reports as
                // taken is refused, whatever its casing.
                var available = _activeDirectoryGroupManager.IsNameAvailable(data.DomainGroupName);

                // Ok if available...
                if (!available)
                {
                    errorList.Add(new Libraries.Models.Generic.Api.Collection_Json.Error() { Title = "Group name", Message = "The Group name '" + data.DomainGroupName + "' is already in use" });
                }

                // Administrators is renamed automatically and not allowed...
                if (Libraries.Common.Generic.Strings.Compare(data.GroupName, "Administrators", ignoreCase: true))
                {
                    errorList.Add(new Libraries.Models.Generic.Api.Collection_Json.Error() { Title = "Group name", Message = $"The specified group name 'Administrators' is not allowed by a Gallerel internal policy" });
                }

                // Return BadRequest if not validated...
                if (errorList.Count > 0)
                {
                    var badRequestResultcollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection((int)System.Net.HttpStatusCode.BadRequest, "Input error(s)", errorList);

                    // Return 400 BadRequest with a Collection+Json formatted message...
                    return BadRequest(badRequestResultcollection);
                }

                var result = _activeDirectoryGroupManager.Save(data, correlationId ?? Libraries.Common.Generic.SequentialGuid.NewSequentialGuid());

                // Success...
                var okResultcollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, result);

                // Return 201 Created with a Collection+Json formatted message containing the Active Directory Group in the 'data'-property... 
                return Created(okResultcollection.Collection.Href, okResultcollection);
            }
            catch (Exception exception)
            {
                var collection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection((int)System.Net.HttpStatusCode.InternalServerError, "Failed to add the Active Directory Group with the specified input.", exception);

                // Return 500 Internal Server Error with a Collection+Json formatted message...
                return StatusCode(500, collection);
            }

        }
        #endregion ADD Active Directory Groups

        /// <summary>
        /// Returns the group count with no filter applied, for the X-Unfiltered-Number-Of-Items
        /// header. With a null or empty filter the filtered total is already that number, so it is
        /// reused and the extra count query is skipped. Otherwise the manager is asked again with a
        /// null filter in the same scope. For example, 40 active groups of which 3 match the filter
        /// give a total of 3 and an unfiltered count of 40.
        /// </summary>
        private int UnfilteredCount(bool includeDeleted, string filter, int totalNumberOfActiveDirectoryGroups)
        {
            if (string.IsNullOrEmpty(filter))
            {
                return totalNumberOfActiveDirectoryGroups;
            }
            else
            {
                if (includeDeleted)
                {
                    return _activeDirectoryGroupManager.CountAll(null);
                }
                else
                {
                    return _activeDirectoryGroupManager.CountAllActive(null);
                }
            }
        }

        /// <summary>
        /// Gets the prefix for all routes to this service..
        /// </summary>
        internal static string RoutePrefix = "ActiveDirectoryGroups";
    }
}
