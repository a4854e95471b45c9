/*
 * Holds the key strings used to look up rows in the RepositoryParameters store, for example
 * through RepositoryParameterManager.GetByKey.
 */
using Gallerel.Libraries.DAL.Config;

namespace Gallerel.Libraries.Core
{
	/// <summary>
	/// All of the repository parameters that is stored in <see cref="Gallerel.Libraries.DAL.Config.RepositoryParameters">RepositoryParameters</see>. Key can be one of the values below. Read all values below so that you understand their prerequisites and consequences.
	/// </summary>
	public static class RepositoryParameterKeys
	{
		/// <summary>
		/// Set whether automatic publish of mappings should be available from Repository level. Value can be <value>true</value> or <value>false</value>.
		/// </summary>
		public static readonly string AutomappingOperationsOnIntegrations = "AutomappingOperationsOnIntegrations";
		/// <summary>
		/// Each key's value equals its field name. These are static readonly fields rather than
		/// const, so they cannot be used as switch case labels or attribute arguments.
		/// </summary>
		public static readonly string AutomappingOperationsOnServices = "AutomappingOperationsOnServices";
		public static readonly string AutomappingOperationsOnContracts = "AutomappingOperationsOnContracts";
		public static readonly string AutomappingOperationsOnSystems = "AutomappingOperationsOnSystems";

		/// <summary>
		/// Set the order of the repository types in Repository rooms by delimiting the types with "-" (hyphen).
		/// </summary>
		public static readonly string RepositoryTypesOrder = "RepositoryTypesOrder";
	}
}
