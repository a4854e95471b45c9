// The Azure icon folder the C4 import reads icon files from.
namespace Gallerel.WebAPICore.Helpers
{
	public sealed class AzureIconPack
	{
		private const string Prefix = "icons/azure/";

		private readonly string _basePath;

		private AzureIconPack(string basePath) => _basePath = basePath;

		/// <summary>The pack in basePath, or null when the folder is not there.</summary>
		public static AzureIconPack? Load(string? basePath)
			=> !string.IsNullOrWhiteSpace(basePath) && Directory.Exists(basePath) ? new AzureIconPack(basePath) : null;

		/// <summary>The file of a stored reference (with or without the icons/azure/ prefix), or null when the pack has none.</summary>
		public string? FindFilePath(string iconReference)
		{
			var relativePath = iconReference.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase) ? iconReference[Prefix.Length..] : iconReference;
			var path = Path.Combine(_basePath, relativePath.Replace('/', Path.DirectorySeparatorChar));

			return File.Exists(path) ? path : null;
		}
	}
}
