namespace Gallerel.Libraries.AspNetCore;

/// <summary>Keys shared by the middleware and the controllers.</summary>
public static class ApplicationConstants
{
    /// <summary>HttpContext.Items key of the user the request runs as.</summary>
    public const string _currentUser = "CurrentUser";
}
