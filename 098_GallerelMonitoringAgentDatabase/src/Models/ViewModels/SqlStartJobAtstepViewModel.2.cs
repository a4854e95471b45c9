/*
 * Carries a connection, one job, its steps, a chosen step number and application choices, with no
 * logic of its own.
 */
using System.Collections.Generic;
using Gallerel.MonitoringAgent.Database.Models.Settings;

namespace Gallerel.MonitoringAgent.Database.Models.ViewModels
{
	public class SqlStartJobAtstepViewModel
	{
		public SqlStartJobAtstepViewModel()
		{
		}

		public DatabaseConnection DatabaseConnection { get; set; }

		public SpecificJob job { get; set; }

		public List<Step> Steps { get; set; }
		/// <summary>
		/// Defaults to zero, and nothing here checks it against Steps.
		/// </summary>
		public int SelectedStep { get; set; }
		public List<FormSelectValue> Applications { get; set; }
	}
}
