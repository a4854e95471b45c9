/*
 * Fetches one user notification by id from the backend API, converts the collection response into
 * a UserNotification and cleans its HTML content against the article security policy before
 * rendering it as a partial view. Any failure is logged, and the view still receives a model whose
 * id and content are cleared, so it renders an empty notification instead of an error page.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebClientCore.Processes;
using Gallerel.WebClientCore.Services;

namespace Gallerel.WebClientCore.Controllers;

//https://stackoverflow.com/questions/4008526/how-to-override-automatic-routing-by-asp-net-mvc-controller-naming-conventions

[RouteAttribute("UserNotifications")]
[Authorize(Policy = "Authenticated")]
public class UserNotificationsController : Controller
{
    private readonly ILogger<UserNotificationsController> _logger;
    private readonly GetDataService _getDataService;
    private readonly ArticleSecurityPolicyService _articleSecurityPolicy;

    /// <summary>
    /// Holds the same text as the class route, under which the view action answers at
    /// UserNotifications/{id}/View.
    /// </summary>
    internal static string RoutePrefix = "UserNotifications";

    /// <summary>
    /// Initializes a new instance of the <see cref="UserNotificationsController"/> class.
    /// </summary>
    /// <param name="logger"></param>
    /// <param name="getDataService"></param>
    /// <param name="articleSecurityPolicy"></param>
    public UserNotificationsController(
        ILogger<UserNotificationsController> logger,
        GetDataService getDataService,
        ArticleSecurityPolicyService articleSecurityPolicy)
    {
        _logger = logger;
        _getDataService = getDataService;
        _articleSecurityPolicy = articleSecurityPolicy;
    }

    [Route("{id}/View")]
    public async Task<ActionResult> View(int id)
    {
        // Created before the try so that, when the API call throws before the reassignment below,
        // the catch blocks still have an object to clear and the view still gets a model.
        Libraries.Model.Config.UserNotification userNotification = new();

        try
        {
            var responseObjectData = await _getDataService.GetDataInApiCollection($"api/UserNotifications/{id}");

            userNotification = responseObjectData.ToObject<Libraries.Model.Config.UserNotification>();

            if (!string.IsNullOrEmpty(userNotification?.Content))
            {
                // Cleaning runs only for non-empty content, and the policy is fetched on every
                // request, so policy changes apply to the next notification shown.
                userNotification.Content = ArticleHtmlSanitizer.Sanitize(userNotification.Content, await _articleSecurityPolicy.GetAsync());
            }
        }
        catch (HttpRequestException httpRequestException)
        {
            userNotification.UserNotificationId = null;
            userNotification.Content = null;

            // HTTP failures get their status code and message written into the log text, while
            // other exceptions are logged below with only the id as a template value.
            var message = $"Failed to get User Notification with Id: {id}. Resposne Status Code:{httpRequestException.StatusCode}, Message: {httpRequestException.Message}";

            _logger.LogError(httpRequestException, message);
        }
        catch (Exception ex)
        {
            userNotification.UserNotificationId = null;
            userNotification.Content = null;

            _logger.LogError(ex, "Failed to get User notification with Id: {id}", id);
        }

        return this.PartialView(userNotification);
    }
}
