using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Core;

using System;

namespace Gallerel.WebApiCore.ApiControllers
{
	/// <summary>
	/// Only signed-in users reach List, through the "Authenticated" policy on that action.
	/// </summary>
	[ApiController]
	[Route("api/LogicalOperators")]
	public class LogicalOperatorsController : ControllerBase
	{
		private readonly Microsoft.Extensions.Logging.ILogger<LogicalOperatorsController> _logger;
		private readonly LogicalOperatorsManager _logicalOperatorsManager;

		public LogicalOperatorsController(Microsoft.Extensions.Logging.ILogger<LogicalOperatorsController> logger, LogicalOperatorsManager logicalOperatorsManager)
		{
			_logger = logger;
			_logicalOperatorsManager = logicalOperatorsManager;
		}

		//=================================================================
		/// <summary>
		/// Returns List of Logical Operators. Same information as getting the Collection resource: api/LogicalOperators/Collection.
		/// </summary>
		/// <remarks>
		/// <para>Sample output as JSON:</para>
		/// <code>{
		///  "collection": {
		///    "version": "1.0",
		///    "href": "https://localhost:4334/api/LogicalOperators",
		///    "navigation": {
		///      "parent": "https://localhost:4334/api"
		///    },
		///    "items": [
		///
		///      {
		///        "href": "https://localhost:4334/api/LogicalOperators/15d48553-c1b3-4120-9d75-8433f52f1934",
		///        "data": {
		///          "DateTimeCreated": "2019-08-24T02:04:18.92",
		///          "DateTimeUpdated": "2019-08-24T02:04:18.92",
		///          "TimestampCreated": "AAAAAAAAB9E=",
		///          "TimestampUpdated": "AAAAAAAAB+A=",
		///          "UpdatedByUser": "SOME-DOMAIN\\SOME-USER",
		///          "Name": "And",
		///          "Description": "Shall be TRUE or FALSE",
		///          "LogValidity": "True, if all filters are TRUE. Same as a Logical AND operator in programming.",
		///          "LogicalOperator": "And",
		///          "Id": "15d48553-c1b3-4120-9d75-8433f52f1934"
		///        }
		///      },
		///      {
		///        "href": "https://localhost:4334/api/LogicalOperators/f1670933-dada-464a-85a0-eb9f8bcff285",
		///        "data": {
		///          "DateTimeCreated": "2019-08-24T02:04:18.92",
		///          "DateTimeUpdated": "2019-08-24T02:04:18.92",
		///          "TimestampCreated": "AAAAAAAAB9E=",
		///          "TimestampUpdated": "AAAAAAAAB98=",
		///          "UpdatedByUser": "SOME-DOMAIN\\SOME-USER",
		///          "Name": "Or",
		///          "Description": "Shall be TRUE or FALSE",
		///          "LogValidity": "True, if one filter is TRUE. Same as a Logical OR operator in programming.",
		///          "LogicalOperator": "Or",
		///          "Id": "f1670933-dada-464a-85a0-eb9f8bcff285"
		///        }
		///      }
		///    ],
		///    "pagination": {
		///      "totalItems": 2
		///    }
		///  }
		///}</code>
		/// </remarks>
		[Route("")]
		[ProducesResponseType(200, Type = typeof(Libraries.Model.Config.LogicalOperator))]
		[ProducesResponseType(500, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
		[HttpGet]
		[Authorize(Policy = "Authenticated")]
		public ActionResult<Libraries.Models.Generic.Api.Collection_Json.ApiCollection> List()
		{
			// The whole read and response build sit inside one try block, so an exception at
			// either step yields the same 500 response.
			try
			{
				var logicalOperators = _logicalOperatorsManager.GetAll();
				// The total count is taken from the manager's result itself, so totalItems always
				// equals the number of items returned; the two -1 arguments are passed as they
				// stand and are not computed from the request.
				var collection = ApiCollectionHelper.GetOkApiCollection(
					HttpContext,
					[.. logicalOperators],
					new Libraries.Models.Generic.Api.Collection_Json.Pagination(logicalOperators.Count, -1, -1),
					null);

				return Ok(collection);
			}
			catch (Exception exception)
			{
				// Failures of any kind, including those from GetAll or from building the
				// collection, are turned into a 500 collection error rather than rethrown, so the
				// client always receives a body in the same collection format.
				var error = ApiCollectionHelper.GetApiCollection(500,
					"Could not get Logical operators",
					exception);

				// The request address is logged alongside the error message so a failed call can
				// be traced back to the exact URI that produced it.
				_logger.LogError(exception, "Uri: '{LogicalOperators_List_RequestUri}', {LogicalOperators_List_ErrorMessage}",
					HttpContext.GetRequestUriString(),
					error.GetErrorMessageForLog());
				return StatusCode(500, error);
			}
		}
	}
}
