/*
 * Pairs a named, time-stamped item and its Guid with an output Stream; nothing here opens or
 * disposes the stream.
 */
using System;
using System.IO;

namespace Gallerel.MonitoringAgent.BizTalk.Models
{
	/// <summary>
	/// Class FileData.
	/// </summary>
	public class FileData
	{
		public DateTime DateTime { get; set; }
		public Guid Id { get; set; }
		public string Name { get; set; }
		public Stream Output { get; set; }
	}
}
