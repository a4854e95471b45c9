/*
 * Gets the current domain user name by handing the service provider to DomainUserNameHelper on
 * each call.
 */
using Gallerel.Libraries.Utils.Helpers;

namespace Gallerel.Service.LoggingServiceCore.Services
{
    public class UserService
    {
        private IServiceProvider _services;
        public UserService(ILogger<UserService> logger, IServiceProvider sp)
        {
            _services = sp;
        }

        public string GetCurrentUser()
        {
            return DomainUserNameHelper.GetCurrentDomainUserName(_services);
        }
    }
}
