using System;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Gallerel.Libraries.Utils.Helpers;

public static class DomainUserNameHelper
{
}
