using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http;

using Microsoft.Azure.Cosmos;

namespace Gallerel.Agent.Azure.Services;

/// <summary>
/// Single source of truth for outbound HTTP proxy settings inside the Azure Agent.
/// Two shapes:
/// -Process wide HttpClient and WebRequest defaults that resolve their IWebProxy per request, see <see cref="OutboundProxy.ApplyProcessDefaults"/>
///  and <see cref="OutboundProxyStartupExtensions.ApplyOutboundProxy"/>.
/// -Cosmos DB client options that carry the configured proxy, see <see cref="OutboundProxy.CreateCosmosClientOptions"/>.
/// Empty proxy value: outbound keeps .NET defaults (direct, or HTTPS_PROXY/NO_PROXY when set). Nothing is forced.
/// </summary>
public static class OutboundProxy
{
#region Methods

   /// <summary>
   /// True when a non empty proxy URL is configured.
   /// </summary>
   public static bool IsConfigured(string? address) => !string.IsNullOrWhiteSpace(address);

   /// <summary>
   /// IWebProxy for the configured value, null when the value is empty.
   /// Throws <see cref="ArgumentException"/> on a value that is not an absolute http(s) URL, so a typo is loud.
   /// </summary>
   public static IWebProxy? Create(string? address)
   {
      if (!IsConfigured(address)) return null;

      var trimmed = address!.Trim();

      // A value that fails validation throws inside the factory, so it is never cached and is
      // re-checked on every call. Valid addresses reuse one WebProxy per address.
      return Cache.GetOrAdd(trimmed, static valid =>
      {
         // Only absolute http or https URLs pass. A relative value or another scheme such as
         // socks5 is rejected here.
         if (!Uri.TryCreate(valid, UriKind.Absolute, out var uri) ||
             (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
         {
            throw new ArgumentException(
               $"The proxy address '{valid}' in Settings > Monitoring > Proxy is not a valid http(s) URL. " +
               $"Expected a value such as http://proxy.corp.example.com:3128, or an empty value to send calls direct.",
               nameof(address));
         }

         return new WebProxy(uri)
         {
            // Loopback and same host calls stay direct. The configured route only ever applies to real outbound hosts.
            BypassProxyOnLocal = true
         };
      });
   }

   /// <summary>
   /// Routes every new HttpClient and WebRequest.Create call in the process through the configured proxy.
   /// HttpClient.DefaultProxy and WebRequest.DefaultWebProxy are swapped once for a proxy that resolves the current value on every call.
   /// Empty value restores the .NET defaults.
   /// Returns the configured proxy, null when none is configured.
   /// </summary>
   public static IWebProxy? ApplyProcessDefaults(string? address)
   {
      lock (Gate)
      {
         if (_installed is null)
         {
            // The hook captures the existing defaults once, on the first call. Later calls never
            // re-read them, so the fallback stays the pre-install route.
            _installed = new CurrentSettingProxy(HttpClient.DefaultProxy, WebRequest.DefaultWebProxy);
            HttpClient.DefaultProxy = _installed;
            WebRequest.DefaultWebProxy = _installed;
         }
         else if (!ReferenceEquals(HttpClient.DefaultProxy, _installed))
         {
            // Something outside this class replaced the default proxy, keep our hook in front of it.
            HttpClient.DefaultProxy = _installed;
            WebRequest.DefaultWebProxy = _installed;
         }

         // Create runs after the hook is installed but before Configured is set. If it throws,
         // Configured keeps the previous proxy, which is what "previous route" in the log means.
         var configured = Create(address);

         // A null value here means "not configured" and makes every call fall back to the captured
         // defaults.
         _installed.Configured = configured;

         return configured;
      }
   }

   /// <summary>
   /// CosmosClientOptions with the configured proxy set for gateway (HTTPS) mode.
   /// Without a configured proxy the SDK defaults stay.
   /// </summary>
   public static CosmosClientOptions CreateCosmosClientOptions(string? address)
   {
      var options = new CosmosClientOptions
      {
         ApplicationName = "Gallerel.Agent.Azure"
      };

      var proxy = Create(address);

      // Gateway mode is forced only when a proxy is set, because the proxy is given to the SDK as
      // a WebProxy. Otherwise the SDK's default connection mode stays.
      if (proxy is not null)
      {
         options.ConnectionMode = ConnectionMode.Gateway;
         options.WebProxy = proxy;
      }

      return options;
   }

#endregion

#region Fields / Properties

   private static readonly object Gate = new ();

   private static readonly ConcurrentDictionary<string, WebProxy> Cache = new (StringComparer.OrdinalIgnoreCase);

   private static CurrentSettingProxy? _installed;

   private sealed class CurrentSettingProxy : IWebProxy
   {
      private readonly IWebProxy? _fallback;

      /// <summary>
      /// This is volatile because requests read it on other threads while ApplyProcessDefaults
      /// writes it under Gate.
      /// </summary>
      public volatile IWebProxy? Configured;

      /// <summary>
      /// The HttpClient default is preferred over the WebRequest default when both exist.
      /// </summary>
      public CurrentSettingProxy(IWebProxy? originalHttpClientProxy, IWebProxy? originalWebRequestProxy)
         => _fallback = originalHttpClientProxy ?? originalWebRequestProxy;

      public Uri? GetProxy(Uri destination) => (Configured ?? _fallback)?.GetProxy(destination);

      /// <summary>
      /// With neither a configured proxy nor a fallback, every host is reported as bypassed, so
      /// calls go direct.
      /// </summary>
      public bool IsBypassed(Uri host) => (Configured ?? _fallback)?.IsBypassed(host) ?? true;

      public ICredentials? Credentials
      {
         get => (Configured ?? _fallback)?.Credentials;
         set
         {
            // Credentials go to whichever proxy is active at the moment they are set. They do not
            // carry over to a proxy configured later.
            var target = Configured ?? _fallback;

            if (target is not null) target.Credentials = value;
         }
      }
   }

#endregion
}
