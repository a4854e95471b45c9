/*
 * Identifies one message box service by Guid and name, with an optional replacement name, an
 * application id and a numeric Type. Its methods turn Type into a label, build a display name, and
 * combine Type with an instance-state category into one per-type category constant from
 * BizTalkCategories.
 */
using System;

namespace Gallerel.MonitoringAgent.BizTalk.Models
{
	/// <summary>
	/// Class BizTalkService.
	/// </summary>
	public class BizTalkService
	{
		public Guid Id { get; set; }
		public string Name { get; set; }

		public string NewName { get; set; }

		public int ApplicationId { get; set; }

		public int Type { get; set; }

		public string Version { get; set; }

		/// <summary>
		/// Only the orchestration, receive port and send port types get a text label; any other
		/// Type comes back as its number, so a Type of 42 returns "42".
		/// </summary>
		public string GetServiceTypeName()
		{
			if (this.Type == BizTalkCategories.Orchestration)
			{
				return "Orchestration";
			}
			else if (this.Type == BizTalkCategories.ReceivePort)
			{
				return "Receive Port";
			}
			else if (this.Type == BizTalkCategories.SendPort)
			{
				return "Send Port";
			}

			return this.Type.ToString();
		}

		/// <summary>
		/// NewName wins when it has any non-whitespace character, and a NewName of "   " falls back
		/// to Name. With Name "Orders" and categoryName "Active" the result is "Orders - Active"; a
		/// null categoryName leaves "Orders - ".
		/// </summary>
		public string GetName(string categoryName)
		{
			if (!string.IsNullOrWhiteSpace(this.NewName))
			{
				return this.NewName + " - " + categoryName;
			}

			return this.Name + " - " + categoryName;
		}

		/// <summary>
		/// Matches the state category first and then the service type, and returns the per-type
		/// constant for that pair. Not every pair is covered: orchestrations have no branch under
		/// the not-resumable or retrying states, so those pairs fall through to 0, as an unknown
		/// state or type does.
		/// </summary>
		public int GetCategory(int mainCategory)
		{
			if (mainCategory == BizTalkCategories.SuspendedInstanceResumable)
			{
				if (this.Type == BizTalkCategories.Orchestration)
				{
					return BizTalkCategories.Orchestration_SuspendedInstanceResumable;
				}

				if (this.Type == BizTalkCategories.ReceivePort)
				{
					return BizTalkCategories.ReceivePort_SuspendedInstanceResumable;
				}

				if (this.Type == BizTalkCategories.SendPort)
				{
					return BizTalkCategories.SendPort_SuspendedInstanceResumable;
				}
			}
			else if (mainCategory == BizTalkCategories.SuspendedInstanceNotResumable)
			{
				if (this.Type == BizTalkCategories.ReceivePort)
				{
					return BizTalkCategories.ReceivePort_SuspendedInstanceNotResumable;
				}

				if (this.Type == BizTalkCategories.SendPort)
				{
					return BizTalkCategories.SendPort_SuspendedInstanceNotResumable;
				}
			}
			else if (mainCategory == BizTalkCategories.Active)
			{
				if (this.Type == BizTalkCategories.Orchestration)
				{
					return BizTalkCategories.Orchestration_Active;
				}

				if (this.Type == BizTalkCategories.ReceivePort)
				{
					return BizTalkCategories.ReceivePort_Active;
				}

				if (this.Type == BizTalkCategories.SendPort)
				{
					return BizTalkCategories.SendPort_Active;
				}
			}
			else if (mainCategory == BizTalkCategories.Dehydrated)
			{
				if (this.Type == BizTalkCategories.Orchestration)
				{
					return BizTalkCategories.Orchestration_Dehydrated;
				}

				if (this.Type == BizTalkCategories.ReceivePort)
				{
					return BizTalkCategories.ReceivePort_Dehydrated;
				}

				if (this.Type == BizTalkCategories.SendPort)
				{
					return BizTalkCategories.SendPort_Dehydrated;
				}
			}
			else if (mainCategory == BizTalkCategories.Scheduled)
			{
				if (this.Type == BizTalkCategories.Orchestration)
				{
					return BizTalkCategories.Orchestration_Scheduled;
				}

				if (this.Type == BizTalkCategories.ReceivePort)
				{
					return BizTalkCategories.ReceivePort_Scheduled;
				}

				if (this.Type == BizTalkCategories.SendPort)
				{
					return BizTalkCategories.SendPort_Dehydrated;
				}
			}
			else if (mainCategory == BizTalkCategories.Retrying)
			{
				if (this.Type == BizTalkCategories.ReceivePort)
				{
					return BizTalkCategories.ReceivePort_Retrying;
				}

				if (this.Type == BizTalkCategories.SendPort)
				{
					return BizTalkCategories.SendPort_Retrying;
				}
			}
			else if (mainCategory == BizTalkCategories.ReadyToRun)
			{
				if (this.Type == BizTalkCategories.Orchestration)
				{
					return BizTalkCategories.Orchestration_ReadyToRun;
				}

				if (this.Type == BizTalkCategories.ReceivePort)
				{
					return BizTalkCategories.ReceivePort_ReadyToRun;
				}

				if (this.Type == BizTalkCategories.SendPort)
				{
					return BizTalkCategories.SendPort_ReadyToRun;
				}
			}

			// Every pair not matched above returns 0 instead of throwing, so callers must test for
			// 0 themselves.
			return 0;
		}
	}
}
