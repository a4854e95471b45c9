namespace Gallerel.Agent.Boomi.Services.Authentication;

/// <summary>
/// Token-based authentication for Boomi API using BOOMI_TOKEN prefix.
/// </summary>
public class BoomiTokenAuthentication : IBoomiAuthentication
{
    /// <summary>
    /// Gets or sets the username (typically an email address).
    /// </summary>
    public string Username { get; set; }

    /// <summary>
    /// Gets or sets the API token.
    /// </summary>
    public string Token { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="BoomiTokenAuthentication"/> class.
    /// </summary>
    public BoomiTokenAuthentication()
    {
        // Empty defaults keep both strings non-null. They must be set before a header is built, or
        // the header carries no real credentials.
        Username = string.Empty;
        Token = string.Empty;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BoomiTokenAuthentication"/> class with credentials.
    /// </summary>
    /// <param name="username">The username (typically an email address).</param>
    /// <param name="token">The API token.</param>
    public BoomiTokenAuthentication(string username, string token)
    {
        Username = username;
        Token = token;
    }

    /// <summary>
    /// Creates the Authorization header value using BOOMI_TOKEN scheme.
    /// </summary>
    /// <returns>Base64 encoded BOOMI_TOKEN credentials.</returns>
    public string CreateAuthorizationHeader()
    {
        var credentials = $"BOOMI_TOKEN.{Username}:{Token}";
        var bytes = System.Text.Encoding.UTF8.GetBytes(credentials);
        // Returns only the Base64 part, and no scheme name is prepended here.
        return Convert.ToBase64String(bytes);
    }
}
