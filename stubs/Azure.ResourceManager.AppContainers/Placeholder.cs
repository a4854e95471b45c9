namespace Azure.ResourceManager.AppContainers { internal class P; }
namespace Azure.ResourceManager.AppContainers.Models { internal class P; }
