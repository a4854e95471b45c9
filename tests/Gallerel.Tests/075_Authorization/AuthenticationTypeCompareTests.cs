/*
 * Checks that AuthenticationTypeHelper chooses Windows authentication when no identity-provider
 * discovery address is configured and OpenID when one is, and that Compare matches only the chosen
 * type's name and refuses an unrelated name such as Kerberos.
 */
using Microsoft.Extensions.Configuration;
using Gallerel.Libraries.Authorization.Helpers;

namespace Gallerel.Tests.Authorization;

// 050's CustomUserMiddleware takes its Windows-user path when GetAuthenticationType().Compare("WindowsAuth").
public class AuthenticationTypeCompareTests
{
    [Theory]
    [InlineData(null, true, false)]
    [InlineData("http://127.0.0.1:8080/realms/gallerel", false, true)]
    public void SettingPicksTheNamedType(string? discovery, bool windows, bool openId)
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(
            new Dictionary<string, string?> { ["services:identity-provider-discovery-endpoint:http:0"] = discovery }).Build();
        var type = new AuthenticationTypeHelper(configuration).GetAuthenticationType();

        Assert.Equal(windows, type.Compare("WindowsAuth"));
        Assert.Equal(openId, type.Compare("openid"));
        Assert.False(type.Compare("Kerberos"));
    }
}
