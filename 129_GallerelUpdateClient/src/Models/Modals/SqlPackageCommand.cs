/*
 * Named sqlpackage connection options with their default values. Each property read builds a new
 * Param, so changing a returned object does not affect later reads. Param pairs an option name
 * with its boolean default.
 */
namespace Gallerel.UpdateClient.Models.Modals
{
	public static class SqlPackageCommand
	{
		public static Param TargetTrustServerCertificate => new Param() { Name = "TargetTrustServerCertificate", DefaultValue = false };
		public static Param SourceTrustServerCertificate => new Param() { Name = "SourceTrustServerCertificate", DefaultValue = true };
		public static Param TargetEncryptConnection => new Param() { Name = "TargetEncryptConnection", DefaultValue = true };
		public static Param SourceEncryptConnection => new Param() { Name = "SourceEncryptConnection", DefaultValue = true };
	}

	public class Param
	{
		public string Name { get; set; }
		public bool DefaultValue { get; set; }
	}
}
