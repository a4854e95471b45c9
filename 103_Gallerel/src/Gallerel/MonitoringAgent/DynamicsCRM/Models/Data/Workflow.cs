/*
 * Workflow data as read from Dynamics; DbWorkflow copies it into its stored form.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.DynamicsCRM.Models.Data
{
	public class Workflow
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
		public int State { get; set; }
		public WorkflowCategory Category { get; set; }
		/// <summary>
		/// Internal setters let only this assembly fill Created, Description and History.
		/// </summary>
		public DateTime Created { get; internal set; }
		public string Description { get; internal set; }
		public List<WorkflowHistory> History { get; internal set; }

		public Guid? ActiveWorkflowId { get; set; }
	}
}
