/*
 * One row of an overview list: an artifact's name, type, application, icon, description and last
 * change. The ISO and readable strings are computed from DateModified on each read and are null
 * when it is unset. An Unspecified DateModified is treated as local time by ToUniversalTime before
 * conversion.
 */
using Newtonsoft.Json;
using Gallerel.MonitoringAgent.BizTalk.Helpers;
using System;

namespace Gallerel.MonitoringAgent.BizTalk.Models.Event
{
	/// <summary>
	/// Class BizTalkOverviewItem.
	/// </summary>
	public class BizTalkOverviewItem
	{
		public string ApplicationName { get; set; }
		public DateTime? DateModified { get; set; }

		/// <summary>
		/// JsonIgnore keeps this value out of Newtonsoft.Json input and output, and it is
		/// independent of DateModified, so setting one never changes the other.
		/// </summary>
		[JsonIgnore]
		internal DateTime DateModifiedInternal { get; set; }

		/// <summary>
		/// ISO 8601 format of DateModified.
		/// </summary>
		public string DateModifiedIso
			=> this.DateModified.HasValue ? this.DateModified.Value.ToUniversalTime().ToString("o") : null;

		/// <summary>
		/// DateModified written in UTC.
		/// </summary>
		/// <value>The date modified UTC.</value>
		public string DateModifiedUTC
			=> this.DateModified.HasValue ? this.DateModified.Value.ToUniversalTime().ToReadableUtc() : null;

		/// <summary>
		/// DateTimeOffset is kept as text and is neither parsed nor checked against DateModified.
		/// </summary>
		public string DateTimeOffset { get; set; }
		public string Descr { get; set; }
		public string Icon { get; set; }
		public string LastModifiedBy { get; set; }
		public string LastOperation { get; set; }
		public string Name { get; set; }
		public string Type { get; set; }
	}
}
