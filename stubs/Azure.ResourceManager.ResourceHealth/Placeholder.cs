namespace Azure.ResourceManager.ResourceHealth { internal class P; }
