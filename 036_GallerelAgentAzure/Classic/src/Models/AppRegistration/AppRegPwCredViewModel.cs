/*
 * View model carrying one password credential's name, dates, hint, key id and status for display.
 */
using System;

namespace Gallerel.Agent.Azure.Models.AppRegistration
{
	public class AppRegPwCredViewModel
	{
		public String DisplayName { get; set; }
		/// <summary>
		/// Returns fixed placeholder text when DisplayName is null, empty or whitespace.
		/// </summary>
		public string DisplayNameTitle
		{
			get
			{
				if (string.IsNullOrWhiteSpace(DisplayName)) { return "No description, it has only whitespaces"; }
				return DisplayName;
			}		
		}
		public String EndDateTime { get; set; }
		public String Hint { get; set; }
		public String KeyId { get; set; }
		public DateTimeOffset? StartDateTime { get; set; }
		public String Status { get; set; }
		public int StatusCode { get; set; }
	}
}
