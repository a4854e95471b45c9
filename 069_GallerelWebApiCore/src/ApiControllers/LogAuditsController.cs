/*
 * Serves read-only HTTP GET endpoints under api/LogAudits that query audit log entries through an
 * injected AuditManager, and every action requires the Administrator policy. Most actions build a
 * LogAuditSearchJson from query parameters; Search instead deserializes one from a JSON string.
 * The search is passed to the manager for a count, for the matching rows, or for both. Each result
 * is wrapped as the Data of an Item, and the resulting Collection is turned into an ApiCollection
 * through HttpContext extensions. The users, functions and sources lookups fetch whole lists and
 * filter them in memory by a case-insensitive substring, and only Search turns exceptions into a
 * 500 response.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v4.LogAuditSearch;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Model.Api.v1_0;

namespace Gallerel.WebApiCore.ApiControllers
{
	[ApiController]
	[Route("api/LogAudits")]
	public class LogAuditsController : ControllerBase
	{
		/// <summary>
		/// Only the catch block in GetBySearch writes to this logger.
		/// </summary>
		private readonly Microsoft.Extensions.Logging.ILogger<LogAuditsController> _logger;
		private readonly AuditManager _logAuditManager;

		public LogAuditsController(Microsoft.Extensions.Logging.ILogger<LogAuditsController> logger, AuditManager logAuditManager)
		{
			_logger = logger;
			_logAuditManager = logAuditManager;
		}

		[HttpGet]
		[ActionName("GetLast")]
		[Route("GetLast")]
		[Authorize(Policy = "Administrator")]
		[ProducesResponseType(200, Type = typeof(IEnumerable<LogAudit>))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		public ActionResult<ApiCollection> GetLast(int top = -1, int? level = null, DateTimeOffset? fromDate = null, DateTimeOffset? toDate = null, string orderBy = "SequenceNumber DESC")
		{
			// GetLast starts at page 1 with 100 items. The default top of -1 keeps that cap, and
			// any other value replaces it, so top=10 yields at most 10 rows. The dates are already
			// DateTimeOffset here, so they are copied without conversion.
			var search = new LogAuditSearchJson { OrderBy = orderBy, Page = 1, NumberOfItems = 100 };
			if (fromDate.HasValue)
			{
				search.From = fromDate.Value;
			}

			if (toDate.HasValue)
			{
				search.To = toDate.Value;
			}

			List<LogAudit> logAudits = new List<LogAudit>();
			List<Item> returnItems;

			if (level != null)
			{
				// A single level becomes a one-element Levels list. When level is null this action
				// sets no level filter.
				search.Levels = new List<int>(1) { level.Value };
			}

			if (top != -1)
			{
				search.NumberOfItems = top;
			}

			logAudits = _logAuditManager.GetBySearch(search);

			returnItems = new List<Item>();
			if (logAudits.Count > 0)
			{
				// The mapping runs only when rows came back. Otherwise the empty list created
				// above is sent, so Items is never null.
				returnItems = logAudits.Select(a => new Item { Data = a }).ToList();
			}

			// Unlike List, GetLast sets an empty Links list and no Pagination, so callers get no
			// total count.
			var collection = new Collection
			{
				Href = HttpContext.GetRequestUri(),
				Items = returnItems,
				Links = new List<Link>()
			};

			var apiCollection = HttpContext.GetApiCollectionFromCollection(collection);

			return Ok(apiCollection);
		}

		[HttpGet]
		[Route("")]
		[Authorize(Policy = "Administrator")]
		[ProducesResponseType(200, Type = typeof(IEnumerable<LogAudit>))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		public ActionResult<ApiCollection> List(int numberOfItems = 25, int page = 1, int? level = null, DateTime? fromDate = null, DateTime? toDate = null, string orderBy = "SequenceNumber DESC")
		{
			var returnItems = new List<Item>();
			// Page and numberOfItems go straight into the search, and the count query below uses
			// the same filters.
			var search = new LogAuditSearchJson { OrderBy = orderBy, Page = page, NumberOfItems = numberOfItems };

			if (fromDate.HasValue)
			{
				// new DateTimeOffset(DateTime) takes its offset from the value's Kind. Utc gives a
				// zero offset, while Local and Unspecified values get the server's local time zone
				// offset.
				search.From = new DateTimeOffset(fromDate.Value);
			}

			if (toDate.HasValue)
			{
				search.To = new DateTimeOffset(toDate.Value);
			}

			if (level != null)
			{
				search.Levels = new List<int>(1) { level.Value };
			}

			var logAuditCount = _logAuditManager.CountBySearch(search);

			// Rows are fetched only when ValidationHelper accepts the total, page size and page.
			// Otherwise the response still reports the count in Pagination but has no items.
			if (ValidationHelper.ValidPaginationGetAll(logAuditCount, numberOfItems, page))
			{
				var logAudit = _logAuditManager.GetBySearch(search);

				if (logAudit.Count > 0)
				{
					returnItems = logAudit.Select(a => new Item { Data = a }).ToList();
				}
			}

			var collection = new Collection
			{
				Href = HttpContext.GetRequestUri(),
				Items = returnItems,
				Pagination = new Pagination(logAuditCount, page, numberOfItems)
			};

			var apiCollection = HttpContext.GetApiCollectionFromCollection(collection);

			return Ok(apiCollection);
		}

		[HttpGet]
		[ActionName("NumberOfLogAudits")]
		[Route("NumberOfLogAudits")]
		[Authorize(Policy = "Administrator")]
		[ProducesResponseType(200, Type = typeof(LogAuditCount))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		public ActionResult<ApiCollection> WidgetNumberOfLogAudits(int? level = null, DateTime? fromDate = null, DateTime? toDate = null)
		{
			// Only the filters are set here. Paging and ordering stay at the LogAuditSearchJson
			// defaults, since only the count is needed.
			var search = new LogAuditSearchJson();

			if (fromDate.HasValue)
			{
				search.From = new DateTimeOffset(fromDate.Value);
			}

			if (toDate.HasValue)
			{
				search.To = new DateTimeOffset(toDate.Value);
			}

			if (level != null)
			{
				search.Levels = new List<int>() { level.Value };
			}

			var numberOfLogAudits = _logAuditManager.CountBySearch(search);

			var returnItems = new List<Item>
			{
				new() { Data = new LogAuditCount() { Level = level ?? -1, Count = numberOfLogAudits } }
			};

			var collection = new Collection
			{
				Href = HttpContext.GetRequestUri(),
				Items = returnItems
			};

			var viewModel = HttpContext.GetApiCollectionFromCollection(collection);
			return Ok(viewModel);
		}

		[HttpGet]
		[ActionName("Search")]
		[Route("Search")]
		[Authorize(Policy = "Administrator")]
		[ProducesResponseType(200, Type = typeof(IEnumerable<LogAudit>))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		public ActionResult<ApiCollection> GetBySearch(string searchJson)
		{
			try
			{
				// Malformed JSON makes Newtonsoft throw, and the catch below turns that into a 500
				// response rather than a 400.
				var search = JsonConvert.DeserializeObject<LogAuditSearchJson>(searchJson);

				IList<LogAudit> logAudits = new List<LogAudit>();
				var returnItems = new List<Item>();

				var numberOfLogAudits = _logAuditManager.CountBySearch(search);

				// The row query is skipped when the count is zero, which avoids a second query
				// that would return nothing.
				if (numberOfLogAudits > 0)
				{
					logAudits = _logAuditManager.GetBySearch(search);

					if (logAudits.Count > 0)
					{
						returnItems = logAudits.Select(a => new Item { Data = a }).ToList();
					}
				}

				var collection = new Collection
				{
					Href = HttpContext.GetRequestUri(),
					Items = returnItems,
					Pagination = new Pagination(numberOfLogAudits, search.Page, search.NumberOfItems)
				};

				var viewModel = HttpContext.GetApiCollectionFromCollection(collection);
				return Ok(viewModel);
			}
			catch (Exception ex)
			{
				// The 500 body carries the exception. It is logged with the request URI and its
				// error message as structured properties, and the same body is then returned to
				// the caller.
				var responseMessage = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not search Log Audits", ex);
				_logger.LogError(ex, "Uri: '{LogAudits_GetBySearch_RequestUri}', {LogAudits_GetBySearch_ErrorMessage}", HttpContext.GetRequestUriString(), responseMessage.GetErrorMessageForLog());

				return StatusCode(StatusCodes.Status500InternalServerError, responseMessage);
			}
		}

		[HttpGet]
		[ActionName("GetUsers")]
		[Route("GetUsers")]
		[Authorize(Policy = "Administrator")]
		[ProducesResponseType(200, Type = typeof(IEnumerable<string>))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		public ActionResult<ApiCollection> GetUsers(string filter = null)
		{
			var users = new List<string>();
			var returnItems = new List<Item>();

			// The user list is returned in the manager's order, whereas functions and sources are
			// sorted first.
			users = _logAuditManager.GetUsers();

			if (!string.IsNullOrWhiteSpace(filter))
			{
				// A whitespace-only filter is ignored. Otherwise matching is a case-insensitive
				// substring test, so "adm" keeps "Admin".
				users = users.Where(u => u.IndexOf(filter, StringComparison.InvariantCultureIgnoreCase) > -1).ToList();
			}

			if (users.Count > 0)
			{
				returnItems = users.Select(a => new Item { Data = a }).ToList();
			}

			var collection = new Collection
			{
				Href = HttpContext.GetRequestUri(),
				Items = returnItems,
				Pagination = new Pagination(returnItems.Count, 1, 10000)
			};

			var viewModel = HttpContext.GetApiCollectionFromCollection(collection);
			return Ok(viewModel);
		}

		[HttpGet]
		[ActionName("GetFunctions")]
		[Route("GetFunctions")]
		[Authorize(Policy = "Administrator")]
		[ProducesResponseType(200, Type = typeof(IEnumerable<string>))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		public ActionResult<ApiCollection> GetFunctions(string filter = null)
		{
			var functions = new List<string>();
			var returnItems = new List<Item>();

			// Sorting happens before filtering, and Where keeps that order in the result.
			functions = _logAuditManager.GetFunctions().OrderBy(f => f).ToList();

			if (!string.IsNullOrWhiteSpace(filter))
			{
				functions = functions.Where(f => f.IndexOf(filter, StringComparison.InvariantCultureIgnoreCase) > -1).ToList();
			}


			if (functions.Count > 0)
			{
				returnItems = functions.Select(a => new Item { Data = a }).ToList();
			}

			var collection = new Collection
			{
				Href = HttpContext.GetBaseRequestUri(),
				Items = returnItems,
				Pagination = new Pagination(returnItems.Count, 1, 10000)
			};

			var viewModel = HttpContext.GetApiCollectionFromCollection(collection);
			return Ok(viewModel);
		}

		[HttpGet]
		[ActionName("GetSources")]
		[Route("GetSources")]
		[Authorize(Policy = "Administrator")]
		[ProducesResponseType(200, Type = typeof(IEnumerable<string>))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		public ActionResult<ApiCollection> GetSources(string filter = null)
		{
			var sources = new List<string>();
			var returnItems = new List<Item>();

			// Sources are sorted with the default string ordering and then filtered the same way
			// as functions.
			sources = _logAuditManager.GetSources().OrderBy(s => s).ToList();

			if (!string.IsNullOrWhiteSpace(filter))
			{
				sources = sources.Where(s => s.IndexOf(filter, StringComparison.InvariantCultureIgnoreCase) > -1).ToList();
			}


			if (sources.Count > 0)
			{
				returnItems = sources.Select(a => new Item { Data = a }).ToList();
			}

			var collection = new Collection
			{
				Href = HttpContext.GetBaseRequestUri(),
				Items = returnItems,
				Pagination = new Pagination(returnItems.Count, 1, 10000)
			};

			var viewModel = HttpContext.GetApiCollectionFromCollection(collection);
			return Ok(viewModel);
		}
	}
}
