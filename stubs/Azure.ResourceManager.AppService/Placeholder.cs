namespace Azure.ResourceManager.AppService { internal class P; }
namespace Azure.ResourceManager.AppService.Models { internal class P; }
