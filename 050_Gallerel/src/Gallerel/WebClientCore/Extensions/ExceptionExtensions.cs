/*
 * Turns exceptions from backend API calls into ErrorViewModel objects that set the error view,
 * status code, title and message shown to the user. CreatePartialViewErrorFromWebException maps
 * the HTTP status carried by an HttpRequestException to a view name such as Error/404. The other
 * builders take a fixed status and a caller-given title. WebApiStatusCode supplies the status
 * these builders read, and ProxiedResponseStatusCode turns a finished model into the status to
 * send back. IsWebApiCallTimeout tests for timeout exceptions, and
 * CreatePartialViewErrorSearchTimeout builds a 504 model that tells the user to narrow the search.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.WebUtilities;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebClientCore.Models.Error;
using Polly.Timeout;

namespace Gallerel.WebClientCore.Extensions
{
	public static class ExceptionExtensions
	{
		/// <summary>
		/// Returns the view name together with the model. Every path sets Title, and the model's
		/// Message is always the exception's message.
		/// </summary>
		public static (string ViewName, ErrorViewModel errorViewModel) CreatePartialViewErrorFromWebException(this HttpRequestException ex, bool useLayout, List<string> apiUrls)
		{
			var error = new Error
			{
				Message = ex.Message
			};

			var errorViewModel = new ErrorViewModel
			{
				ErrorFromWebApi = false, // Error is NOT from WebAPI call.
				Exception = ex.ToString(),
				StatusCode = 500,
				ApiUrls = apiUrls
			};

			if (!useLayout)
			{
				errorViewModel.NoLayout = true;
			}

			// What kind of error (status code)?
			errorViewModel.StatusCode = ex.WebApiStatusCode();

			// The 500 from the initializer has just been replaced by the exception's status, which
			// is null when it carries none. Statuses 402, 405, 406 and 407 break out here and
			// reach the 4xx backstop below.
			switch (ex.StatusCode)
			{
				case HttpStatusCode.PaymentRequired:
					break;
				case HttpStatusCode.MethodNotAllowed:
					break;
				case HttpStatusCode.NotAcceptable:
					break;
				case HttpStatusCode.ProxyAuthenticationRequired:
					break;
				case HttpStatusCode.Unauthorized:
					errorViewModel.Title = "Unauthorized";
					errorViewModel.Message = error.Message;
					error.Title = "Unauthorized";
					error.Code = "401";
					return ("Error/401", errorViewModel);
				case HttpStatusCode.Forbidden:
					errorViewModel.Title = "Forbidden";
					errorViewModel.Message = error.Message;
					error.Title = "Forbidden";
					error.Code = "403";
					return ("Error/403", errorViewModel);
				case HttpStatusCode.NotFound:
					error.Title = "Not found";
					if (!string.IsNullOrEmpty(error.Title))
					{
						errorViewModel.Title = error.Title;
					}
					errorViewModel.Message = error.Message;

					error.Title = "Not found";
					error.Code = "404";
					return ("Error/404", errorViewModel);
				case HttpStatusCode.BadRequest:
					errorViewModel.Title = "Bad request";
					errorViewModel.Message = error.Message;
					error.Title = "Bad request";
					error.Code = "400";
					return ("Error/400", errorViewModel);
				case HttpStatusCode.RequestTimeout:
				// 408 and 504 are both reported as 504 and use the Error/504 view.
				case HttpStatusCode.GatewayTimeout:
					errorViewModel.StatusCode = 504;
					errorViewModel.Title = "Timeout";
					errorViewModel.Message = error.Message;
					error.Title = "Timeout";
					error.Code = "504";
					return ("Error/504", errorViewModel);
				default:
					break;
			}

			// Backstop: any upstream client error (4xx) not mapped to 400/404/403/401 above, 429 (rate limit) included.
			if (errorViewModel.StatusCode is >= 400 and < 500)
			{
				// The title is the standard reason phrase: 429 gives "Too Many Requests" and 405
				// gives "Method Not Allowed". Both use the Error/400 view but keep their own code,
				// and a code with no phrase in the table is titled "Request refused".
				var phrase = ReasonPhrases.GetReasonPhrase(errorViewModel.StatusCode.Value);
				errorViewModel.Title = string.IsNullOrEmpty(phrase) ? "Request refused" : phrase;
				errorViewModel.Message = error.Message;
				error.Title = errorViewModel.Title;
				error.Code = errorViewModel.StatusCode.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
				return ("Error/400", errorViewModel);
			}

			// Reached by 5xx codes, codes below 400 and a null status. For example, a 302 is
			// reported as 500 while a 503 keeps its code. A null status matches neither pattern
			// and stays null, and all of these use the Error/500 view.
			if (errorViewModel.StatusCode is < 500 or >= 600)
			{
				// A status code outside the 5xx range is reported as 500.
				errorViewModel.StatusCode = 500;
			}

			errorViewModel.Title = "Internal server error";
			errorViewModel.Message = error.Message;
			error.Title = "Internal server error";
			error.Code = "500";
			return ("Error/500", errorViewModel);
		}

		public static int? WebApiStatusCode(this HttpRequestException ex)
		{
			// Casts the enum to its number, so NotFound gives 404. The result is null when the
			// exception carries no status, as happens when no response arrived.
			return ex.StatusCode is { } webApiStatusCode
				? (int)webApiStatusCode
				: null;
		}

		public static int ProxiedResponseStatusCode(this ErrorViewModel viewModel)
		{
			// A 401 from the backend is passed on as 403 and any other code unchanged. A null
			// status becomes 500, which can happen for a model from
			// CreatePartialViewDownloadErrorFromException whose exception had no status.
			return viewModel.StatusCode switch
			{
				401 => 403,
				{ } statusCode => statusCode,
				_ => 500
			};
		}

		/// <summary>
		/// True when a query timeout stopped the call: a Polly timeout,
		/// or a cancelled call that surfaces as a TaskCanceledException.
		/// </summary>
		public static bool IsWebApiCallTimeout(this Exception ex)
		{
			// The is test also matches types derived from these two exceptions.
			return ex is TimeoutRejectedException or TaskCanceledException;
		}

		/// <summary>
		/// Error view model for a search call that hit the query timeout and was stopped before
		/// the API returned. The search is aborted and the user is told to narrow the query.
		/// </summary>
		/// <param name="ex">The timeout Exception.</param>
		/// <param name="useLayout">Should the error page be laid out normally?</param>
		/// <param name="apiUrls">List of WebApi URLs, if more than 1 was called to generate view.</param>
		public static ErrorViewModel CreatePartialViewErrorSearchTimeout(this Exception ex, bool useLayout, List<string> apiUrls)
		{
			// The 500 builder fills the shared fields, then the status is overwritten, so the
			// returned model carries 504.
			var viewModel = CreatePartialViewError500FromException(
				ex,
				useLayout,
				title: "The search took too long",
				apiUrls: apiUrls,
				message: "The search took too long and was stopped before it finished.<br />Narrow the search and try again: a shorter time range (a smaller Time Interval or custom date range), fewer or more selective post-group filter clauses, or more search criteria.");

			// "Gateway Timeout"
			viewModel.StatusCode = 504;
			return viewModel;
		}

		/// <summary>
		/// Generates Error ViewModel
		/// </summary>
		/// <param name="ex">The generating exception.</param>
		/// <param name="useLayout">Should the Error page be laid out normally?</param>
		/// <param name="title">The error title</param>
		/// <param name="apiUrls">List of WebApi URLs, if more than 1 was called to generate view.</param>
		public static ErrorViewModel CreatePartialViewError500FromException(this Exception ex, bool useLayout, string title, List<string> apiUrls, string message = "")
		{
			// The status is fixed at 500 whatever the exception is, and the message is empty
			// unless one is passed.
			var errorViewModel = new ErrorViewModel
			{
				ErrorFromWebApi = false, // Error is NOT from WebAPI call.
				Exception = ex.ToString(),
				Message = message,
				StatusCode = 500,
				Title = title,
				ApiUrls = apiUrls
			};

			if (!useLayout)
			{
				errorViewModel.NoLayout = true;
			}

			return errorViewModel;
		}

		public static ErrorViewModel CreatePartialViewDownloadErrorFromException(this HttpRequestException ex, bool useLayout, List<string> apiUrls, bool webApiError)
		{
			// Only three statuses get their own title. Any other status, 403 included, is titled
			// "Internal server error" while StatusCode keeps the real code, which may be null.
			var title = ex.StatusCode switch
			{
				HttpStatusCode.Unauthorized => "Unauthorized",
				HttpStatusCode.NotFound => "Not found",
				HttpStatusCode.BadRequest => "Bad request",
				_ => "Internal server error"
			};
			// ErrorFromWebApi comes from the caller here, whereas every other builder sets it to
			// false.
			var errorViewModel = new ErrorViewModel
			{
				ErrorFromWebApi = webApiError,
				Exception = ex.ToString(),
				Message = ex.Message,
				StatusCode = ex.WebApiStatusCode(),
				Title = title,
				ApiUrls = apiUrls
			};

			if (!useLayout)
			{
				errorViewModel.NoLayout = true;
			}

			return errorViewModel;
		}

		public static ErrorViewModel CreatePartialViewError404FromException(this Exception ex, bool useLayout, string title, List<string> apiUrls, string message = "")
		{
			var errorViewModel = new ErrorViewModel
			{
				ErrorFromWebApi = false, // Error is NOT from WebAPI call.
				Exception = ex.ToString(),
				Message = message,
				StatusCode = 404,
				Title = title,
				ApiUrls = apiUrls
			};

			// Unlike the other builders, which only ever set NoLayout to true, this one always
			// assigns it, leaving it as the inverse of useLayout.
			errorViewModel.NoLayout = true;

			if (useLayout)
			{
				errorViewModel.NoLayout = false;
			}

			return errorViewModel;
		}
	}
}
