namespace Gallerel.Agent.Boomi.Services.Authentication;

/// <summary>
/// Basic authentication for Boomi API using username and password.
/// </summary>
public class BoomiUserAuthentication : IBoomiAuthentication
{
    /// <summary>
    /// Gets or sets the username (typically an email address).
    /// </summary>
    public string Username { get; set; }

    /// <summary>
    /// Gets or sets the password.
    /// </summary>
    public string Password { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="BoomiUserAuthentication"/> class.
    /// </summary>
    public BoomiUserAuthentication()
    {
        // Empty defaults keep both strings non-null. They must be set before a header is built,
        // since this method does not check them.
        Username = string.Empty;
        Password = string.Empty;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BoomiUserAuthentication"/> class with credentials.
    /// </summary>
    /// <param name="username">The username (typically an email address).</param>
    /// <param name="password">The password.</param>
    public BoomiUserAuthentication(string username, string password)
    {
        Username = username;
        Password = password;
    }

    /// <summary>
    /// Creates the Authorization header value using Basic authentication.
    /// </summary>
    /// <returns>Base64 encoded credentials.</returns>
    public string CreateAuthorizationHeader()
    {
        var credentials = $"{Username}:{Password}";
        // UTF-8 lets non-ASCII characters in the credentials survive the Base64 step.
        var bytes = System.Text.Encoding.UTF8.GetBytes(credentials);
        return Convert.ToBase64String(bytes);
    }
}
