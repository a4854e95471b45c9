/*
 * Static factories that build ErrorViewModel instances for 500 and 404 errors raised in the web
 * client. Each one turns useLayout into the opposite NoLayout flag.
 */
using Gallerel.WebClientCore.Models.Error;

namespace Gallerel.WebClientCore.Helpers;

public class ErrorHelper
{
    /// <summary>
    /// The full exception text, including its stack trace, is stored for display.
    /// </summary>
    public static ErrorViewModel CreateError500ViewModelFromException(Exception exception, bool useLayout, string title, List<string> apiUrls, string message = "")
    {
        var viewModel = new ErrorViewModel
        {
            ErrorFromWebApi = false,
            ErrorFromUser = false,
            ErrorFromWebClient = true,
            Title = title,
            Message = message,
            Exception = exception.ToString(),
            ApiUrls = apiUrls,
            StatusCode = 500,
            NoLayout = !useLayout
        };

        return viewModel;
    }

    /// <summary>
    /// The exception argument is not read here, so the view model's Exception stays unset.
    /// </summary>
    public static ErrorViewModel CreateError404ViewModel(Exception exception, bool useLayout, string title, List<string> apiUrls, string message = "")
    {

        var viewModel = new ErrorViewModel
        {
            ErrorFromWebApi = false,
            ErrorFromUser = false,
            ErrorFromWebClient = true,
            Title = title,
            ApiUrls = apiUrls,
            Message = message,
            StatusCode = 404,
            NoLayout = !useLayout
        };

        return viewModel;
    }

}
