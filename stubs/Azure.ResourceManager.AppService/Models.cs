// Stand-in for Azure.ResourceManager.AppService (not served): its Models namespace, which the callers import and use no type of.
namespace Azure.ResourceManager.AppService.Models;

internal static class NamespaceMarker;
