using System;

using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.Azure.Settings;

namespace Gallerel.Agent.Azure.Services;

/// <summary>
/// Wires <see cref="AgentSettingsModel.Monitoring"/> > Proxy onto the process: resolved once at startup, and re-applied
/// whenever agent settings change so a changed value takes effect without restarting the worker.
/// An invalid value is logged and leaves the previous route in place.
/// </summary>
public static class OutboundProxyStartupExtensions
{
#region Methods

   public static WebApplication ApplyOutboundProxy(this WebApplication app)
   {
      var monitor = app.Services.GetRequiredService<IOptionsMonitor<AgentSettingsModel>>();

      // The category is the OutboundProxy type name, so proxy messages share one logger name.
      var logger = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger(typeof(OutboundProxy).FullName!);

      void Apply(AgentSettingsModel current, string reason)
      {
         var configured = current.Monitoring.Proxy;

         // Only ArgumentException is caught. This is the type Create throws for a malformed
         // address.
         try
         {
            var proxy = OutboundProxy.ApplyProcessDefaults(configured);

            if (proxy is null)
            {
               logger.LogInformation("Outbound proxy ({Reason}): none configured, Azure calls go direct or follow HTTPS_PROXY/NO_PROXY", reason);
            }
            else
            {
               // This logs the trimmed text, which is the same key Create used.
               logger.LogInformation("Outbound proxy ({Reason}): every new Azure request goes through {ProxyAddress}", reason, configured!.Trim());
            }
         }
         catch (ArgumentException exception)
         {
            logger.LogError(exception, "Outbound proxy ({Reason}) rejected, Azure calls keep their previous route until the value is corrected", reason);
         }
      }

      // The first apply runs synchronously, so the route is in place before the method returns.
      Apply(monitor.CurrentValue, "start-up");

      // OnChange can fire on another thread. ApplyProcessDefaults serializes these calls through
      // its lock.
      monitor.OnChange(current => Apply(current, "settings change"));

      return app;
   }

#endregion
}
