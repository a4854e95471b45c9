namespace Azure.ResourceManager.CosmosDB { internal class P; }
namespace Azure.ResourceManager.CosmosDB.Models { internal class P; }
