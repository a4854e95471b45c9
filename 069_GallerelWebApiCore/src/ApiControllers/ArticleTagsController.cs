/*
 * Exposes article tags over HTTP under api/ArticleTags, handing all data work to an injected
 * ArticleTagManager and wrapping every reply, success or error, in an ApiCollection built by
 * ApiCollectionHelper. The read actions (Search, Get, GetByName, IsNameAvailable) look tags up and
 * answer 200 or 404. The write actions (Delete, HardDelete, Clear, Restore, Edit, Add) pass the
 * manager a correlation id, and make a sequential GUID when the caller sends none. Edit and Add
 * run ValidateItem themselves and gather name clashes into the same error list before answering
 * 400. Every action except Get and GetByName catches any exception, logs it with the request URI
 * and returns a 500 ApiCollection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Helpers;
using static Gallerel.WebAPICore.Helpers.ValidationHelper;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.Common.Extensions;
using Gallerel.Libraries.Common.Generic;
using static Gallerel.Libraries.DAL.Config.ArticleTags;

namespace Gallerel.WebApiCore.ApiControllers
{
    /// <summary>
    /// Order = int.MinValue sorts this filter ahead of any filter with a higher Order value.
    /// </summary>
    [ApiController]
    [DisableDefaultModelStateValidation(Order = int.MinValue)]
    [Route("api/ArticleTags")]
    public class ArticleTagsController : ControllerBase
    {
        /// <summary>
        /// Logger used only in the catch blocks to record failures with the request URI.
        /// </summary>
        private readonly ILogger<ArticleTagsController> _logger;
        /// <summary>
        /// Single data gateway for every action; the controller never touches storage directly.
        /// </summary>
        private readonly ArticleTagManager _articleTagManager;

        /// <summary>
        /// Both dependencies come from dependency injection and are kept for the life of the
        /// controller instance.
        /// </summary>
        public ArticleTagsController(ILogger<ArticleTagsController> logger, ArticleTagManager articleTagManager)
        {
            _logger = logger;
            _articleTagManager = articleTagManager;
        }

        /// <summary>
        /// Response shape for Search when includeUses is true: a copy of the tag's own fields plus
        /// its usage list looked up by tag id.
        /// </summary>
        class ArticleTagWithUsage : ArticleTag
        {
            public List<ArticleTagUsage> Usage { get; set; }

            /// <summary>
            /// ArticleTagId must hold a value because .Value is read, and tagUsage must be non-null
            /// because ContainsKey is called on it.
            /// </summary>
            public ArticleTagWithUsage(ArticleTag tag, System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<ArticleTagUsage>> tagUsage)
            {
                this.ArticleTagId = tag.ArticleTagId;
                this.Name = tag.Name;
                this.IsActive = tag.IsActive;
                this.IsDeleted = tag.IsDeleted;

                this.CreatedBy = tag.CreatedBy;
                this.Created = tag.Created;
                this.ChangedBy = tag.ChangedBy;
                this.Changed = tag.Changed;

                // A tag with no entry in the dictionary keeps Usage as null rather than an empty
                // list.
                if (tagUsage.ContainsKey(this.ArticleTagId.Value))
                    this.Usage = tagUsage[this.ArticleTagId.Value];
            }
        }

        /// <summary>
        /// Matches the "ArticleTags" segment used in the class route.
        /// </summary>
        internal static string RoutePrefix = "ArticleTags";

        /// <summary>
        /// Search for Article Tags based in input search parameters.
        /// </summary>
        [ProducesResponseType(typeof(System.Collections.Generic.IEnumerable<ArticleTag>), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("Search")]
        [HttpGet]
        [ActionName("Search")]
        [Authorize(Policy = "Administrator | Repository_A | LogViews | MonitorViews:Repository_Articles")]
        public ActionResult<ApiCollection> Search(int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null, bool includeDeleted = false, bool includeUses = false)
        {
            // Counts first, then fetches a page only if that count and the paging inputs pass
            // validation. With the defaults of 25 items and page 1, a count of 0 still returns 200
            // with an empty list.
            try
            {
                var result = new List<ArticleTag>();
                int count = 0;
                Dictionary<int, List<ArticleTagUsage>> tagUsage = null;

                // includeUses is passed to the count as well, so the total in Pagination is
                // computed on the same terms as the page that follows.
                count = _articleTagManager.CountSearch(filter, includeDeleted, includeUses);

                // When this check fails, result stays the empty list created above and the reply
                // is an empty page that still carries the real count.
                if (ValidationHelper.ValidPaginationGetAll(count, numberOfItems, page))
                {
                    // The overload with the out parameter also fills tagUsage, a map from tag id
                    // to that tag's usage rows.
                    if (includeUses)
                        result = _articleTagManager.Search(out tagUsage, numberOfItems, page, filter, orderBy, includeDeleted);
                    else
                        result = _articleTagManager.Search(numberOfItems, page, filter, orderBy, includeDeleted);
                }

                // This branch depends only on the flag, not on whether a search ran. If pagination
                // was rejected, tagUsage is still null, but result is empty, so the constructor
                // that reads it is never called.
                if (includeUses)
                {
                    // Each tag is wrapped so its usage list is serialized next to its fields.
                    var articleTagWithUsages = result.Select(at => new ArticleTagWithUsage(at, tagUsage)).ToList();

                    var okApiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, articleTagWithUsages, new Pagination(count, page, numberOfItems));

                    return Ok(okApiCollection);
                }
                else
                {
                    var okApiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, result, new Pagination(count, page, numberOfItems));

                    return Ok(okApiCollection);
                }
            }
            catch (Exception ex)
            {
                // The error collection is built before logging so the same message goes both to
                // the log and to the client.
                var error = ApiCollectionHelper.GetApiCollection(500, "Failed to search for Article Tags with specified query parameters");

                // The named placeholders become structured log properties, keyed per action, with
                // the request URI and the error text as values.
                _logger.LogError(ex, "Uri: '{ArticleTags_Search_RequestUri}', {ArticleTags_Search_ErrorMessage}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());

                return StatusCode(500, error);
            }
        }

        /// <summary>
        /// Gets a specific Article Tag by Id.
        /// </summary>
        [ProducesResponseType(typeof(ArticleTag), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("{id:int}")]
        [HttpGet]
        [Authorize(Policy = "Repository_A:Repository_Articles")]
        public ActionResult<ApiCollection> Get(int id)
        {
            // 1. Find the ArticleTag
            var articleTag = _articleTagManager.GetById(id);

            // There is no try/catch here, so an exception from GetById reaches the framework's own
            // error handling instead of becoming a 500 ApiCollection.
            if (articleTag == null)
            {
                // The id is echoed back in the message so the caller can see which lookup failed.
                var errorApiCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided Article Tag id '{id}' does not match with any of the existing ArticleTags");

                return NotFound(errorApiCollection);
            }

            // 2. Return 200 OK with the located ArticleTag
            var okApiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, articleTag, new Pagination(1, 1, 1));

            // The reply carries a Pagination of one item on one page; GetByName passes no
            // Pagination at all.
            return Ok(okApiCollection);
        }

        /// <summary>
        /// Gets an Article Tag by Name.
        /// </summary>
        /// <param name="name">The Name of the Article Tag</param>
        /// <returns>The Article Tag</returns>
        [ProducesResponseType(typeof(ArticleTag), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("GetByName")]
        [HttpGet]
        [ActionName("GetByName")]
        [Authorize(Policy = "Repository_A:Repository_Articles")]
        public ActionResult<ApiCollection> GetByName(string name)
        {
            // 1. Find the ArticleTag
            var articleTag = _articleTagManager.GetByName(name);

            // The name is handed to the manager as received, including null or blank; any failure
            // there is not caught here.
            if (articleTag == null)
            {
                // As with Get, a missing tag yields 404, not an empty 200.
                var errorApiCollection = ApiCollectionHelper.GetApiCollection(404, "Not Found. The provided Tag name '" + name + "' does not match with any of the existing Tags");

                return NotFound(errorApiCollection);
            }

            // 2. Return 200 OK with the located ArticleTag
            var okApiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, articleTag);

            return Ok(okApiCollection);
        }

        /// <summary>
        /// Check if Article Tag Name is available.
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(bool), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 400)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("IsNameAvailable")]
        [Route("{id:int}/IsNameAvailable")]
        [ActionName("IsNameAvailable")]
        [Authorize(Policy = "Repository_A:Repository_Articles")]
        public ActionResult<ApiCollection> IsNameAvailable(string name, int? id = null)
        {
            // Answers true when the name may be used. When an id is given, the tag's own current
            // name counts as available to it, so an edit that keeps the name is not reported as a
            // clash.
            try
            {
                // A null, empty or whitespace-only name is rejected with 400 before any lookup.
                if (String.IsNullOrWhiteSpace(name))
                {
                    var errorApiCollection1 = ApiCollectionHelper.GetApiCollection(400, "Bad Request. A value for parameter: 'name' must be specified");

                    return BadRequest(errorApiCollection1);
                }

                // Starts pessimistic; only the self-match below or the manager can set it true.
                var nameIsAvailable = false;

                // Check if we should include ids
                if (id != null)
                {
                    // 1. Find the ArticleTag
                    var articleTag = _articleTagManager.GetById(id.Value);

                    // An id that matches no tag gives 404 instead of a true or false answer.
                    if (articleTag == null)
                    {
                        var errorApiCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided Article Tag id '{id}' does not match with any of the existing ArticleTags");

                        return NotFound(errorApiCollection);
                    }

                    // The comparison uses the current culture and ignores case. For example, tag 7
                    // named "News" checked with "news" and id 7 gives true without asking the
                    // manager.
                    if (String.Compare(articleTag.Name, name, System.StringComparison.CurrentCultureIgnoreCase) == 0)
                        nameIsAvailable = true;
                }

                // The manager is consulted only when the self-match did not already settle it.
                if (!nameIsAvailable)
                    nameIsAvailable = _articleTagManager.IsNameAvailable(name);

                // The bool itself is the payload of the collection.
                var okApiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, nameIsAvailable);
                    
                return Ok(okApiCollection);
            }
            catch (Exception ex)
            {
                var error = ApiCollectionHelper.GetApiCollection(500, "Failed to check if name is available for Article Tag");

                _logger.LogError(ex, "Uri: '{ArticleTags_IsNameAvailable_RequestUri}', {ArticleTags_IsNameAvailable_ErrorMessage}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());

                return StatusCode(500, error);
            }
        }

        /// <summary>
        /// Deletes an Article Tag (Soft Delete).
        /// </summary>
        [ProducesResponseType(typeof(bool), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("{id:int}")]
        [HttpDelete]
        [Authorize(Policy = "Repository_A:Repository_Articles")]
        public ActionResult<ApiCollection> Delete(int id, Guid? correlationId = null)
        {
            // Soft delete: the manager receives an ArticleTag with only ArticleTagId set, so any
            // other field it reads will hold its default value.
            try
            {
                // 1. Delete
                _articleTagManager.Delete(new ArticleTag { ArticleTagId = id }, correlationId ?? SequentialGuid.NewSequentialGuid());

                // 2. Return response
                var okApiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, true);

                // true is returned whenever the manager call does not throw; the controller never
                // checks here that the id existed.
                return Ok(okApiCollection);
            }
            catch (Exception ex)
            {
                var error = ApiCollectionHelper.GetApiCollection(500, $"Failed to delete Article Tag with Id: {id}");

                _logger.LogError(ex, "Uri: '{ArticleTags_Delete_RequestUri}', {ArticleTags_Delete_ErrorMessage}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());

                return StatusCode(500, error);
            }
        }

        /// <summary>
        /// Deletes an Article Tag (Hard).
        /// </summary>
        [ProducesResponseType(typeof(bool), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("{id:int}/HardDelete")]
        [HttpDelete]
        [Authorize(Policy = "Repository_A:Repository_Articles")]
        public ActionResult<ApiCollection> HardDelete(int id, Guid? correlationId = null)
        {
            // Takes the raw id rather than an ArticleTag object, unlike Delete.
            try
            {
                // 1. Delete
                _articleTagManager.HardDelete(id, correlationId ?? SequentialGuid.NewSequentialGuid());

                // 2. Return response 
                var okApiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, true);

                // As with Delete, success means only that the manager call did not throw.
                return Ok(okApiCollection);
            }
            catch (Exception ex)
            {
                var error = ApiCollectionHelper.GetApiCollection(500, $"Failed to hard delete Article Tag with Id: {id}");

                _logger.LogError(ex, "Uri: '{ArticleTags_HardDelete_RequestUri}', {ArticleTags_HardDelete_ErrorMessage}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());

                return StatusCode(500, error);
            }
        }

        /// <summary>
        /// Clear all usage for an Article Tag (hard delete).
        /// </summary>
        [ProducesResponseType(typeof(bool), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("{id:int}/Clear")]
        [HttpDelete]
        [Authorize(Policy = "Repository_A:Repository_Articles")]
        public ActionResult<ApiCollection> Clear(int id, Guid? correlationId = null)
        {
            // Removes the tag's usage through the manager; the tag id and correlation id are the
            // only inputs.
            try
            {
                // 1. Delete
                _articleTagManager.Clear(id, correlationId ?? SequentialGuid.NewSequentialGuid());

                // 2. Return response 
                var okApiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, true);

                // true signals the call completed without an exception.
                return Ok(okApiCollection);
            }
            catch (Exception ex)
            {
                var error = ApiCollectionHelper.GetApiCollection(500, $"Failed to clear Article Tag with Id: {id}");

                _logger.LogError(ex, "Uri: '{ArticleTags_Clear_RequestUri}', {ArticleTags_Clear_ErrorMessage}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());

                return StatusCode(500, error);
            }
        }

        /// <summary>
        /// Restore a deleted Article Tag.
        /// </summary>
        [ProducesResponseType(typeof(bool), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("{id:int}/Restore")]
        [HttpPut]
        [Authorize(Policy = "Repository_A:Repository_Articles")]
        public ActionResult<ApiCollection> Restore(int id, Guid? correlationId = null)
        {
            // Reverses a soft delete through the manager; an id that matches no tag is not checked
            // for here.
            try
            {
                // 1. Restore
                _articleTagManager.Restore(id, correlationId ?? SequentialGuid.NewSequentialGuid());

                // 2. Return response 
                var okApiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, true);

                // Success here means only that the manager call did not throw.
                return Ok(okApiCollection);
            }
            catch (Exception ex)
            {
                var error = ApiCollectionHelper.GetApiCollection(500, $"Failed to restore Article Tag with Id: {id}");

                _logger.LogError(ex, "Uri: '{ArticleTags_Restore_RequestUri}', {ArticleTags_Restore_ErrorMessage}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());

                return StatusCode(500, error);
            }
        }

        /// <summary>
        /// Edit an Article Tag.
        /// </summary>
        [ProducesResponseType(typeof(ArticleTag), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 400)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("{id:int}")]
        [HttpPut]
        [Authorize(Policy = "Repository_A:Repository_Articles")]
        public ActionResult<ApiCollection> Edit(int id, ArticleTag data, Guid? correlationId = null)
        {
            // Order matters: existence is checked first (404), then input is checked (400), and
            // only then is anything saved.
            try
            {
                // Holds first the stored tag used for the 404 check, then the result of Save.
                ArticleTag existingArticle;
                // 1. Find the Article Tag, else return NotFound (404)
                {
                    existingArticle = _articleTagManager.GetById(id);

                    // A missing tag stops the request before any validation runs, so a bad body
                    // for an unknown id still yields 404.
                    if (existingArticle == null)
                    {
                        var errorApiCollection1 = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided Tag id '{id}' does not match with any of the existing Tags");

                        return NotFound(errorApiCollection1);
                    }
                }

                // The route id overwrites whatever id came in the body, so an edit always targets
                // the tag named in the URL.
                data.ArticleTagId = id;

                // 2. Validate input
                var errors = ValidateItem(data);
                
                // A name clash counts only if it is held by a different tag. Renaming tag 5 to its
                // current name finds tag 5 itself and adds no error.
                var existingArticleTag = _articleTagManager.GetByName(data.Name);
                if (existingArticleTag != null && existingArticleTag.ArticleTagId != data.ArticleTagId)
                    errors.Add(new Error() { Title = "Tag Name", Message = "Tag Name '" + data.Name + "'is already in use" });

                // All field errors and the name clash are returned together in one 400 reply.
                if (errors.Count > 0)
                {
                    var errorApiCollection1 = ApiCollectionHelper.GetApiCollection(400, "Bad Request. Input error(s) occurred while updating Tag", errors);

                    return BadRequest(errorApiCollection1);
                }

                // 3. Update in DB
                existingArticle = _articleTagManager.Save(data, correlationId ?? SequentialGuid.NewSequentialGuid());

                // 4. Return response 
                var okApiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, existingArticle);

                // The reply holds the tag as returned by Save, not the request body.
                return Ok(okApiCollection);
            }
            catch (Exception ex)
            {
                var error = ApiCollectionHelper.GetApiCollection(500, $"Failed to update Tag with Id: {id}");

                _logger.LogError(ex, "Uri: '{ArticleTags_Edit_RequestUri}', {ArticleTags_Edit_ErrorMessage}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());

                return StatusCode(500, error);
            }
        }

        /// <summary>
        /// Add an Article Tag.
        /// </summary>
        [ProducesResponseType(typeof(ArticleTag), 201)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 400)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("")]
        [ActionName("Add")]
        [HttpPost]
        [Authorize(Policy = "Repository_A:Repository_Articles")]
        public ActionResult<ApiCollection> Add(ArticleTag data, Guid? correlationId = null)
        {
            // Unlike Edit there is no existing tag to exclude, so any existing holder of the name
            // counts as a clash.
            try
            {
                // 1. Validate input
                var errors = ValidateItem(data);

                // This check runs even when ValidateItem already found errors, so every problem is
                // reported at once.
                if (!_articleTagManager.IsNameAvailable(data.Name))
                    errors.Add(new Error() { Title = "Tag Name", Message = "The name for the Tag is already in use" });

                // Nothing is saved while any error is present.
                if (errors.Count > 0)
                {
                    var errorApiCollection1 = ApiCollectionHelper.GetApiCollection(400, "Bad Request. Input error(s) occurred while adding Tag", errors);

                    return BadRequest(errorApiCollection1);
                }

                // 2. Insert into DB
                var articleTag = _articleTagManager.Save(data, correlationId ?? SequentialGuid.NewSequentialGuid());

                // 3. Return response 
                var createdApiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, articleTag);

                // The reply is 201, and the collection's own Href is used as the Location header,
                // so the client gets the new tag and its address in one response.
                return Created(createdApiCollection.Collection.Href, createdApiCollection);
            }
            catch (Exception ex)
            {
                var error = ApiCollectionHelper.GetApiCollection(500, "Failed to add Tag");

                _logger.LogError(ex, "Uri: '{ArticleTags_Add_RequestUri}', {ArticleTags_Add_ErrorMessage}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());

                return StatusCode(500, error);
            }
        }
    }
}
