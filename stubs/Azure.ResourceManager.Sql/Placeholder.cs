namespace Azure.ResourceManager.Sql { internal class P; }
namespace Azure.ResourceManager.Sql.Models { internal class P; }
