/*
 * Renders a partial view for one user notification. It fetches the notification by id from the API
 * through GetDataService and converts the returned JSON to UserNotification. Failures are logged
 * instead of thrown, and the view still renders, with a model whose id and content are null.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebClientCore.Controllers
{
	/// <summary>
	/// Controller for UserNotificationWidget
	/// </summary>
	[Route("UserNotifications")]
	[Authorize(Policy = "Authenticated")]
	public class UserNotificationsController : Controller
	{
		internal static string RoutePrefix = "UserNotifications";

        private readonly ILogger<UserNotificationsController> _logger;
        private readonly GetDataService _getDataService;

        public UserNotificationsController(
            ILogger< UserNotificationsController> logger,
            GetDataService getDataService)
        {
            _logger = logger;
            _getDataService = getDataService;
        }

        /// <summary>
        /// Displays UserNotificationWidget
        /// </summary>
        /// <returns></returns>
        [Route("{id}/View")]
		public async Task<ActionResult> View(int id)
		{
			// The model is created before the try so that both catch blocks have an object to
			// clear and the view never receives a null model.
			UserNotification userNotification = new UserNotification();
            try
			{
                // The id goes into the API path; for example, id 7 requests
                // api/UserNotifications/7.
                var result = await this._getDataService.GetDataInApiCollection($"api/UserNotifications/{id}");

				userNotification = result.ToObject<UserNotification>();
            }
            catch (HttpRequestException hr)
			{
				// Clearing the id and content gives the view an empty notification to render when
				// the request failed.
				userNotification.UserNotificationId = null;
				userNotification.Content = null;

				string error = $"Failed to get User notification with Id: {id}";
				// The logged text carries the HTTP status code and message of the failed request
				// alongside the requested id.
				error = $"Failed to get User Notification with Id: {id}. Resposne Status Code:{hr.StatusCode}, Message: {hr.Message}";
                _logger.LogError(hr, error);
			}
			catch (Exception ex)
			{
				userNotification.UserNotificationId = null;
				userNotification.Content = null;

				// A message template is used here, so id is logged as a named structured property.
				_logger.LogError(ex, "Failed to get User notification with Id: {id}", id);
			}

            // Both the success and the failure paths reach this line and render the same partial
            // view.
            return PartialView(userNotification);
		}
	}
}
