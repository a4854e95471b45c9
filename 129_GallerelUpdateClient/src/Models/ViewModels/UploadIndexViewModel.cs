/*
 * Data for the upload page: versions in use and available, the uploaded version, API state and
 * messages, tab, packages, versions folder and customers. ApiStateMessage pairs a state with a
 * message and an optional link. LinkObject holds a URL and its text, and ApiMessage holds a title,
 * message and code.
 */
using Gallerel.Libraries.Models.Generic.ReleaseNotes;
using Gallerel.UpdateClient.Models.Settings;
using System;
using System.Collections.Generic;

namespace Gallerel.UpdateClient.Models.ViewModels
{
	public class UploadIndexViewModel
	{
		public List<Version> VersionsInUse { get; set; }

		public List<Version> AvailableVersions { get; set; }

		public Version UploadedVersion { get; set; }

		public ApiState ApiState { get; set; }

		public ApiMessage Message { get; set; }

		public ApiMessage InfoMessage { get; set; }

		public string Tab { get; set; }

		public List<Package> Packages { get; set; }

		public string VersionsFolderPath { get; set; }

		/// <summary>
		/// Version's == compares by value, so a separately parsed equal version counts as in use. A
		/// null version, or a null or empty list, gives false.
		/// </summary>
		public bool IsInUse(Version version)
		{
			if (version != null && VersionsInUse != null && VersionsInUse.Count > 0)
			{
				return VersionsInUse.Exists(v => v == version);
			}

			return false;
		}

		public List<Customer> Customers { get; set; }
		public Customer OnlyOneValidCustomer { get; set; }
	}

	public class ApiStateMessage
	{
		public ApiStateMessage(ApiState state, ApiMessage message)
		{
			State = state;
			Message = message;
		}

		public ApiStateMessage(ApiState state, ApiMessage message, LinkObject link) : this(state, message)
		{
			Link = link;
		}

		public ApiState State { get; set; }

		public ApiMessage Message { get; set; }

		public LinkObject Link { get; set; }
	}

	public class LinkObject
	{
		public string URL { get; set; }

		public string Text { get; set; }
	}

	public class ApiMessage
	{
		public string Title { get; set; }

		public string Message { get; set; }

		public string Code { get; set; }
	}
}
