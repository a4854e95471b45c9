namespace Gallerel.Agent.Azure.Settings.KeyVault
{
	/// <summary>
	/// Key Vault thresholds in days. The defaults set warning to 14 and error to 7, so the error
	/// threshold is the smaller number of days.
	/// </summary>
	public class KeyVaultConfiguration
	{
		/// <summary>
		/// Gets or sets whether Key Vault monitoring is enabled.
		/// </summary>
		public bool Enabled { get; set; } = true;
		
		/// <summary>
		/// Gets or sets the description for Key Vault monitoring.
		/// </summary>
		public string Description { get; set; } = string.Empty;
		
		/// <summary>
		/// Gets or sets the warning threshold in days.
		/// </summary>
		public int WarningLimit { get; set; } = 14;
		
		/// <summary>
		/// Gets or sets the error threshold in days.
		/// </summary>
		public int ErrorLimit { get; set; } = 7;
	}
}
