namespace Gallerel.WebApiCore.ApiControllers
{
    using System.Collections.Generic;
    using System.Linq;

    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Mvc;

    using Gallerel.Libraries.AspNetCore.Helpers;
    using Gallerel.Libraries.Core;
    using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
    using Error = Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error;

    using Gallerel.WebAPICore.Helpers;
    using Gallerel.WebAPICore.Models;

    /// <summary>
    ///     CRUD for Console assigned Message Encodings.
    /// </summary>
    [ApiController]
    [Route("api/MessageEncodings")]
    public class MessageEncodingsController : ControllerBase
    {
        internal static string RoutePrefix = "MessageEncodings";

        /// <summary>
        ///     List Message Encodings
        /// </summary>
        /// <remarks>You must authenticate using OpenId before using this method.</remarks>
        /// <param name="includeDeleted">You can choose to include deleted Message Encodings.</param>
        /// <param name="numberOfItems">Number of items per page. Limited to 100 per page.</param>
        /// <param name="page">Page number to show. Default 1.</param>
        /// <param name="filter">Use the filter parameter to search for Message Encodings by name.</param>
        /// <param name="orderBy">Sort by Name</param>
        /// <param name="usage">Only return MessageEncodings with the specified usage</param>
        /// <returns>HTTP Status Code OK with a list of Message Encodings in a <see cref="ApiCollection" />.</returns>
        [Route("")]
        [HttpGet]
        [ProducesResponseType(200, Type = typeof(IEnumerable<MessageEncodingApiItem>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> List(
            bool includeDeleted = false,
            int numberOfItems = 25,
            int page = 1,
            string filter = "",
            string orderBy = null,
            Libraries.Model.Config.MessageEncodingUsage? usage = null)
        {
            // An empty or null filter keeps every encoding. Otherwise the filter is matched
            // anywhere in the name, ignoring case.
            var messageEncodingApiItems = MessageEncodingManager.GetAll(usage)
                .Where(e => string.IsNullOrEmpty(filter) || e.Name.Contains(filter, System.StringComparison.OrdinalIgnoreCase))
                .Select(e => new MessageEncodingApiItem()
                {
                    MessageEncodingType = e.MessageEncodingType,
                    Name = e.Name
                })
                .ToList();

            // Ordering.
            if (!string.IsNullOrWhiteSpace(orderBy) && orderBy.TrimStart().StartsWith("Name", System.StringComparison.OrdinalIgnoreCase))
            {
                // Only a trailing "DESC" in any case sorts descending, so "Name desc" and
                // "NameDESC" do. Any other value that starts with "Name" sorts ascending, and
                // values that don't start with "Name" keep the order GetAll returned.
                var isDescending = orderBy.TrimEnd().EndsWith("DESC", System.StringComparison.OrdinalIgnoreCase);
                messageEncodingApiItems = (isDescending
                    ? messageEncodingApiItems.OrderByDescending(e => e.Name)
                    : messageEncodingApiItems.OrderBy(e => e.Name)).ToList();
            }

            // Pagination.
            var messageEncodingApiItemPage = new List<MessageEncodingApiItem>();
            // If the counts fail validation, the page stays an empty list, but the response is
            // still OK and its paging details still report the full count.
            if (ValidationHelper.ValidPaginationGetAll(messageEncodingApiItems.Count, numberOfItems, page))
            {
                // A zero or negative page size or page number returns every filtered item instead
                // of one page. Otherwise page 3 with 25 items per page skips 50 and takes items 51
                // to 75.
                messageEncodingApiItemPage = (numberOfItems <= 0 || page <= 0)
                    ? messageEncodingApiItems
                    : messageEncodingApiItems
                        .Skip((page - 1) * numberOfItems).Take(numberOfItems)
                        .ToList();
            }

            // Paging details use the total filtered count rather than the page size, so clients
            // can work out how many pages there are.
            var apiCollection = ApiCollectionHelper.GetOkApiCollection(
                HttpContext,
                messageEncodingApiItemPage,
                new Pagination(messageEncodingApiItems.Count, page, numberOfItems));

            return Ok(apiCollection);
        }
    }
}
