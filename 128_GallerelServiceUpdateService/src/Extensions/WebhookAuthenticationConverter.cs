using System.Threading.Tasks;
using Gallerel.Libraries.Model.Config.SystemParameters;

namespace Gallerel.Service.UpdateService.Extensions
{
    /// <summary>
    /// Reads the webhooks' authentication as BasicAuth or ClientCredentialsAuth by its Type; the secrets pass as
    /// they are (the update service protects them itself).
    /// </summary>
    public class WebhookAuthenticationConverter : AuthenticationConverter
    {
        public WebhookAuthenticationConverter() : base(s => Task.FromResult(s), s => Task.FromResult(s))
        {
        }
    }
}
