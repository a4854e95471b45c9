/*
 * Returns the current domain user name by passing the injected service provider to
 * DomainUserNameHelper on each call; nothing is cached.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.Utils.Helpers;

using System;

namespace Gallerel.Service.LoggingServiceCore.Services
{
    public class UserService
    {
        private readonly IServiceProvider _serviceProvider;

        public UserService(ILogger<UserService> logger, IServiceProvider sp)
        {
            this._serviceProvider = sp;
        }

        public string GetCurrentUser()
        {
            return DomainUserNameHelper.GetCurrentDomainUserName(_serviceProvider);
        }
    }
}
